namespace RenraRa.AllaBex.RwxDevice.Model
{
	public enum WiFiConnectionState
	{
		Disconnected,
		Connected,
		Failed
	}

	public class WiFiStatus
	{
		public WiFiConnectionState State { get; set; }
		public WiFiNetwork Profile { get; set; }
	}

	public class WiFiScanResult
	{
		public WiFiNetwork[] Networks { get; set; }
	}

	/// <summary>
	/// A network the device sees or knows; <see cref="Authentication"/> is "open", "passphrase" or "enterprise".
	/// </summary>
	public record WiFiNetwork
	{
		public string Ssid { get; set; }
		public string Authentication { get; set; }
		public bool IsKnown { get; set; }

		public bool RequiresCertificate() => Authentication == "enterprise";

		public override string ToString() => Ssid;
	}
}
