/*
 * An exception that records a failed device operation's name, id, numeric code and severity, and
 * takes its message from the code.
 */
using System;

namespace RenraRa.AllaBex.RwxDevice.Model
{
	public class RwxException : Exception
	{
		public RwxException(string operation, Guid id, int code, int severity)
			: base(GetDescription(code))
		{
			Operation = operation;
			Id = id;
			Code = code;
			Severity = severity;
		}

		public string Operation { get; }
		public Guid Id { get; }
		public int Code { get; }
		public int Severity { get; }

		private static string GetDescription(int errorCode)
		{
			// A code defined in DeviceError gives "Name (code)"; any other code gives "Error:
			// code".
			return Enum.IsDefined(typeof(DeviceError), errorCode) == false
				? string.Format("Error: {0}", errorCode)
				: string.Format("{0} ({1})", (DeviceError)errorCode, errorCode);
		}
	}
}
