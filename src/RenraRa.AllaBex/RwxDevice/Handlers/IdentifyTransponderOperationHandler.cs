/*
 * Prepares a device for transponder identification by starting its task of that name with function
 * 0. If that task is already running, it is stopped first, so each request begins a new run. The
 * device must implement IRwxDevice, or the cast throws InvalidCastException.
 */
using RenraRa.AllaBex.Devices;
using RenraRa.AllaBex.RwxDevice.Model;
using System.Threading;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.RwxDevice.Handlers
{

    public class IdentifyTransponderOperationHandler : DeviceOperationHandler<TransponderInfo>
    {
        protected override async Task SendRequestAsync(IDevice device, DeviceMessage message, CancellationToken cancellationToken)
        {
            var rwxDevice = (IRwxDevice)device;

            // A task counts as running when its reported Running status has a value.
            if (await rwxDevice.IsTaskRunningAsync("TransponderIdentification", cancellationToken))
            {
                await rwxDevice.StopTaskAsync("TransponderIdentification", cancellationToken);
            }

            await rwxDevice.StartTaskAsync("TransponderIdentification", function: 0, cancellationToken);
        }
    }
}
