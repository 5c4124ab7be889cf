/*
 * Connection states a device link can report.
 */
namespace RenraRa.AllaBex.Devices;

public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Limited
}
