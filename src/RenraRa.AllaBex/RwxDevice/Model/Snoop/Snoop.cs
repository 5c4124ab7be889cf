namespace RenraRa.AllaBex.RwxDevice.Model.Snoop
{
	public class InitArgs
	{
		public InitArgs(string protocolType, string serialNumber)
		{
			ProtocolType = protocolType;
			SerialNumber = serialNumber;
		}

		public string ProtocolType { get; }
		public string SerialNumber { get; }
	}

	public class Report
	{
	}
}
