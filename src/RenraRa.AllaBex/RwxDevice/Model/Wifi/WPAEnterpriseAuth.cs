using System.Runtime.InteropServices;

namespace RenraRa.AllaBex.RwxDevice.Model.Wifi
{
	/// <summary>
	/// The WPA enterprise credentials of a network, laid out as the device stores them; the SHA-256 of the
	/// bytes before it ends the block. Texts are zero-terminated, the lengths count the terminator.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct WPAEnterpriseAuth
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] SSID;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] Type;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public byte[] Identity;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public byte[] Username;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public byte[] Password;
		public uint CaCertLength;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)] public byte[] CaCert;
		public uint ClientCertLength;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)] public byte[] ClientCert;
		public uint PrivateKeyLength;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)] public byte[] PrivateKey;
		public uint PrivateKeyPasswordLength;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public byte[] PrivateKeyPassword;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] sha256;

		public WPAEnterpriseAuth()
		{
			SSID = new byte[32];
			Type = new byte[16];
			Identity = new byte[128];
			Username = new byte[128];
			Password = new byte[128];
			CaCertLength = 0;
			CaCert = new byte[4096];
			ClientCertLength = 0;
			ClientCert = new byte[4096];
			PrivateKeyLength = 0;
			PrivateKey = new byte[4096];
			PrivateKeyPasswordLength = 0;
			PrivateKeyPassword = new byte[128];
			sha256 = new byte[32];
		}
	}
}
