namespace RenraRa.AllaBex.RwxDevice.Model.Wifi
{
	public class WiFiConnectionRequest
	{
		public string Ssid { get; set; }
		public string Password { get; set; }
	}

	public class WifiForgetRequest
	{
		public bool All { get; set; }
	}
}
