namespace RenraRa.AllaBex.ObdDeviceService.Models.ImmoBlocks
{
    /// <summary>
    /// Transponder Immobilizer must implement an ITransponderImmoBlock interface
    /// </summary>
    public interface ITransponderImmoBlock
    {
        /// <summary>
        /// Return an ImmoBlock
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="expiresAt"></param>
        /// <returns></returns>
        public ImmoBlock ToImmoBlock(Guid deviceId, DateTimeOffset expiresAt);
        /// <summary>
        /// Perform internal validation on the ITransponderImmoBlock.  Exceptions are thrown if there
        /// is a mandatory input field with a null value or with an invalid field validation.
        /// </summary>
        public void Validate();
    }
}
