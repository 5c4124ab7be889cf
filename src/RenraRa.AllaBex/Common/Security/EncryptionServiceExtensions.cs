/*
 * Adds Encrypt and Decrypt overloads that take only the text and supply two keys, "SymmetricKey"
 * and "AuthenticationKey", from a static key provider. KeyProviderStartupFilter sets that provider
 * while the pipeline is built, so a call before then throws InvalidOperationException.
 */
using RenraRa.Security;
using System;

namespace RenraRa.AllaBex.Common.Security;

public static class EncryptionServiceExtensions
{
	public static string Encrypt(this IEncryptionService service, string clearText)
	{
		ThrowIfNotConfigured();
		return service.Encrypt(clearText, SymmetricKey, AuthenticationKey);
	}

	public static string Decrypt(this IEncryptionService service, string cipherText)
	{
		ThrowIfNotConfigured();
		return service.Decrypt(cipherText, SymmetricKey, AuthenticationKey);
	}

	/// <summary>
	/// Each access asks the provider again, so every Encrypt or Decrypt call looks up both keys
	/// twice: once in the check and once for the call.
	/// </summary>
	private static byte[] SymmetricKey
	{
		get
		{
			return KeyProvider?.GetKey("SymmetricKey");
		}
	}

	private static byte[] AuthenticationKey
	{
		get
		{
			return KeyProvider?.GetKey("AuthenticationKey");
		}
	}

	internal static IKeyProvider KeyProvider { get; set; }

	private static void ThrowIfNotConfigured()
	{
		if (SymmetricKey is null || AuthenticationKey is null)
		{
			throw new InvalidOperationException("Incorrect or incomplete configuration. Please call IServiceCollection.AddEncryption()");
		}
	}
}
