using System.Threading;
using System.Threading.Tasks;
using RenraRa.AllaBex.RwxDevice;

namespace RenraRa.AllaBex.DfuDevice
{
	public static class DfuDeviceExtensions
	{
		/// <summary>
		/// Brings the device into DFU mode: a device running its application reboots into extended DFU; it is then
		/// waited for among the DFU devices.
		/// </summary>
		public static async Task<IBaseRwxDevice> EnterDFU(this IBaseRwxDevice device, CancellationToken cancellationToken)
		{
			if (device is IRwxDevice rwxDevice)
			{
				await rwxDevice.RebootExtendedDFUAsync(cancellationToken);
			}

			return await DfuDeviceManager.WaitDFU(device.SerialNumber, false, cancellationToken);
		}
	}
}
