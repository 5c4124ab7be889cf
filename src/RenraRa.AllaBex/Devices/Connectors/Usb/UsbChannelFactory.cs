/*
 * Builds serial-port channels for USB-attached devices. Create takes the COM port name from the
 * connection string's Port value and wraps a new SerialPort in a SerialPortChannel that shares the
 * serializer and header processor given at construction.
 */
using RenraRa.AllaBex.Messaging;
using RenraRa.AllaBex.Messaging.Channels;
using RenraRa.AllaBex.Messaging.Channels.SerialPort;
using RenraRa.AllaBex.Messaging.Serialization;
using System;
using System.IO.Ports;
namespace RenraRa.AllaBex.Devices.Connectors.Usb;
public class UsbChannelFactory : IChannelFactory {
    private readonly IMessageSerializer _serializer;
    private readonly IHeaderProcessor _headerProcessor;

    public string Name => "USB";

    public UsbChannelFactory(IMessageSerializer serializer, IHeaderProcessor headerProcessor) {
        if(serializer == null) {
            throw new ArgumentNullException(nameof(serializer));
        }

        if(headerProcessor == null) {
            throw new ArgumentNullException(nameof(headerProcessor));
        }

        _serializer = serializer;
        _headerProcessor = headerProcessor;
    }

    public IChannel Create(ConnectionString connectionString) {
        // DTR and RTS are both set before the channel gets the port, so "Channel=USB;Port=COM3"
        // yields a channel on COM3 with both lines enabled.
        return new SerialPortChannel(new SerialPort(connectionString.GetValue("Port")) { DtrEnable = true, RtsEnable = true }, _serializer, _headerProcessor);
    }
}
