using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using RenraRa.AllaBex.RwxDevice.Model;

namespace RenraRa.AllaBex.DfuDevice.Models
{
	/// <summary>
	/// The device info that the bootloader keeps in the DFU device's "Settings" memory: the device status as the
	/// device reports it on its serial link (JSON), ended by a zero byte or by the erased flash after it.
	/// </summary>
	public class DFUDeviceInfoSegment
	{
		public DFUDeviceInfoSegment(byte[] segment)
		{
			int length = Array.FindIndex(segment, b => b == 0x00 || b == 0xFF);
			string json = Encoding.UTF8.GetString(segment, 0, length < 0 ? segment.Length : length);

			DeviceStatus = JsonConvert.DeserializeObject<DeviceStatus>(json) ?? throw new InvalidDataException("the device info segment is empty");
		}

		public DeviceStatus DeviceStatus { get; }
	}
}
