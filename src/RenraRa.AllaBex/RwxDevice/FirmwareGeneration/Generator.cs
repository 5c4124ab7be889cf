/*
 * Builds a firmware flash image from one directory. Font descriptors in the config files are first
 * rendered into .fnt files. Then every top-level file becomes a package entry, and entries listed
 * in the descriptor are added as zero-filled regions. Finally flash addresses are assigned and the
 * package plaintext is serialized to bytes. The image descriptor file drives entry metadata, and
 * generation aborts if it is missing.
 */
using System.IO;
using System;
using RenraRa.AllaBex.RwxDevice.FirmwareCommon;
using System.Linq;
using System.Collections.Generic;
using RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;

namespace RenraRa.AllaBex.RwxDevice.FirmwareGeneration
{
    public class Generator
    {
        /// <summary>
        /// This step is optional: a missing or whitespace-only config file is skipped silently, so
        /// a directory without font definitions still builds.
        /// </summary>
        static private void PrepareFontFile(string directory, string config_file)
        {
            string config_file_path = Path.Combine(directory, config_file);
            if (File.Exists(config_file_path))
            {
                string text = File.ReadAllText(config_file_path);
                if (!string.IsNullOrWhiteSpace(text))
                {
                    fonts.FontGenerator.GenerateFontFiles(directory, text);
                }
            }
        }
        /// <summary>
        /// Unlike the font step, the descriptor file is mandatory. A blank one still yields a
        /// descriptor, but Process is never called on it.
        /// </summary>
        static private FlashImageDescriptor PreprocessImageDescriptionFile(string directory, string config_file)
        {
            string config_file_path = Path.Combine(directory, config_file);
            if (!File.Exists(config_file_path))
            {
                throw new FileNotFoundException(config_file_path);
            }

            FlashImageDescriptor fid = new FlashImageDescriptor();
            string text = File.ReadAllText(config_file_path);
            if (!string.IsNullOrWhiteSpace(text))
            {
                fid.Process(text);
            }

            return fid;
        }
        static public byte[] GenerateImage(string directory, MasterBootRecord mbr)
        {
            // Fonts are rendered before the directory is enumerated, so the generated .fnt files
            // are written into the same directory and are packaged with everything else. Either
            // config file may declare fonts.
            PrepareFontFile(directory, "image_descriptor.json");
            PrepareFontFile(directory, "Fonts.json");

            FlashImageDescriptor fid = PreprocessImageDescriptionFile(directory, "image_descriptor.json");
            FlashSpaceAllocator fsa = new FlashSpaceAllocator(mbr);
            FirmwarePackage firmware_package = new FirmwarePackage(mbr);
            firmware_package.PackageVersion = fid.GetPackageVersion();

            List<string> files = Directory.EnumerateFiles(directory).ToList();
            // EnumerateFiles returns paths built from the given directory, so Path.Combine
            // produces the same string and the descriptor itself is left out of the image.
            // Fonts.json is not removed here.
            files.Remove(Path.Combine(directory, @"image_descriptor.json"));

            foreach (string file in files)
            {
                FirmwarePackageEntry file_entry = fid.FindFile(file);
                // Files the descriptor does not describe get default metadata with version 1.
                if (file_entry == null)
                {
                    file_entry = new FirmwarePackageEntry();
                    file_entry.Version = 1;
                    file_entry.Initialize(file);
                }

                byte[] plaintext = File.ReadAllBytes(file);
                file_entry.SetPlainText(plaintext);
                firmware_package.Add(file_entry);
            }

            // Each descriptor-listed entry is added with a zero-filled buffer of FlashSize bytes.
            // Any listed entry that the device may not write aborts generation.
            foreach (FirmwarePackageEntry entry in fid.files)
            {
                if (!entry.IsDeviceWriteAllowed)
                {
                    throw new System.InvalidProgramException();
                }
                entry.SetPlainText(new byte[entry.FlashSize]);
                firmware_package.Add(entry);
            }

            // Addresses are assigned only after all entries are added, so the allocator sees the
            // complete set.
            firmware_package.ReallocateFlashAddress(fsa);

            return Serialization.GetData(firmware_package.GetRawPlaintext());
        }
    }
}
