namespace RenraRa.AllaBex.Devices;

/// <summary>
/// Object responsible for the lifetime of registered <see cref="IDisposable"/> items.
/// </summary>
public interface IDisposableOwner
{
    /// <summary>
    /// Registered items follow the owner's lifetime instead of the caller's.
    /// </summary>
    void RegisterDisposable(IDisposable disposable);
}
