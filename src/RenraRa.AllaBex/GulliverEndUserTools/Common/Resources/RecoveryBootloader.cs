namespace RenraRa.AllaBex.GulliverEndUserTools.Common.Resources
{
    using System.IO;

    /// <summary>
    /// The recovery bootloader written to a device in DFU whose application is unknown: the second-stage
    /// bootloader, embedded as RecoveryBootloader.bin.
    /// </summary>
    public static class RecoveryBootloader
    {
        /// <summary>
        /// Its place in the internal flash: after the first stage and its keys (16 KiB), which serve the DFU.
        /// </summary>
        private const uint SecondStageOffset = 0x4000;

        public static byte[] GetBytes()
        {
            using Stream stream = typeof(RecoveryBootloader).Assembly.GetManifestResourceStream(typeof(RecoveryBootloader).FullName + ".bin");
            using MemoryStream bytes = new MemoryStream();
            stream.CopyTo(bytes);
            return bytes.ToArray();
        }

        public static uint GetOffset() => SecondStageOffset;
    }
}
