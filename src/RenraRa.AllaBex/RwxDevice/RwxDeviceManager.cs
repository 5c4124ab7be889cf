using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RenraRa.AllaBex.GulliverPlatformCommon.Interfaces;

namespace RenraRa.AllaBex.RwxDevice;

/// <summary>
/// A thread-safe device manager.
/// </summary>
public class RwxDeviceManager : IRwxMutableDeviceManager, IApplicationUIInterface
{
    private readonly ConcurrentDictionary<Guid, IRwxDevice> devices = new ConcurrentDictionary<Guid, IRwxDevice>();

    public RwxDeviceManager()
    {
        IApplicationUIInterface.WindowsList[nameof(RwxDeviceManager)] = this;
    }

    IRwxDeviceManager IApplicationUIInterface.DeviceManager => this;

    /// <summary>
    /// Raised when a device connects.
    /// </summary>
    public event EventHandler<DeviceEventArgs>? DeviceConnected;

    /// <summary>
    /// Raised when a device disconnects.
    /// </summary>
    public event EventHandler<DeviceEventArgs>? DeviceDisconnected;

    /// <summary>
    /// Gets the available devices.
    /// </summary>
    public IEnumerable<IRwxDevice> Devices => devices.Values;

    /// <summary>
    /// Gets or sets the current device.
    /// </summary>
    public IRwxDevice CurrentDevice { get; private set; }


    /// <summary>
    /// Selects a device as the current device.
    /// </summary>
    /// <param name="deviceId">The device id.</param>
    /// <returns><see langword="true"/> if the device was found otherwise <see langword="false"/>.</returns>
    public bool SelectDevice(Guid deviceId)
    {
        var success = this.TryGetDevice(deviceId, out var device);
        if (success)
        {
            this.CurrentDevice = device;
        }

        return success;
    }

    /// <summary>
    /// Adds a device.
    /// </summary>
    /// <param name="device">The device to add.</param>
    /// <returns><see langword="true"/> if the device was added otherwise <see langword="false"/>.</returns>
    public bool Add(IRwxDevice device)
    {
        if (IsReconnecting(device))
        {
            return false;
        }

        // a device with the same id on another connection replaces the one held
        Remove(device.Id);
        devices[device.Id] = device;

        device.Connected += OnDeviceConnected;
        device.Disconnected += OnDeviceDisconnected;

        if (CurrentDevice == null)
        {
            CurrentDevice = device;
        }

        if (device.IsConnected)
        {
            OnDeviceConnected(device, EventArgs.Empty);
        }

        return true;
    }

    private bool IsReconnecting(IRwxDevice device)
    {
        if (!this.devices.TryGetValue(device.Id, out var existingDevice))
            return false;

        foreach (var key in device.ConnectionProperties!.Keys)
        {
            if (!existingDevice.ConnectionProperties!.TryGetValue(key, out var existingValue) ||
                existingValue != device.ConnectionProperties![key])
                return false;
        }

        return true;
    }

    /// <summary>
    /// Removes a device.
    /// </summary>
    /// <param name="id">The id of the device to remove.</param>
    public void Remove(Guid id)
    {
        if (this.devices.TryRemove(id, out var device))
        {
            device.Connected -= OnDeviceConnected;
            device.Disconnected -= OnDeviceDisconnected;

            if (ReferenceEquals(this.CurrentDevice, device))
            {
                this.CurrentDevice = null;
            }
        }
    }

    /// <summary>
    /// Tries to get a device with the given id.
    /// </summary>
    /// <param name="id">The id of the device.</param>
    /// <param name="device">The device.</param>
    /// <returns><see langword="true"/> if found otherwise <see langword="false"/>.</returns>
    public bool TryGetDevice(Guid id, out IRwxDevice device)
    {
        return this.devices.TryGetValue(id, out device);
    }

    private void OnDeviceConnected(object? sender, EventArgs e)
    {
        this.DeviceConnected?.Invoke(this, new DeviceEventArgs(sender as IRwxDevice));
    }

    private void OnDeviceDisconnected(object? sender, EventArgs e)
    {
        this.DeviceDisconnected?.Invoke(this, new DeviceEventArgs(sender as IRwxDevice));
    }

    public async Task<IRwxDevice> WaitForDeviceReconnection(string serialNumber, CancellationToken cancellationToken = default)
    {
        do
        {
            foreach (var device in Devices)
            {
                if(device.IsConnected && serialNumber.Equals(device.SerialNumber))
                    return device;
            }

            await Task.Delay(100, cancellationToken);
        } while (!cancellationToken.IsCancellationRequested);

        throw new OperationCanceledException("device "+ serialNumber+" did not reconnect");
    }
}
