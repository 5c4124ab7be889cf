using System.Runtime.InteropServices;

namespace RenraRa.AllaBex.GulliverSecurity.Models
{
    /// <summary>
    /// Request to the signing service: the SHA-256 hash of the data to sign.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HSMSigningRequest
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] SHA256;
    }
}
