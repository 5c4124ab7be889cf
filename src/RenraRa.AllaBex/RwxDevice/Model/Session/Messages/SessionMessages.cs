namespace RenraRa.AllaBex.RwxDevice.Model.Session.Messages
{
	public class SessionReply
	{
	}

	public class SessionError
	{
	}

	public class SessionClose
	{
	}
}
