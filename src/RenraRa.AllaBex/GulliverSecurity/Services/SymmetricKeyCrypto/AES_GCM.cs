/*
 * Encrypts and decrypts with AES-GCM using the key that Keys returns for a one-byte index; each
 * call builds a fresh AesGcm that is disposed on return, so calls share no cipher state.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.ExceptionServices;
using System.Runtime;

namespace RenraRa.AllaBex.GulliverSecurity.Services.SymmetricKeyCrypto;

public class AES_GCM
{
    public AES_GCM(Keys keys)
    {
        this.keys = keys;
    }

    private readonly Keys keys;

    public byte[] Encrypt(byte key_idx, byte[] nonce, byte[] data, out byte[] tag, byte[]? associatedData = null)
    {
        if (nonce == null)
        {
            throw new ArgumentNullException(nameof(nonce));
        }

        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        // The same nonce and associatedData must later be passed to Decrypt for the tag to verify.
        if (nonce.Length < AesGcm.NonceByteSizes.MinSize || nonce.Length > AesGcm.NonceByteSizes.MaxSize)
        {
            throw new ArgumentException("nonce Length is invalid");
        }

        byte[] encryption_key = keys.GetKey(key_idx);

        using AesGcm aesGcm = new(encryption_key);

        byte[] cipher_text = new byte[data.Length];
        tag = new byte[AesGcm.TagByteSizes.MaxSize];

        aesGcm.Encrypt(nonce, data, cipher_text, tag, associatedData);
        // The 16-byte tag is zero-extended to 32 bytes; Decrypt trims it back to 16 before
        // verifying.
        Array.Resize(ref tag, 32);

        return cipher_text;
    }

    public byte[] Decrypt(byte key_idx, byte[] nonce, byte[] cipher_text, byte[] tag, byte[]? associatedData = null)
    {
        if (nonce == null)
        {
            throw new ArgumentNullException(nameof(nonce));
        }

        if (cipher_text == null)
        {
            throw new ArgumentNullException(nameof(cipher_text));
        }

        if (tag == null)
        {
            throw new ArgumentNullException(nameof(tag));
        }

        if (nonce.Length < AesGcm.NonceByteSizes.MinSize || nonce.Length > AesGcm.NonceByteSizes.MaxSize)
        {
            throw new ArgumentException("nonce Length is invalid");
        }

        byte[] decryption_key = keys.GetKey(key_idx);

        using AesGcm aesGcm = new(decryption_key);

        byte[] plain_text = new byte[cipher_text.Length];
        // A tag of any length is cut or zero-padded to 16 bytes; a mismatch makes AesGcm.Decrypt
        // throw a CryptographicException.
        Array.Resize(ref tag, AesGcm.TagByteSizes.MaxSize);

        aesGcm.Decrypt(nonce, cipher_text, tag, plain_text, associatedData);

        return plain_text;
    }
}
