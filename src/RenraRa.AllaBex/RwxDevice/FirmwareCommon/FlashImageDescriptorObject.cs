namespace RenraRa.AllaBex.RwxDevice.FirmwareCommon
{
    /// <summary>
    /// The options for the type of the payload/descriptor are restricted by the RW Backend.
    /// </summary>
    public class FlashImageDescriptorObject
    {
        /// <summary>
        /// Creates a descriptor from a type and a payload
        /// </summary>
		/// <param name="type"></param>
        /// <param name="payload"></param>
		public FlashImageDescriptorObject(string type, object payload)
		{
			Type = type;
			Payload = payload;
		}

		/// <summary>
		/// The type of the payload
		/// </summary>
		public string Type { get; }

		/// <summary>
		/// The payload described by this descriptor
		/// </summary>
		public dynamic Payload { get; }
	}
}
