using RenraRa.AllaBex.Messaging.Channels;

namespace RenraRa.AllaBex.Devices;

/// <summary>
/// Defines an interface for creating communication channels between devices and the system.
/// </summary>
public interface IChannelFactory
{
    /// <summary>
    /// The name of the channel, typically "Serial", "Usb", "Udp", "Adb", etc.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Builds a channel for the transport given by Name from a parsed connection string.
    /// </summary>
    IChannel Create(ConnectionString connectionString);
}
