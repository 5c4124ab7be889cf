namespace RenraRa.AllaBex.RwxDevice.Model
{
	public class DeviceSettings
	{
		public bool? Registered { get; set; }
		public int? WiFiSettingsPincode { get; set; }
	}
}
