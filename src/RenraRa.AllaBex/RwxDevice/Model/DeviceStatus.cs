using System;

namespace RenraRa.AllaBex.RwxDevice.Model
{
	/// <summary>
	/// What a device reports about itself.
	/// </summary>
	public class DeviceStatus
	{
		public DeviceHardwareInfo HardwareInfo { get; set; }
		public DeviceSoftwareInfo SoftwareInfo { get; set; }
		public BatteryStatus BatteryStatus { get; set; }
		public WiFiNetwork Wifi { get; set; }
	}

	public class DeviceHardwareInfo
	{
		public Guid DeviceId { get; set; }
		public string SerialNumber { get; set; }
		public HardwareType Hardware { get; set; }
	}

	public class DeviceSoftwareInfo
	{
		/// <summary>
		/// One of the <see cref="Model.ApplicationType"/> names.
		/// </summary>
		public string ApplicationType { get; set; }
		public string ApplicationVersion { get; set; }

		/// <summary>
		/// The <see cref="DeviceEnvironment"/> the device was made for, when it says.
		/// </summary>
		public string Environment { get; set; }
	}

	public enum HardwareType
	{
		RW5 = 1,
		SmartAerialPlus = 2
	}

	/// <summary>
	/// The kinds of software a device runs.
	/// </summary>
	public static class ApplicationType
	{
		public const string Bootloader = "Bootloader";
		public const string Special = "Special";
	}

	public enum DeviceEnvironment
	{
		development,
		production
	}
}
