namespace RenraRa.AllaBex.Devices;

/// <summary>
/// Common interface for devices that can be identified via its physical connection.
/// </summary>
public interface IIdentifiable
{
    /// <summary>
    /// Contacts the device for its identifier.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for async process.</param>
    /// <returns>Unique device identifier assigned by the operating system, typically its USB device instance ID.</returns>
    Task<Guid?> IdentifyAsync(CancellationToken cancellationToken = default);
}
