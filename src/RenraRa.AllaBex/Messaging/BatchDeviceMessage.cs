using RenraRa.AllaBex.Devices;

namespace RenraRa.AllaBex.Messaging;

/// <summary>A batch of device messages sent or received as one frame; it takes the id of its first message.</summary>
public class BatchDeviceMessage : Message {
    public BatchDeviceMessage ( IEnumerable<DeviceMessage> messages ) : this( messages.ToArray() ) { }

    private BatchDeviceMessage ( DeviceMessage[] messages ) : base( messages, messages.FirstOrDefault()?.Id ) { }

    public new DeviceMessage[] Payload => ( DeviceMessage[] )base.Payload!;
}
