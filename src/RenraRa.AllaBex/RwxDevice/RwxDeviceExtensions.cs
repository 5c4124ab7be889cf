using RenraRa.AllaBex.RwxUI.Model;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.RwxDevice;

public static class RwxDeviceExtensions
{
    /// <summary>
    /// Checks if a task is running.
    /// </summary>
    /// <param name="device">The device.</param>
    /// <param name="taskName">The task name.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True or false.</returns>
    public static async Task<bool> IsTaskRunningAsync(this IRwxDevice device, string taskName, CancellationToken cancellationToken = default)
    {
        var status = await device.GetTaskStatusAsync(taskName, cancellationToken);

        // Any value of Running, even false, counts as running. Only a null Running reports not
        // running.
        return status.Running.HasValue;
    }

    /// <summary>
    /// Called when a progress update was received from the device.
    /// </summary>
    /// <param name="device">The device to check.</param>
    /// <param name="handler">The function to invoke.</param>
    public static IDisposable WhenProgressReceived(this IRwxDevice device, Func<RwxEvent<double>, Task> handler)
    {
        // The handler receives only events named "progress" whose payload is read as a double.
        return device.WhenEventReceived<double>("progress", handler);
    }

    /// <summary>
    /// Called when a text event was received from the device.
    /// </summary>
    /// <param name="device">The device to check.</param>
    /// <param name="handler">The function to invoke.</param>
    public static IDisposable WhenTextReceived(this IRwxDevice device, Func<RwxEvent<string>, Task> handler)
    {
        // The handler receives only events named "text" whose payload is read as a string.
        return device.WhenEventReceived<string>("text", handler);
    }

    /// <summary>
    /// Dispatches a button click with "OK" or "Cancel" as a result.
    /// </summary>
    /// <param name="device">The device to check.</param>
    /// <param name="button">The button that was clicked.</param>
    /// <param name="viewId">The view id.</param>
    public static Task DispatchButtonClickAsync(this IRwxDevice device, RwxButton button, string viewId)
    {
        RwxEvent evt;

        // Only an explicit true skips the dispatch. A null NonInteractive still sends the event.
        if (button.NonInteractive == true)
            return Task.CompletedTask;

        // OK and Cancel go out as a "result" event with text. Every other button goes out as a
        // "click" event carrying its id, and a null id is sent as 0.
        if (button.Id == HardwareButtons.OK.Id)
            evt = new RwxEvent<string>("result", "OK", viewId);
        else if (button.Id == HardwareButtons.Cancel.Id)
            evt = new RwxEvent<string>("result", "Cancel", viewId);
        else
            evt = new RwxEvent<int>("click", button.Id.GetValueOrDefault(), viewId);

        return device.DispatchEventAsync(evt);
    }

    /// <summary>
    /// Dispatches a result.
    /// </summary>
    /// <param name="device">The device to check.</param>
    /// <param name="result">The result to dispatch.</param>
    /// <param name="viewId">The view id.</param>
    public static Task DispatchResultAsync(this IRwxDevice device, string result, string viewId)
    {
        var evt = new RwxEvent<string>("result", result, viewId);

        return device.DispatchEventAsync(evt);
    }
}
