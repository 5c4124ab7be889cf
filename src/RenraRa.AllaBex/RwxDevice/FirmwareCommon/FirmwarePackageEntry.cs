/*
 * Holds one flash partition of a firmware package and converts it to and from a FileMetadata
 * record. The entry keeps the partition's base name, a four-byte type code, its flash position and
 * size, access attributes and encryption settings, the plaintext and ciphertext, their hashes and
 * a CRC. To build an entry, call Initialize or SetFileNameAndSize, then SetPlainText, optionally
 * SetCipherText, and finally BuildMetadata. Naming sets the type from the extension, and the type
 * picks Attributes, EncryptionMode and KeyIndex. To read an entry, call LoadMetaData on a new
 * entry; a later SetPlainText then checks the content against the loaded hash.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Numerics;
using Force.Crc32;
using RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;

namespace RenraRa.AllaBex.RwxDevice.FirmwareCommon
{
    /// <summary>
    /// In-memory representation of a single OTA-able flash-able partition
    /// </summary>
    public class FirmwarePackageEntry
    {
        /// <summary>
        /// Base name without its extension. Only SetFileName assigns it, and SetFileName throws if
        /// it is already non-null.
        /// </summary>
        string fileName;
        byte[] plainText;
        byte[] cipherText;
        /// <summary>
        /// SHA-256 of the plaintext. SetPlainText computes it, or it comes from loaded metadata;
        /// once it is nonzero, SetPlainText checks new content against it instead of replacing it.
        /// </summary>
        byte[] plaintextHashValue;
        /// <summary>
        /// Hash or tag supplied with the ciphertext. When it is null, BuildMetadata writes 32 zero
        /// bytes in its place.
        /// </summary>
        byte[] ciphertextHashValue;
        /// <summary>
        /// Size of the metadata name field, including its zero terminator, so a name may use at
        /// most 30 UTF-8 bytes.
        /// </summary>
        const int FilenameMaxLength = 31;
        /// <summary>
        /// uint.MaxValue marks the type as unset, and ValidataMetaData rejects an entry that still
        /// holds it.
        /// </summary>
        uint fileType = uint.MaxValue;

        /// <summary>
        /// Default constructor
        /// </summary>
        public FirmwarePackageEntry()
        {
            Version = 0;
            FlashSize = 0;
            // -1 means no flash position yet. ValidataMetaData rejects any negative value, so a
            // position must be assigned before metadata is built.
            RelativeFlashPositionFromMetadata = -1;
            SubSectorOffset = 0;
            EncryptionMode = 0;
            KeyIndex = 0;
        }

        private string GetFileSystemName()
        {
            if (String.IsNullOrEmpty(fileName))
                return null;
            // Joins the stored base name with the extension implied by the type. For example, base
            // "_menu" with the YALO code gives "_menu.strings.json".
            return new string(fileName) + ConvertToFileExtension(fileName, fileType);
        }

        /// <summary>
        /// Maps a type code back to an extension. The named codes have fixed extensions, except
        /// YALO, whose extension depends on a leading underscore in the name. NOEX adds no
        /// extension.
        /// </summary>
        private static string ConvertToFileExtension(string file_name, uint file_type)
        {
            string extension = "";
            switch (file_type)
            {
                case 0x50495853: //"SXIP"
                case 0x57464C53: //"SLFW"
                    extension = ".sfw";
                    break;
                case 0x4F4C4159: //"YALO"
                    if(file_name.Length > 0 && file_name[0] == '_')
                        extension = ".strings.json";
                    else
                        extension = ".layout.json";
                    break;
                case 0x58454F4E: //"NOEX"
                    break; //no extension for NOEX file
                default:
                    // Any other code must be an extension packed by ConvertToFileType: in
                    // BitConverter byte order its first byte must be '.', and each later nonzero
                    // byte is appended. For example, ".bin" packed on a little-endian machine is
                    // 0x6E69622E, whose bytes 2E 62 69 6E give ".bin" again. A code whose first
                    // byte is not '.' throws InvalidDataException.
                    byte[] extension_bytes = BitConverter.GetBytes(file_type);
                    if (extension_bytes[0] != '.')
                        throw new InvalidDataException();
                    extension += (char)extension_bytes[0];
                    if (extension_bytes[1] != 0)
                        extension += (char)extension_bytes[1];
                    if (extension_bytes[2] != 0)
                        extension += (char)extension_bytes[2];
                    if (extension_bytes[3] != 0)
                        extension += (char)extension_bytes[3];

                    break;
            }
            return extension;
        }

        /// <summary>
        /// Returns the extension of a name and treats .layout.json and .strings.json as single
        /// extensions, which Path.GetExtension alone would report as .json. Returns an empty string
        /// when there is no extension.
        /// </summary>
        private static string GetExtensionFromString(string system_name)
        {
            string bare_extension = ".layout.json";
            if (system_name.EndsWith(bare_extension, StringComparison.OrdinalIgnoreCase))
                return bare_extension;
            bare_extension = ".strings.json";
            if (system_name.EndsWith(bare_extension, StringComparison.OrdinalIgnoreCase))
                return bare_extension;
            string result = Path.GetExtension(system_name);
            if (!String.IsNullOrEmpty(result))
                return result;
            return  "";
        }

        /// <summary>
        /// Derives the type code from the extension of a name. No extension gives the NOEX code.
        /// </summary>
        private static uint ConvertToFileType(string file_name)
        {
            string extension = GetExtensionFromString(file_name);
            if (String.IsNullOrEmpty(extension))
                return 0x58454F4E; //"NOEX"
            if (extension[0] != '.')
                throw new System.ArgumentException(file_name + " extension doesn't begin with '.'");
            if (extension.Equals(".sfw", StringComparison.OrdinalIgnoreCase))
            {
                // .sfw files whose base name starts with "xip", in any case, get the SXIP code;
                // other .sfw files get SLFW.
                if (Path.GetFileNameWithoutExtension(file_name).StartsWith("xip",StringComparison.OrdinalIgnoreCase))
                    return 0x50495853; //"SXIP"
                else
                    return 0x57464C53; //"SLFW"
            }
            else
            if (extension.Equals(".layout.json", StringComparison.OrdinalIgnoreCase))
            {
                // Both JSON kinds share the YALO code, so the type does not record which one was
                // given. ConvertToFileExtension picks it again from whether the base name starts
                // with an underscore.
                return 0x4F4C4159; //"YALO"
            }
            else
            if (extension.Equals(".strings.json", StringComparison.OrdinalIgnoreCase))
            {
                return 0x4F4C4159; //"YALO"
            }
            else
            {
                // Any other extension is packed into the four bytes of a uint. Its UTF-8 bytes are
                // copied from the start: longer extensions are cut to four bytes and shorter ones
                // are zero-padded, so ".c" gives bytes 2E 63 00 00. ConvertToFileExtension unpacks
                // it with the same BitConverter byte order.
                byte[] bytes = Encoding.UTF8.GetBytes(extension);
                byte[] file_type_as_big_endian_bytes = new byte[4];
                Array.Copy(bytes, file_type_as_big_endian_bytes, Math.Min(bytes.Length, file_type_as_big_endian_bytes.Length));
                return BitConverter.ToUInt32(file_type_as_big_endian_bytes,0);
            }
        }

        /// <summary>
        /// Packs nonce, encryption mode, key index, attributes and version
        /// </summary>
        /// <returns></returns>
        BigInteger GetEncryptionSetting()
        {
            // These five setting bytes follow the eight Nonce bytes, with Version split high byte
            // first.
            byte[] remaining_bytes =
                { EncryptionMode, KeyIndex, Attributes, (byte)(Version >> 8), (byte)(Version & 0xFF) };
            // BigInteger reads the 13 bytes as a little-endian two's-complement number. The
            // Version low byte is therefore the most significant byte, and a value of 0x80 or more
            // there makes the result negative.
            return new BigInteger(BitConverter.GetBytes(Nonce).Concat(remaining_bytes).ToArray());
        }

        /// <summary>
        /// Distinguish file purpose by presence of Nonce and Hash
        /// </summary>
        /// <returns></returns>
        public bool IsFileEncrypted()
        {
            // An entry counts as encrypted only if Nonce is nonzero and the ciphertext hash is
            // present and not all zeros. The 32 zero bytes that BuildMetadata writes when no hash
            // was set count as not encrypted.
            if (Nonce == 0 || CiphertextHashValue == null)
                return false;
            return !CiphertextHashValue.All(o => o == 0);
        }

        /// <summary>
        /// Distinguish file purpose by presence of Hash
        /// </summary>
        /// <returns></returns>
        public bool IsFileHashValuePreloader()
        {
            // True once a nonzero plaintext hash exists, whether from SetPlainText or
            // LoadMetaData. From then on, SetPlainText checks content against the hash instead of
            // storing a new one.
            if (PlaintextHashValue == null)
                return false;
            return !PlaintextHashValue.All(o => o == 0);
        }

        /// <summary>
        /// The OS and filesystem in the Device will use this name
        /// </summary>
        /// <remarks>
        /// This is the base file name followed by the extension implied by the file type.
        /// </remarks>
        public string FileSystemName
        {
            get
            {
                return GetFileSystemName();
            }
        }

        /// <summary>
        /// Gets the data write protection mode
        /// </summary>
        public int AccessMode
        {
            get
            {
                // The low two bits of Attributes, so the range is 0 to 3.
                return Attributes & 0x3;
            }
        }

        /// <summary>
        /// Returns True only if device is allowed to write FlashSize bytes.
        /// </summary>
        public bool IsDeviceWriteAllowed
        {
            get
            {
                // Bit 2 of Attributes. Of the defaults SetFileType assigns, only the NOEX value 5
                // sets it.
                return (Attributes & 0x4) != 0;
            }
        }

        /// <summary>
        /// Gets file type
        /// </summary>
        public uint Type
        {
            get
            {
                return fileType;
            }
            set
            {
                // Assigning a type also resets Attributes, EncryptionMode and KeyIndex to that
                // type's defaults.
                SetFileType(value);
            }
        }

        /// <summary>
        /// Filename config also implies a particular type
        /// </summary>
        public string Filename
        {
            get
            {
                return fileName;
            }
            set
            {
                // Throws if a name is already set, and does not change the type.
                SetFileName(value);
            }
        }

        /// <summary>
        /// File version
        /// </summary>
        public ushort Version
        {
            get;
            set;
        }

        /// <summary>
        /// Relative flash position, -1 if not set
        /// </summary>
        public int RelativeFlashPositionFromMetadata
        {
            get;
            set;
        }

        /// <summary>
        /// Size of the flash space for this partition
        /// </summary>
        public uint FlashSize
        {
            get;
            set;
        }

        /// <summary>
        /// Access and write attributes
        /// </summary>
        public byte Attributes
        {
            get;
            set;
        }

        /// <summary>
        /// Index of the key used for encryption
        /// </summary>
        public byte KeyIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Encryption mode of the file
        /// </summary>
        public byte EncryptionMode
        {
            get;
            set;
        }

        /// <summary>
        /// Offset inside the sub sector
        /// </summary>
        public byte SubSectorOffset
        {
            get;
            set;
        }
        
        /// <summary>
        /// CRC over plaintext is used for file mixing
        /// </summary>
        uint CRC32
        {
            get
            {
                // With no plaintext the CRC is 0, and Validate compares that against Mixed.
                if (plainText == null)
                    return 0;
                // Crc32CAlgorithm computes CRC-32C, the Castagnoli polynomial.
                return Crc32CAlgorithm.Compute(plainText);
            }            
        }

        /// <summary>
        /// Plaintext file data
        /// </summary>
        public byte[] PlainText
        {
            get
            {
                return plainText;
            }
        }

        /// <summary>
        /// Encrypted file data
        /// </summary>
        public byte[] CipherText
        {
            get
            {
                return cipherText;
            }
        }

        /// <summary>
        /// SHA-256 of the plaintext
        /// </summary>
        public byte[] PlaintextHashValue
        {
            get
            {
                return plaintextHashValue;
            }
        }

        /// <summary>
        /// Hash or tag of the ciphertext
        /// </summary>
        public byte[] CiphertextHashValue
        {
            get
            {
                return ciphertextHashValue;
            }
        }

        /// <summary>
        /// phrase is used to encrypt the file
        /// </summary>
        public ulong Nonce
        {
            get;
            set;
        }

        /// <summary>
        /// CRC of plaintext
        /// </summary>
        public uint Mixed
        {
            get;
            set;
        }

        /// <summary>
        /// Nonce combined with the encryption settings of this file
        /// </summary>
        /// <returns></returns>
        public BigInteger EncryptionSetting
        {
            get
            {
                return GetEncryptionSetting();
            }
        }

        /// <summary>
        /// Sets the base file name from a file path
        /// </summary>
        /// <param name="system_name"></param>
        public void SetFileName(string system_name)
        {
            if (system_name == null)
                throw new ArgumentNullException(nameof(system_name));
            // Only the last path segment is kept, so any directories in the argument are dropped.
            system_name = Path.GetFileName(system_name);
            if (String.IsNullOrWhiteSpace(system_name))
                throw new ArgumentException("not a file path", nameof(system_name));
            string extension = GetExtensionFromString(system_name);
            // Cuts off the extension found by GetExtensionFromString, so "dir/ui.layout.json"
            // stores "ui". A name that is only an extension, such as ".sfw", leaves an empty base
            // and throws.
            string base_name = extension.Length > 0 ? system_name.Substring(0, system_name.Length - extension.Length) : system_name;
            if (String.IsNullOrWhiteSpace(base_name))
                throw new ArgumentException("Enpty base file name");
            // A second name for the same entry is refused, so LoadMetaData also fails on an entry
            // that already has a name.
            if (fileName != null)
                throw new InvalidOperationException("Try to add file " + system_name + " again");
            fileName = base_name.ToString();
        }

        /// <summary>
        /// Sets file name and the type implied by it
        /// </summary>
        /// <param name="system_name"></param>
        public void Initialize(string system_name)
        {
            // The name is set before the type so that SetFileType can see the base name and apply
            // the fixed settings for its special partition names.
            SetFileName(system_name);
            SetFileType(ConvertToFileType(system_name));
        }

        /// <summary>
        /// Sets file name, the type implied by it and the flash size
        /// </summary>
        /// <param name="system_name"></param>
        /// <param name="flash_size"></param>
        public void SetFileNameAndSize(string system_name, uint flash_size)
        {
            SetFileName(system_name);
            SetFileType(ConvertToFileType(system_name));
            // SetFileType leaves FlashSize alone, so the size is assigned afterwards.
            // SetCipherText later replaces it if plaintext is loaded by then.
            FlashSize = flash_size;
        }

        /// <summary>
        /// Files are not image, preloader, etc. 
        /// This sets attributes to match a type
        /// </summary>
        /// <param name="file_type"></param>
        void SetFileType(uint file_type)
        {
            fileType = file_type;

            // These base names get the GCM settings whatever their type. The check reads Filename,
            // so it applies only when the name is already set, as in Initialize. LoadMetaData sets
            // the type before the name and then overwrites these fields anyway.
            if(Filename == "sdio_slave" || Filename == "esp32_bl" || Filename == "partition-table")
            {
                Attributes = 1;
                EncryptionMode = (byte)FirmwareContentEncryptionMode.AESGCM;
                KeyIndex = FirmwareContentKeyIndexes.AES_GCM_ENCRYPTION_ID; //sbl config key
                return;
            }

            switch (file_type)
            {
                case 0x50495853: //SXIP
                    Attributes = 2;
                    EncryptionMode = (byte)FirmwareContentEncryptionMode.AESOnTheFlyDecryption;
                    KeyIndex = FirmwareContentKeyIndexes.AES_OTFDEC_ID; //preloader key
                    break;
                case 0x57464C53: //SLFW
                    Attributes = 1;
                    EncryptionMode = (byte)FirmwareContentEncryptionMode.AESGCM;
                    KeyIndex = FirmwareContentKeyIndexes.AES_GCM_ENCRYPTION_ID; //sbl config key
                    break;
                case 0x58454F4E: //"NOEX"
                    // 5 sets access mode 1 plus the device write bit, which also exempts the entry
                    // from the Version check in ValidataMetaData.
                    Attributes = 5;
                    //No Cryptography
                    EncryptionMode = (byte)FirmwareContentEncryptionMode.None; // NO encryption at all
                    KeyIndex = FirmwareContentKeyIndexes.NO_ENCRYPTION_ID; //NonEncrypiton 'D'
                    break;
                default:
                    // Every other type, including layout files and packed extensions, gets the
                    // same settings as SLFW.
                    Attributes = 1;
                    EncryptionMode = (byte)FirmwareContentEncryptionMode.AESGCM;
                    KeyIndex = FirmwareContentKeyIndexes.AES_GCM_ENCRYPTION_ID; //sbl config key
                    break;
            }
        }

        /// <summary>
        /// Accepts the plaintext file data.  The data must not be encrypted
        /// </summary>
        /// <param name="content"></param>
        /// <remarks>
        /// The encrypted version is later assigned to <see cref="CipherText"/> when the file 
        /// is loaded in cryptography unit.
        /// </remarks>
        public void SetPlainText(byte[] content)
        {
            // A preset FlashSize is a hard limit. With FlashSize 0, the content length becomes the
            // size, so 1000 bytes of content sets FlashSize to 1000.
            if (FlashSize > 0 && content.Length > FlashSize)
                throw new InvalidDataException("file " + fileName + " will be truncated");
            if (FlashSize == 0)
                FlashSize = (uint)content.Length;
            // A nonzero sub-sector offset is rejected; BuildMetadata always writes 0 for it.
            if (SubSectorOffset != 0)
                throw new NotImplementedException("currently SubSectorOffset is reserved for future use");

            // The caller's array is kept by reference, while Mixed and the hash are computed once
            // here. The content must therefore stay unchanged, or the CRC check in Validate fails.
            plainText = content;

            //encrypting doesn't happen in this class
            Mixed = CRC32;

            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] plaintext_hash = sha256.ComputeHash(plainText, 0, plainText.Length);
                // When a hash already exists, from LoadMetaData or an earlier call, the new
                // content must match it. Plaintext can therefore be set again only with identical
                // bytes.
                if (IsFileHashValuePreloader()) //hash already assigned, validate instead of assign, self-test
                {
                    if (plaintextHashValue == null)
                        throw new InvalidDataException("just a trivial message");
                    if (!plaintext_hash.SequenceEqual(plaintextHashValue))
                        throw new InvalidDataException("Loading content to file " + FileSystemName + " with mis-matched hash value");
                }
                else
                {
                    plaintextHashValue = new Span<byte>(plaintext_hash).ToArray();
                }
            }
        }

        /// <summary>
        /// Receives the ciphertext
        /// </summary>
        /// <param name="content">ciphertext data</param>
        /// <param name="mac">checksum</param>
        public void SetCipherText(byte[] content, byte[] mac)
        {
            // FlashSize is recomputed from the plaintext, replacing any size set before, and the
            // ciphertext must be exactly that long.
            switch (EncryptionMode)
            {
                case 0:
                case (byte)FirmwareContentEncryptionMode.None:
                    // Without encryption, the ciphertext has the plaintext length.
                    if (plainText != null)
                        FlashSize = (uint)plainText.Length;
                    break;
                case (byte)FirmwareContentEncryptionMode.AESOnTheFlyDecryption:
                case (byte)FirmwareContentEncryptionMode.AESGCM:
                    // The AES modes round up to a 16-byte block: 1000 bytes give (1015 & ~15) =
                    // 1008, while 1024 stays 1024.
                    if (plainText != null)
                        FlashSize = (uint)((plainText.Length + 15) & (~15));
                    break;
                default:
                    // Any other mode value throws before anything is stored.
                    throw new InvalidDataException("unsupported encryption mode for " + FileSystemName);
            }
            // If no plaintext is loaded, the existing FlashSize is the expected length.
            if (FlashSize != content.Length)
                throw new InvalidOperationException("encryption bug: output validation failed");
            cipherText = content;
            // The MAC is stored as its own array, and ValidataMetaData requires it to be 32 bytes
            // long.
            ciphertextHashValue = new Span<byte>(mac).ToArray();
        }

        /// <summary>
        /// Checks only the fields that metadata needs, not the data. The name and type must be set,
        /// the position non-negative and the size nonzero. A key index is needed when a mode is
        /// set, and at least one 32-byte hash must be present. SFW types need an encryption mode,
        /// and Version must be set unless the device may write the partition.
        /// </summary>
        void ValidataMetaData()
        {
            if (String.IsNullOrEmpty(fileName))
                throw new InvalidDataException(Filename + " metadata: fileName not set");
            if(fileType == uint.MaxValue)
                throw new InvalidDataException(Filename + " metadata: fileType not set");
            if (RelativeFlashPositionFromMetadata < 0)
                throw new InvalidDataException(Filename + " metadata: FlashPosition not set");
            if (FlashSize == 0)
                throw new InvalidDataException(Filename + " metadata: FlashSize not set");
            if (EncryptionMode != 0 &&
                 KeyIndex == 0)
                throw new InvalidDataException(Filename + " metadata: KeyIndex not set");
            // At least one of SetPlainText, SetCipherText or LoadMetaData must have supplied a
            // hash.
            if( plaintextHashValue == null &&
                 ciphertextHashValue == null)
                throw new InvalidDataException(Filename + " metadata: SetPlainText() or SetCipherText() not called");
            if (plaintextHashValue != null &&
                 plaintextHashValue.Length != SHA256.HashSizeInBytes)
                throw new InvalidDataException(Filename + " metadata: incorrect plaintextHashValue.Length");
            if (ciphertextHashValue != null &&
                 ciphertextHashValue.Length != SHA256.HashSizeInBytes)
                throw new InvalidDataException(Filename + " metadata: incorrect ciphertextHashValue.Length");
            if (fileType == 0x57464C53 /*SLFW*/ && EncryptionMode == 0)
                throw new InvalidDataException(Filename + " metadata: EncryptionMode not set");
            if (fileType == 0x50495853 /*SXIP*/ && EncryptionMode == 0)
                throw new InvalidDataException(Filename + " metadata: EncryptionMode not set");

            // Partitions without the write bit in Attributes need a nonzero Version.
            if (!IsDeviceWriteAllowed && Version == 0)
                throw new InvalidDataException(Filename + " metadata: Version not set");
        }

        /// <summary>
        /// A validation of the set fields + data
        /// </summary>
        public void Validate()
        {
            ValidataMetaData();

            // FlashSize may be larger than the data but never smaller.
            if (plainText != null &&
                 plainText.Length > FlashSize)
                throw new InvalidDataException(Filename + " plainText.Length bigger then FlashSize");
            if (cipherText != null &&
                 cipherText.Length > FlashSize)
                throw new InvalidDataException(Filename + " cipherText.Length bigger then FlashSize");

            // Mixed must equal the CRC of the current plaintext. With no plaintext, CRC32 is 0, so
            // an entry loaded with a nonzero Mixed fails here until its plaintext is set.
            if (Mixed != CRC32)
            {
                throw new InvalidDataException(Filename + " CRC32 does not match");
            }
        }

        /// <summary>
        /// Assembles the metadata field for this partition.
        /// </summary>
        /// <returns></returns>
        public Models.FileMetadata BuildMetadata()
        {
            // Validate runs first, so metadata is built only from an entry that passes every
            // check. Plaintext is also required, because real_file_size comes from it.
            Validate();

            if (PlainText == null)
                throw new InvalidOperationException(Filename + " Try to build meta data before file data loaded");

            // real_file_size is the plaintext length, which can be smaller than flash_size, for
            // example after block rounding in SetCipherText.
            FileMetadata metadata = new FileMetadata
            {
                type = fileType,
                version = Version,
                flash_pos = FlashSpaceAllocator.RelativeAddressToSectorOffset(RelativeFlashPositionFromMetadata),
                flash_size = FlashSize,
                real_file_size = (uint)PlainText.Length,
                attributes = Attributes,
                key_index = KeyIndex,
                encryption_mode = EncryptionMode,
                sub_sector_offset = 0,
                Mixed = Mixed,
                Nonce = Nonce,
                filename = Encoding.UTF8.GetBytes(Filename)
            };
            //fill file name, keeping room for its terminator
            if (metadata.filename.Length >= FilenameMaxLength)
                throw new InvalidDataException(Filename + " metadata: fileName longer than " + (FilenameMaxLength - 1) + " bytes");
            // Padding to 31 bytes fills the rest with zeros, and since the name is at most 30
            // bytes, at least one terminator follows it. FileNameFromBytes needs that terminator
            // when reading back; for example, "boot" becomes 4 bytes plus 27 zeros.
            Array.Resize(ref metadata.filename, FilenameMaxLength);
            metadata.always_zero = 0;
            if(plaintextHashValue == null)
                throw new InvalidDataException("Missing plaintextHashValue in file meta data");
            metadata.plaintext_sha256 = plaintextHashValue;
            // Without a ciphertext hash the field holds 32 zeros, which IsFileEncrypted reads as
            // not encrypted after loading.
            if (ciphertextHashValue != null)
                metadata.ciphertext_sha256_or_gcm_tag = ciphertextHashValue;
            else
                metadata.ciphertext_sha256_or_gcm_tag = new byte[SHA256.HashSizeInBytes];
            return metadata;
        }

        /// <summary>
        /// Loads file metadata to this entry
        /// </summary>
        /// <param name="metadata"></param>
        public void LoadMetaData(Models.FileMetadata metadata)
        {
            // A nonzero value rejects the whole record before any field is set.
            if (metadata.always_zero != 0)
                throw new InvalidDataException($"metadata field always_zero is {metadata.always_zero}");

            // Type is assigned first because its setter resets Attributes, KeyIndex and
            // EncryptionMode. The loaded values assigned below then take their place.
            Type = metadata.type;
            Version = metadata.version;
            RelativeFlashPositionFromMetadata = FlashSpaceAllocator.SectorOffsetToRelativeAddress(metadata.flash_pos);
            FlashSize = metadata.flash_size;
            Attributes = metadata.attributes;
            KeyIndex = metadata.key_index;
            EncryptionMode = metadata.encryption_mode;
            SubSectorOffset = metadata.sub_sector_offset;
            Mixed = metadata.Mixed;
            Nonce = metadata.Nonce;
            // Setting Filename throws if this entry already has a name, so metadata must be loaded
            // into a new entry. An empty stored name decodes to "" and is rejected by SetFileName.
            Filename = FileNameFromBytes(metadata.filename);
            // A nonzero loaded hash makes IsFileHashValuePreloader true, so a later SetPlainText
            // verifies the content against it.
            plaintextHashValue = metadata.plaintext_sha256;
            ciphertextHashValue = metadata.ciphertext_sha256_or_gcm_tag;
            // The checks run only after every field is set; Mixed and the data are not checked
            // here.
            ValidataMetaData();
        }

        /// <summary>
        /// Decodes a zero-terminated name from the first 31 bytes. Bytes before the first zero must
        /// be printable ASCII 0x20 to 0x7E, and every byte after it up to index 30 must be zero.
        /// Without a zero in that range it throws; "boot" followed by 27 zeros gives "boot".
        /// </summary>
        static String FileNameFromBytes(byte[] filename)
        {
            if(filename == null)
                throw new ArgumentNullException("filename is missing");
            for(int i=0; i < FilenameMaxLength; ++i)
            {
                // An array shorter than 31 bytes with no earlier zero throws
                // IndexOutOfRangeException here.
                byte c = filename[i];
                if (c == 0)
                {
                    // i is the index of the terminator, and so also the length of the name.
                    byte[] terminated_filename = new byte[i];
                    while (i < FilenameMaxLength)
                    {
                        if (filename[i] != 0)
                        {
                            throw new InvalidDataException("filename character are not allowed after string terminator");
                        }
                        ++i;
                    }
                    Array.Copy(filename, 0, terminated_filename, 0, terminated_filename.Length);
                    return Encoding.UTF8.GetString(terminated_filename);
                }
                if (c < 0x20 || c > 0x7E)
                {
                    throw new InvalidDataException("filename character is not allowed");
                }
            }
            throw new ArgumentException("filename does not have string terminator " + Encoding.UTF8.GetString(filename));
        }
    }
}
