namespace RenraRa.AllaBex.Devices;

/// <summary>
/// Provides constructor method for creating specific device instance.
/// </summary>
public interface IDeviceFactory
{
    /// <summary>
    /// Creates a device instance with the specified connection string.
    /// </summary>
    /// <param name="connectionString">connection string used by <see cref="IChannelFactory"/> to create a communication channel.</param>
    /// <returns>Device instance.</returns>
    IDevice Create(string connectionString);
}
