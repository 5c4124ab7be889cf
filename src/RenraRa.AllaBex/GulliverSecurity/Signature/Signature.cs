/*
 * Provides ECDSA P-256 signing keys held in Windows CNG key storage. KeyLocator names a key as a
 * persistent G{guid} entry or as an E{hex} public key. LocalAsymmetricKeyService maps a locator to
 * a CNG key name, then opens, creates or imports the key and wraps it in LocalNIST_P256.
 * AsymmetricKey hashes a stream or array with SHA-256 and hands the hash to SignHash, which checks
 * the key's public point, signs and verifies its own output. KeyVaultAsymmetricKeyService throws
 * NotImplementedException from each member.
 */
using RenraRa.AllaBex.Common;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace RenraRa.AllaBex.GulliverSecurity.Signature;

public interface IAsymmetricKeyService
{
    AsymmetricKey GetKey(KeyLocator key_identifier);
    AsymmetricKey CreateNewKey(KeyLocator key_identifier);
    AsymmetricKey ImportKey(KeyLocator key_identifier, byte[] private_blob);

    /// <summary>
    /// Each call returns a new instance, so LocalAsymmetricKeyService comes back bound to the
    /// software key storage provider.
    /// </summary>
    static IAsymmetricKeyService KeyServicefactory<T>() where T : class, IAsymmetricKeyService, new()
    {
        return new T();
    }
}

/// <summary>
/// represent a key ID
/// prefixed by "G" are in the software key store
/// prefixed by "E" are derived from a public key
/// </summary>
public class KeyLocator
{
    public readonly string key_identifier;

    private KeyLocator(string name)
    {
        key_identifier = name;
    }

    public override string ToString()
    {
        return key_identifier;
    }

    public bool IsPersistent
    {
        get
        {
            // Only the first character matters: any identifier not starting with G is parsed by
            // CreateNewKey as a hex public key.
            return key_identifier[0] == 'G';
        }
    }
    public static KeyLocator FromGuid(Guid from_guid)
    {
        return new KeyLocator($"G{{{from_guid}}}");
    }

    public static KeyLocator FromPublicKey(byte[] key)
    {
        // Bytes become uppercase hex without separators, e.g. { 0xAB, 0xCD } gives E{ABCD}; a
        // 64-byte key gives 128 digits.
        return new KeyLocator("E{" + BitConverter.ToString(key).Replace("-", "") + "}");
    }
}

internal class KeyVaultAsymmetricKeyService : IAsymmetricKeyService
{
    AsymmetricKey IAsymmetricKeyService.CreateNewKey(KeyLocator key_identifier)
    {
        throw new NotImplementedException();
    }

    AsymmetricKey IAsymmetricKeyService.GetKey(KeyLocator key_identifier)
    {
        throw new NotImplementedException();
    }

    AsymmetricKey IAsymmetricKeyService.ImportKey(KeyLocator key_identifier, byte[] private_blob)
    {
        throw new NotImplementedException();
    }
}

internal class LocalNIST_P256 : AsymmetricKey
{
    readonly CngKey key_material;

    /// <summary>
    /// Takes 64 bytes, 32 for X then 32 for Y, and puts the fixed 8-byte header in front to form an
    /// EccPublicBlob; any other length throws.
    /// </summary>
    internal static CngKey ImportECDsa256PublicKey(byte[] public_key)
    {
        if (public_key.Length != 64)
            throw new InvalidOperationException();

        byte[] cngBlob = new byte[s_cngBlobPrefix.Length + 64];
        Buffer.BlockCopy(s_cngBlobPrefix, 0, cngBlob, 0, s_cngBlobPrefix.Length);
        Buffer.BlockCopy(public_key, 0, cngBlob, s_cngBlobPrefix.Length, 64);

        return CngKey.Import(cngBlob, CngKeyBlobFormat.EccPublicBlob);
    }

    /// <summary>
    /// The reverse of the import accepts only a 72-byte blob starting with the same header and
    /// returns the 64 coordinate bytes that become public_key.
    /// </summary>
    internal static byte[] ExportECDsa256PublicKey(CngKey public_key)
    {
        byte[] cngBlob = public_key.Export(CngKeyBlobFormat.EccPublicBlob);

        if (cngBlob.Length != s_cngBlobPrefix.Length + 64)
            throw new InvalidOperationException();

        if (!cngBlob.Take(s_cngBlobPrefix.Length).SequenceEqual(s_cngBlobPrefix))
            throw new InvalidOperationException();

        byte[] publicKey = new byte[64];
        Buffer.BlockCopy(cngBlob, s_cngBlobPrefix.Length, publicKey, 0, 64);

        return publicKey;
    }

    internal LocalNIST_P256(IAsymmetricKeyService storage, KeyLocator key_name, CngKey key_material)
        : base(storage, key_name, LocalNIST_P256.ExportECDsa256PublicKey(key_material))
    {
        this.key_material = key_material;
    }

