/*
 * Casts the created device to T, throwing InvalidCastException when the factory makes another
 * type.
 */
namespace RenraRa.AllaBex.Devices;

public static class DeviceFactoryExtensions {
    public static T Create<T> ( this IDeviceFactory factory, string connectionString ) where T : IDevice =>
        ( T )factory.Create( connectionString );
}
