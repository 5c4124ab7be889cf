namespace RenraRa.AllaBex.RwxDevice.Model
{
	public class TaskList
	{
	}

	public class TaskInfo
	{
		public TaskInfo(string name)
		{
			Name = name;
		}

		public string Name { get; }

		/// <summary>
		/// Set while the task runs.
		/// </summary>
		public bool? Running { get; set; }
	}

	public class TaskStartInfo : TaskInfo
	{
		public TaskStartInfo(string name, int function) : base(name)
		{
			Function = function;
		}

		public int Function { get; }
	}

	public class DiagnosticReport
	{
	}

	public class DiagQueryResponse
	{
	}

	public class ProductionTestNumber
	{
		public ProductionTestNumber(int mode, int hardwareType)
		{
			Mode = mode;
			HardwareType = hardwareType;
		}

		public int Mode { get; }
		public int HardwareType { get; }
	}

	public class IdentifyArgs
	{
		public IdentifyArgs(int? type, float timeout)
		{
			Type = type;
			Timeout = timeout;
		}

		public int? Type { get; }
		public float Timeout { get; }
	}

	public class TransponderInfo
	{
	}

	public class DeviceOnline
	{
	}

	public class DeviceOnlineReply
	{
	}

	public class Subscription
	{
		public Subscription(string operation, bool subscribe)
		{
			Operation = operation;
			Subscribe = subscribe;
		}

		public string Operation { get; }
		public bool Subscribe { get; }
	}

	public class SubscriptionArray
	{
	}

	public class BlobData
	{
		public BlobData(byte[] blob)
		{
			Blob = blob;
		}

		public byte[] Blob { get; }
	}
}
