namespace RenraRa.AllaBex.RwxDevice.Model
{
	public class BatteryStatus
	{
	}

	public class PowerManagerStatus
	{
	}

	public enum PowerCode
	{
		Off,
		Reboot,
		FotaStartBoot,
		FotaStartExtended
	}

	public class PowerArgument
	{
		public PowerArgument(PowerCode code)
		{
			Code = code;
		}

		public PowerCode Code { get; }
	}
}