    static readonly byte[] s_cngBlobPrefix = { (byte)'E', (byte)'C', (byte)'S', (byte)'1', (byte)' ', 0, 0, 0 };

    public override byte[] SignHash(byte[] hashValue)
    {
        using (var key = new ECDsaCng(key_material))
        {
            // verify public key
            var parameters = key.ExportParameters(false);   // just public key

            // Throws when key_material and the stored public_key disagree: the first 32 bytes must
            // equal X and the rest must equal Y.
            if (!parameters.Q.X!.SequenceEqual(public_key.Take(32)) ||
                !parameters.Q.Y!.SequenceEqual(public_key.Skip(32)))
            {
                throw new InvalidOperationException();
            }

            // sign
            byte[] signature = key.SignHash(hashValue);

            // verify
            if (!VerifyHash(hashValue, signature))
                throw new Exception("signing output verification failed");

            // Reached only after VerifyHash has accepted the new signature against the stored
            // public key; for P-256 it is 64 bytes, r then s.
            return signature;
        }
    }

    public override bool VerifyHash(byte[] hash, byte[] signature)
    {
        // Uses only the stored public_key, re-imported into a temporary CNG key, so no private
        // material is needed; both coordinates must be 32 bytes and match.
        using (var public_key_material = ImportECDsa256PublicKey(public_key))
        using (var key = new ECDsaCng(public_key_material))
        {
            ECParameters param = key.ExportParameters(false);   // just public key

            if (param.Q.X!.Length != 32 || param.Q.Y!.Length != 32)
            {
                throw new InvalidOperationException();
            }

            if (!param.Q.X!.SequenceEqual(public_key.Take(32)) ||
                !param.Q.Y!.SequenceEqual(public_key.Skip(32)))
            {
                throw new InvalidOperationException();
            }

            return key.VerifyHash(hash, signature);
        }
    }

    public override byte[] ExportKey()
    {
        // Plaintext private export, which succeeds only if the key's export policy allows it;
        // CreateNewKey and ImportKey both set AllowPlaintextExport.
        return key_material.Export(CngKeyBlobFormat.EccFullPrivateBlob);
    }
}

public sealed class LocalAsymmetricKeyService : IAsymmetricKeyService
{
    readonly CngProvider key_storage_provider;
    readonly string location_name;
    public LocalAsymmetricKeyService()
    {
        key_storage_provider = CngProvider.MicrosoftSoftwareKeyStorageProvider;
        location_name = "local";
    }

    internal LocalAsymmetricKeyService(CngProvider provider)
    {
        this.key_storage_provider = provider;

        // Only the software and smart-card providers are accepted, and any other provider throws
        // NotSupportedException.
        if (key_storage_provider == CngProvider.MicrosoftSoftwareKeyStorageProvider)
        {
            location_name = "local";
        }
        else if (key_storage_provider == CngProvider.MicrosoftSmartCardKeyStorageProvider)
        {
            location_name = "smart_card";
        }
        else
        {
            throw new NotSupportedException();
        }
    }

    private string get_file_name(KeyLocator key_locator)
    {
        return get_key_name(key_locator) + ".blob";
    }

    /// <summary>
    /// Both providers yield location_identifier_p256, e.g. local_E{ABCD}_p256, so one locator gets
    /// different names under different providers.
    /// </summary>
    private string get_key_name(KeyLocator key_locator)
    {
        if (key_storage_provider == CngProvider.MicrosoftSoftwareKeyStorageProvider)
        {
            return location_name + "_" + key_locator.key_identifier + "_p256";
        }
        if (key_storage_provider == CngProvider.MicrosoftSmartCardKeyStorageProvider)
        {
            return location_name + "_" + key_locator.key_identifier + "_p256";
        }
        throw new NotImplementedException();
    }

    /// <summary>
    /// Returns null rather than throwing when no key of that name exists; sign_executable checks
    /// for this null.
    /// </summary>
    public AsymmetricKey GetKey(KeyLocator key_identifier)
    {
        var key_name = get_key_name(key_identifier);

        if (!CngKey.Exists(key_name, key_storage_provider))
            return null;

        return new LocalNIST_P256(this, key_identifier, CngKey.Open(key_name, key_storage_provider));
    }

