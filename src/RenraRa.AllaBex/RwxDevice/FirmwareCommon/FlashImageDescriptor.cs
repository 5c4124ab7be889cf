/*
 * Turns a JSON array of typed objects into a package version and a list of flash entries, checking
 * each entry's size, permissions and encryption as it goes. Process deserializes the text and
 * walks it in order: a single "Header" object sets the version, and each "FlashEntry" object is
 * validated by ProcessFlashEntryTag and appended to files. Entries accumulate across calls to
 * Process. FindFile then looks entries up by bare file name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;

namespace RenraRa.AllaBex.RwxDevice.FirmwareCommon
{
    public class FlashImageDescriptor
    {
        /// <summary>
        /// Stays 0 until a Header object is processed.
        /// </summary>
        uint PackageVersion;
        public List<FirmwarePackageEntry> files = new List<FirmwarePackageEntry>();

        public FlashImageDescriptor()
        {
            PackageVersion = uint.MinValue;
        }

        /// <summary>
        /// Builds one entry whose size is a whole number of erasable sectors. Any validation
        /// failure throws InvalidDataException, and Process adds nothing for that object.
        /// </summary>
        private FirmwarePackageEntry ProcessFlashEntryTag(FlashImageDescriptorObject obj)
        {

            string flashImageFileName = obj.Payload.Name;
            int? unprocessedMaxSizeOfImage = obj.Payload.Space;
            int? unprocessedNumberOfFlashSectors = obj.Payload.Sectors;

            string unprocessedPermissions = obj.Payload.Permissions;

            string unprocessedEncryption = obj.Payload.Encryption;


            // Exactly one of Space (bytes) or Sectors (count) must be given; both or neither is
            // rejected.
            if (unprocessedMaxSizeOfImage != null && unprocessedNumberOfFlashSectors != null)
            {
                throw new InvalidDataException("cannot define both Space and Sectors");
            }
            if (unprocessedMaxSizeOfImage == null && unprocessedNumberOfFlashSectors == null)
            {
                throw new InvalidDataException("Space or Sectors must be defined");
            }

            // Space is converted to a sector count, so both inputs lead to the same sector-based
            // size below.
            if (unprocessedMaxSizeOfImage != null)
            {
                if (unprocessedMaxSizeOfImage <= 0)
                    throw new InvalidDataException("Space must be positive number");

                // Space must be a positive exact multiple of the sector size; a partial sector is
                // rejected rather than rounded.
                if (unprocessedMaxSizeOfImage % FirmwareDefinitions.FLASH_ERASABLE_SECTOR_SIZE != 0L)
                    throw new InvalidDataException("Space must be a multiple of an erasable flash sector");

                unprocessedNumberOfFlashSectors = unprocessedMaxSizeOfImage / (int)FirmwareDefinitions.FLASH_ERASABLE_SECTOR_SIZE;
            }
            else
            {
                if (unprocessedNumberOfFlashSectors <= 0)
                    throw new InvalidDataException("Sectors must be positive number");

                unprocessedNumberOfFlashSectors = (int)unprocessedNumberOfFlashSectors;
            }

            FirmwarePackageEntry file = new FirmwarePackageEntry();
            // Stored size is sectors times sector size, so Sectors = 3 and Space = 3 × sector size
            // give the same entry.
            file.SetFileNameAndSize(flashImageFileName, (uint?)unprocessedNumberOfFlashSectors * FirmwareDefinitions.FLASH_ERASABLE_SECTOR_SIZE ?? default);


            // A missing Permissions value matches no case and falls to default, so it throws.
            switch (unprocessedPermissions)
            {
                case "TrivialReadWrite":
                    break;
                // The area is split into two equal banks, so it needs an even count of at least
                // two sectors: 4 passes, while 3 fails the odd check.
                case "DoubleBufferReadWrite":
                    if (unprocessedNumberOfFlashSectors < 2)
                        throw new InvalidDataException("Space must have enough space for dual bank space");
                    if (0 != (unprocessedNumberOfFlashSectors & 1))
                        throw new InvalidDataException("Space should be a pair number of sectors");
                    file.Attributes |= (byte)FlashAttributes.DoubleBankRW;
                    break;
                default:
                    throw new InvalidDataException("Permissions field is invalid");
            }

            // A missing Encryption value leaves the entry's encryption mode and key index as
            // constructed. Any unknown text throws.
            switch (unprocessedEncryption)
            {
                case null:
                    break;
                case "OTFDEC":
                    file.EncryptionMode = (byte)FirmwareContentEncryptionMode.AESOnTheFlyDecryption;
                    file.KeyIndex = FirmwareContentKeyIndexes.AES_OTFDEC_ID;
                    break;
                case "AES-GCM":
                    file.EncryptionMode = (byte)FirmwareContentEncryptionMode.AESGCM;
                    file.KeyIndex = FirmwareContentKeyIndexes.AES_GCM_ENCRYPTION_ID;
                    break;
                case "PLAIN":
                    file.EncryptionMode = (byte)FirmwareContentEncryptionMode.None;
                    file.KeyIndex = FirmwareContentKeyIndexes.NO_ENCRYPTION_ID;
                    break;
                default:
                    throw new InvalidDataException("Encryption field is invalid");
            }


            return file;
        }

        /// <summary>
        /// Input that deserializes to null, such as the literal null, returns without touching the
        /// version or files. Object types other than Header and FlashEntry are skipped.
        /// </summary>
        public void Process(string text)
        {
            List<FlashImageDescriptorObject> list = JsonConvert.DeserializeObject<List<FlashImageDescriptorObject>>(text);

            if (list == null)
            {
                return;
            }

            // This guard is local, so duplicate Headers are caught only within one call; a later
            // call may overwrite the version.
            bool PackageVersionAlreadyDefined = false;

            foreach (FlashImageDescriptorObject obj in list)
            {
                switch (obj.Type)
                {
                    case "Header":
                        if (PackageVersionAlreadyDefined == false)
                        {
                            uint version = obj.Payload.Version;
                            PackageVersion = version;
                            PackageVersionAlreadyDefined = true;
                        }
                        else
                        {
                            throw new InvalidDataException("multiple object of \"Type\" : \"Header\"");
                        }
                        break;

                    case "FlashEntry":
                        var file = ProcessFlashEntryTag(obj);
                        files.Add(file);
                        break;

                    default:
                        break;
                }
            }
        }

        public uint GetPackageVersion()
        {
            return PackageVersion;
        }

        /// <summary>
        /// Strips directory and extension before comparing, so "out/app.bin" matches an entry whose
        /// Filename is "app". Returns the first match, or null.
        /// </summary>
        public FirmwarePackageEntry? FindFile(string file)
        {
            return files.Find(obj => obj.Filename == Path.GetFileNameWithoutExtension(file));
        }

    }
}
