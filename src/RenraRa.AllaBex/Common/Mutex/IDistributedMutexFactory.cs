namespace RenraRa.AllaBex.Common.Mutex
{
    public interface IDistributedMutexFactory
    {
        IDistributedMutex Create(string key, bool fullyQualifyKey);
    }
}