    public AsymmetricKey CreateNewKey(KeyLocator key_identifier)
    {
        // A null locator creates an unnamed ephemeral key; a G locator creates a named persisted
        // key and refuses to overwrite an existing one; any other locator imports the public key
        // written in its text.
        if (key_identifier != null)
        {
            if (key_identifier.IsPersistent)
            {
                var key_name = get_key_name(key_identifier);
                if (CngKey.Exists(key_name, key_storage_provider))
                    throw new InvalidOperationException($"key {key_name} already exists");

                var creation_parameters = new CngKeyCreationParameters()
                {
                    ExportPolicy = CngExportPolicies.AllowExport | CngExportPolicies.AllowPlaintextExport,
                    KeyCreationOptions = CngKeyCreationOptions.None,
                    KeyUsage = CngKeyUsages.Signing,
                    Provider = key_storage_provider,
                };

                CngKey newKey = CngKey.Create(CngAlgorithm.ECDsaP256, key_name, creation_parameters);

                return new LocalNIST_P256(this, key_identifier, newKey);
            }
            else
            {
                // public key is taken from key_identifier
                var public_key_bytes = Enumerable.Range(2, key_identifier.key_identifier.Length - 3)
                    .Where(x => x % 2 == 0)
                    .Select(x => Convert.ToByte(key_identifier.key_identifier.Substring(x, 2), 16))
                    .ToArray();

                // Hex pairs are read from index 2 up to the character before the closing brace:
                // for E{ABCD} (length 7) the range 2..5 keeps indices 2 and 4, giving 0xAB and
                // 0xCD; anything but 64 bytes makes the import throw.
                return new LocalNIST_P256(this, key_identifier, LocalNIST_P256.ImportECDsa256PublicKey(public_key_bytes));
            }
        }
        else
        {
            // ephemeral key
            CngKeyCreationParameters creation_parameters = new CngKeyCreationParameters()
            {
                ExportPolicy = CngExportPolicies.AllowExport | CngExportPolicies.AllowPlaintextExport,
                KeyCreationOptions = CngKeyCreationOptions.None,
                KeyUsage = CngKeyUsages.Signing
            };
            return new LocalNIST_P256(this, null, CngKey.Create(CngAlgorithm.ECDsaP256, null, creation_parameters));
        }
    }

    /// <summary>
    /// Import key for signing (with private key)
    /// </summary>
    public AsymmetricKey ImportKey(KeyLocator key_identifier, byte[] private_blob)
    {
        var key_name = get_key_name(key_identifier);
        var key_filename = get_file_name(key_identifier);

        if (private_blob == null)
            throw new ArgumentException("private_blob is required");
        // An existing key with the same name is never replaced.
        if (CngKey.Exists(key_name, key_storage_provider))
            throw new InvalidOperationException($"key {key_identifier} already exists");

        CngKeyBlobFormat private_format = CngKeyBlobFormat.EccFullPrivateBlob;

        var key_creation_parameters = new CngKeyCreationParameters()
        {
            ExportPolicy = CngExportPolicies.AllowPlaintextExport,
            KeyCreationOptions = CngKeyCreationOptions.None,
            KeyUsage = CngKeyUsages.Signing,
            Provider = key_storage_provider
        };

        // The blob must be in EccFullPrivateBlob form; passing it as a property named after that
        // format makes CNG create a persisted key holding the supplied private key.
        key_creation_parameters.Parameters.Add(new CngProperty(private_format.Format, private_blob, CngPropertyOptions.None));

        CngKey newKey = CngKey.Create(CngAlgorithm.ECDsaP256, key_name, key_creation_parameters);
        return new LocalNIST_P256(this, key_identifier, newKey);
    }
}

public abstract class AsymmetricKey
{
    private readonly IAsymmetricKeyService key_storage;
    private readonly KeyLocator key_name;
    public readonly byte[] public_key;

    public IAsymmetricKeyService Storage
    {
        get
        {
            return key_storage;
        }
    }

    public KeyLocator Name
    {
        get
        {
            return key_name;
        }
    }

    /// <summary>
    /// Storage must be non-null, but name may be null, as for ephemeral keys; in LocalNIST_P256,
    /// public_key is the 64-byte X||Y export.
    /// </summary>
    protected AsymmetricKey(IAsymmetricKeyService key_storage, KeyLocator name, byte[] public_key)
    {
        if (key_storage == null)
        {
            throw new ArgumentNullException("key_storage is null");
        }

        this.key_storage = key_storage;
        this.public_key = public_key;

        key_name = name;
    }

    /// <summary>
    /// produces a signature of the stream content with SHA256
    /// </summary>
    public byte[] GetFileSignature(Stream stream)
    {
        byte[] hash;
        using (SHA256 sha256 = SHA256.Create())
        {
            // Rewinding means the stream must be seekable and its whole content is hashed,
            // whatever its position before the call.
            stream.Position = 0;
            hash = sha256.ComputeHash(stream);
        }

        return SignHash(hash);
    }

    /// <summary>
    /// produces a signature of the data with SHA256
    /// </summary>
    public byte[] GetFileSignature(byte[] data)
    {
        byte[] hash;
        using (SHA256 sha256 = SHA256.Create())
        {
            hash = sha256.ComputeHash(data);
        }

        return SignHash(hash);
    }

    /// <summary>
    /// Receives the 32-byte SHA-256 digest that GetFileSignature computes.
    /// </summary>
    public abstract byte[] SignHash(byte[] hash);
    public abstract bool VerifyHash(byte[] hash, byte[] signature);
    public abstract byte[] ExportKey();
}
