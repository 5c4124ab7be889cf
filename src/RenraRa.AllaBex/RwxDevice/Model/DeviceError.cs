namespace RenraRa.AllaBex.RwxDevice.Model
{
	/// <summary>
	/// Error codes of a device's fault replies.
	/// </summary>
	public enum DeviceError
	{
		UnknownCommand = 1,
		InvalidParameter = 2
	}
}
