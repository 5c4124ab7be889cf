namespace RenraRa.AllaBex.RwxDevice.Model.AFE
{
	/// <summary>
	/// A command to the analog front end; <see cref="ClassName"/> is its operation.
	/// </summary>
	public interface IAfeCommand
	{
		string ClassName { get; }
	}

	public class AfeDataReply
	{
	}

	public class Trace
	{
		public bool? Boolean { get; set; }
	}

	public class TraceReply
	{
	}
}
