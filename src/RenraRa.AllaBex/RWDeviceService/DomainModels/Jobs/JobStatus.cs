namespace RenraRa.AllaBex.RWDeviceService.DomainModels.Jobs;

public enum JobStatus
{
    Running,
    ClosedNormally,
    FatalError,
    Aborted,
    Unsupported
}
