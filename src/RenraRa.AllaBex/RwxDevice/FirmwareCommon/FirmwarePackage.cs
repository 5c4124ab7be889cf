/*
 * Holds a firmware image as a set of FirmwarePackageEntry objects and converts between them and a
 * raw layout: a run of 128-byte metadata blocks, then file content. LoadRaw parses a raw image.
 * Block 0 is the image metadata, checked for tag, version, file count, an optional signature and a
 * SHA-256 over the file blocks. Blocks 1..n become entries, and their content is then copied out
 * of the same segment. The three entry lists share the same objects: Add and Remove keep the name
 * and encryption lists in step, but only ReallocateFlashAddress fills the position list, so it
 * must run before the GetRaw methods or the metadata calls can emit any entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using RenraRa.AllaBex.Common.Extensions;
using RenraRa.AllaBex.GulliverPlatformCommon.SignatureVerification;
using RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;
using RenraRa.AllaBex.RWTrustedKeyServiceClient;
using StructExtensionMethods =
    RenraRa.AllaBex.Common.Extensions.StructExtensionMethods;

namespace RenraRa.AllaBex.RwxDevice.FirmwareCommon;

/// <summary>
/// 固件包
/// </summary>
public class FirmwarePackage
{
    /// <summary>
    /// Expected value of the image metadata type field; any other value makes ValidateImageMetaData
    /// throw ArgumentException.
    /// </summary>
    private const uint TAG_IMAGE_METADATA = 1112361299u;

    /// <summary>
    /// Size of every metadata block. Block 0 holds the image metadata and block i (i &gt;= 1) holds
    /// the metadata of file i, so block i starts at byte i * 128.
    /// </summary>
    private const int BLOCK_SIZE = 128;

    private static readonly FirmwarePackageEntryNameComparer name_sort =
        new FirmwarePackageEntryNameComparer();

    private static readonly FirmwarePackageEntryRangeComparer range_sort =
        new FirmwarePackageEntryRangeComparer();

    private static readonly FirmwarePackageEntryEncryptionSettingComparer encryption_group_sort =
        new FirmwarePackageEntryEncryptionSettingComparer();

    /// <summary>
    /// Sorted by ordinal Filename; this is the list that Find, GetItem, Count and the uniqueness
    /// check in Add work on.
    /// </summary>
    private readonly List<FirmwarePackageEntry> list_by_name =
        new List<FirmwarePackageEntry>();

    /// <summary>
    /// Sorted by RelativeFlashPositionFromMetadata. It is cleared by LoadRaw and refilled only by
    /// ReallocateFlashAddress, and it alone decides which entries and in what order the metadata
    /// table and raw images contain.
    /// </summary>
    private readonly List<FirmwarePackageEntry> list_by_addr =
        new List<FirmwarePackageEntry>();

    /// <summary>
    /// Sorted by EncryptionSetting, then by ordinal Filename, so that entries with the same setting
    /// sit next to each other when flash space is allocated.
    /// </summary>
    private readonly List<FirmwarePackageEntry> list_by_encryption_setting =
        new List<FirmwarePackageEntry>();

    private readonly MasterBootRecord mbr;

    /// <summary>
    /// Image metadata, either parsed by LoadImageMetaData or rebuilt by BuildImageMetadata each
    /// time the metadata table is generated.
    /// </summary>
    private ImageMetadataBlock image_meta_data;

    public byte[] PackageHashValue
    {
        get
        {
            // Called only for its side effect: rebuilding the table recomputes
            // FileMetadataVectorHash from the current list_by_addr, so the getter always returns a
            // fresh hash.
            GetFileMetadataBlockWithoutSignature();
            return (image_meta_data.FileMetadataVectorHash);
        }

        // Copies the bytes into the existing hash array rather than replacing it, so the value
        // must be no longer than that array.
        set => value.CopyTo(image_meta_data.FileMetadataVectorHash, 0);
    }

    /// <summary>
    /// Whatever the struct currently holds: the parsed signature after LoadRaw, or the new one
    /// after SignMetaDataBlock.
    /// </summary>
    public byte[] PackageSignature => image_meta_data.EnvironmentSignature;

    public uint PackageVersion { get; set; }

    /// <summary>
    /// 初始化固件包的新实例，指定起始和结束地址。
    /// </summary>
    /// <param name="imageAddress"> 镜像的起始地址。 </param>
    /// <param name="endAddress"> 镜像的结束地址。 </param>
    public FirmwarePackage(uint imageAddress, uint endAddress)
    {
        mbr = new MasterBootRecord(imageAddress, endAddress);
    }

    /// <summary>
    /// 使用指定的主引导记录 (MBR) 初始化 FirmwarePackage 类的新实例。
    /// </summary>
    /// <param name="masterBootRecord"> 用于初始化此固件包的主引导记录。 </param>
    public FirmwarePackage(MasterBootRecord masterBootRecord)
    {
        mbr = masterBootRecord;
    }

    /// <summary>
    /// 将固件包条目添加到列表中，以便按名称和加密设置进行排序。
    /// </summary>
    /// <param name="new_entry"> 要添加的新固件包条目。 </param>
    /// <exception cref="System.IO.InvalidDataException"> 如果尝试再次添加文件，则会引发异常。 </exception>
    public void Add(FirmwarePackageEntry new_entry)
    {
        // Both searches run before anything is inserted, so a duplicate name throws while neither
        // list has yet been changed.
        int idx1 = list_by_name.BinarySearch(new_entry, name_sort);
        int idx2 = list_by_encryption_setting.BinarySearch(new_entry,
            encryption_group_sort);
        if (idx1 >= 0)
            throw new System.IO.InvalidDataException(
                $"Try to add file {new_entry.Filename} again");
        // BinarySearch returns the bitwise complement of the insertion point when the name is
        // missing, so ~idx1 keeps the list sorted.
        list_by_name.Insert(~idx1, new_entry);
        // A hit on the (setting, name) key is inserted directly after the match; a miss is
        // inserted at the complemented insertion point.
        if (idx2 >= 0)
            list_by_encryption_setting.Insert(idx2 + 1, new_entry);
        else
            list_by_encryption_setting.Insert(~idx2, new_entry);
    }

    /// <summary>
    /// 从固件包中按定的文件名删除文件信息。
    /// </summary>
    /// <param name="file"> 要删除的文件名，不包括扩展名。 </param>
    /// <exception cref="System.InvalidOperationException"> 如果尝试移除不存的文件，则会引发异常。 </exception>
    public void Remove(string file)
    {
        // The name comparer reads only Filename, so a bare entry with the name set is enough to
        // serve as a search key.
        FirmwarePackageEntry dummy = new FirmwarePackageEntry();
        dummy.Filename = file;
        int idx1 = list_by_name.BinarySearch(dummy, name_sort);
        if (idx1 < 0)
            throw new InvalidOperationException($"Try to remove non-exist {file}");
        // The stored entry, not the dummy, is used as the key because the encryption comparer also
        // needs its EncryptionSetting.
        int idx2 = list_by_encryption_setting.BinarySearch(list_by_name[idx1],
            encryption_group_sort);
        if (idx2 < 0)
            throw new InvalidOperationException($"Try to remove non-exist {file}");
        // The entry is absent from list_by_addr until ReallocateFlashAddress has run, so a miss
        // here is not an error.
        int idx3 = list_by_addr.BinarySearch(list_by_name[idx1], range_sort);

        if (idx3 >= 0) list_by_addr.RemoveAt(idx3);

        list_by_name.RemoveAt(idx1);
        list_by_encryption_setting.RemoveAt(idx2);
    }

    /// <summary>
    /// 根据文件名获取固件包条目中的一个条目。
    /// </summary>
    /// <param name="file"> 要查找的文件名，不包括扩展名。 </param>
    /// <returns> 找到的固件包条目。 </returns>
    /// <exception cref="IndexOutOfRangeException"> 如果在固件包中未找到指定文件名，则会引发异常。 </exception>
    public FirmwarePackageEntry Find(string file)
    {
        FirmwarePackageEntry dummy = new FirmwarePackageEntry();
        // Only the extension is stripped, so both "OS.bin" and "OS" find an entry named "OS".
        // Remove compares the name exactly as given.
        dummy.Filename = System.IO.Path.GetFileNameWithoutExtension(file);
        int idx1 = list_by_name.BinarySearch(dummy, name_sort);
        if (idx1 < 0) throw new IndexOutOfRangeException($"Key {file} not found");
        return (list_by_name[idx1]);
    }

    /// <summary>
    /// 根据索引获取固件包条目中的一个条目。
    /// </summary>
    /// <param name="entryIndex"> 要获取的条目索引。 </param>
    /// <returns> 找到的固件包条目。 </returns>
    /// <exception cref="ArgumentOutOfRangeException"> 如果索引超出固件包中的条目数量，则会引发异常。 </exception>
    public FirmwarePackageEntry GetItem(int entryIndex)
    {
        // Only the upper bound is checked here; a negative index falls through to the List
        // indexer.
        if (entryIndex >= list_by_name.Count)
            throw new ArgumentOutOfRangeException("entryIndex", entryIndex,
                $"Index out of entry count {list_by_name.Count} in FirmwarePackage");
        return (list_by_name[entryIndex]);
    }

    /// <summary>
    /// 返回固件包中存储的固件包条目的数量。
    /// </summary>
    /// <returns> 存储的固件包条目的数量。 </returns>
    public int Count()
    {
        return list_by_name.Count;
    }

    /// <summary>
    /// 重新分配固件包中每个条目的 flash 地址。
    /// </summary>
    public void ReallocateFlashAddress(FlashSpaceAllocator allocator)
    {
        // Re-calcuate physical address of each file
        list_by_addr.Clear();
        // Sorting first means allocation runs group by group, so entries that share an encryption
        // setting get consecutive allocations.
        list_by_encryption_setting.Sort(encryption_group_sort);
        for (int idx = 0; idx < list_by_encryption_setting.Count; idx++)
        {
            FirmwarePackageEntry cursor = list_by_encryption_setting[idx];
            // AllocateAbs returns an absolute address, which is stored only briefly before the
            // next step turns it into an offset relative to the metadata.
            cursor.RelativeFlashPositionFromMetadata =
                (int)allocator.AllocateAbs(cursor.EncryptionSetting, cursor.FlashSize, 0);
            cursor.RelativeFlashPositionFromMetadata =
                allocator.AbsToRelativeAddress((uint)
                    cursor.RelativeFlashPositionFromMetadata);
            // Each entry is validated right after it gets its new position, before it is inserted
            // into the position-ordered list.
            cursor.Validate();
            int idx2 = list_by_addr.BinarySearch(cursor, range_sort);
            list_by_addr.Insert(~ idx2, cursor);
        }
    }

    /// <summary>
    /// 对固件镜像元数据中的值的校验。
    /// </summary>
    /// <returns> 表示异步操作的任务。 </returns>
    /// <exception cref="ArgumentException"> 类型非法 </exception>
    /// <exception cref="ArgumentOutOfRangeException"> PackageVersion或文件数量非法 </exception>
    /// <exception cref="InvalidDataException"> 哈希值校验失败 </exception>
    private static async Task ValidateImageMetaData(
        ImageMetadataBlock metaData, byte[] raw_bytes,
        IRWTrustedKeyServiceClient signing_client)
    {
        // Checks run in order: tag, version, file count, signature, hash. The first failure
        // throws, and the caller then leaves image_meta_data unchanged.
        if (metaData.type != TAG_IMAGE_METADATA)
        {
            throw new ArgumentException($"Invalid image meta data tag {metaData.type}");
        }

        // A version of 0 or uint.MaxValue is rejected; every value between them is accepted.
        if ((metaData.package_version == 0) ||
            (metaData.package_version == uint.MaxValue))
        {
            throw new ArgumentOutOfRangeException(nameof(metaData.package_version));
        }

        // Accepts between 1 and 500 files; this count also fixes how many bytes are hashed below.
        if ((metaData.num_files == 0) || (metaData.num_files > 500))
        {
            throw new ArgumentOutOfRangeException(nameof(metaData.num_files));
        }

        if (metaData.EnvironmentSignature != null)
        {
            // If signature is not empty, then do signature verification
            if (!metaData.EnvironmentSignature.All(o => o == 0))
            {
                // Verification runs only when the parsed signature has at least one nonzero byte.
                // The signature is taken from the struct offset of EnvironmentSignature up to the
                // end of block 0, and the bytes before that offset are the signed data. For
                // example, an offset of 64 gives 64 signed bytes and a 64-byte signature.
                int signature_offset =
                    Marshal.OffsetOf(metaData.GetType(), "EnvironmentSignature")
                        .ToInt32();
                int signature_length = (BLOCK_SIZE - signature_offset);
                int data_length = (BLOCK_SIZE - signature_length);
                byte[] signature = new byte[signature_length];
                Array.Copy(raw_bytes, data_length, signature, 0, signature_length);
                byte[] key = await signing_client.GetEnvironmentPublicKey();
                VerifySignature.Verify(raw_bytes, 0, data_length, signature, key);
            }
        }

        using (SHA256 sha256Hash = SHA256.Create())
        {
            // The hash covers file blocks 1..num_files, not block 0. For example, num_files = 3
            // hashes bytes 128..511 of raw_bytes.
            ReadOnlySpan<byte> calcData =
                sha256Hash.ComputeHash(raw_bytes, BLOCK_SIZE,
                    (int)metaData.num_files * BLOCK_SIZE);
            var hash = calcData.ToArray();

            if (!metaData.FileMetadataVectorHash.SequenceEqual(hash))
            {
                throw new InvalidDataException(
                    "Invalid image meta data with mismatched hash value");
            }
        }
    }

    /// <summary>
    /// 从固件镜像文件中读取固件包的镜像元数据块
    /// </summary>
    /// <param name="segment"> 原始的固件镜像文件片段 </param>
    private async Task LoadImageMetaData(Segment segment,
        IRWTrustedKeyServiceClient signing_client)
    {
        byte[] metaDatabuffer = new byte[BLOCK_SIZE];

        // Block 0 is copied into its own buffer and then decoded as a little-endian
        // ImageMetadataBlock.
        Array.Copy(segment.Data, 0, metaDatabuffer, 0, metaDatabuffer.Length);
        ImageMetadataBlock meta_data =
            metaDatabuffer.ToStruct<ImageMetadataBlock>(
                StructExtensionMethods.Endianness.Little);
        // Set before validation, so PackageVersion already holds the parsed value even when
        // validation then throws.
        PackageVersion = meta_data.package_version;
        await ValidateImageMetaData(meta_data, segment.Data, signing_client);
        // Stored only after validation succeeds; LoadFileMetaData reads num_files from this field.
        image_meta_data = meta_data;
    }

    /// <summary>
    /// 从固件镜像文件中读取固件包的文件元数据块
    /// </summary>
    /// <param name="segment"> 原始的固件镜像文件片段 </param>
    /// <exception cref="InvalidDataException"> 文件元数据块长度非法 </exception>
    private void LoadFileMetaData(Segment segment)
    {
        // The segment must hold block 0 plus one block per file. For example, 3 files need at
        // least 512 bytes.
        if (segment.Data.Length <
            ((image_meta_data.num_files + 1) * BLOCK_SIZE))
        {
            throw new InvalidDataException(
                "Invalid file meta data with missing data");
        }

        byte[] metaDatabuffer = new byte[BLOCK_SIZE];

        for (uint idx = 1; idx <= image_meta_data.num_files; idx++)
        {
            // File i is read from byte offset i * 128. The same buffer is reused for every block
            // because ToStruct decodes it before the next copy.
            Array.Copy(segment.Data, (idx * BLOCK_SIZE), metaDatabuffer, 0, metaDatabuffer.Length);
            FileMetadata meta_data =
                metaDatabuffer.ToStruct<FileMetadata>(
                    StructExtensionMethods.Endianness.Little);
            FirmwarePackageEntry new_entry = new FirmwarePackageEntry();
            new_entry.LoadMetaData(meta_data);
            // Goes through Add, so two file blocks with the same name make loading fail with
            // InvalidDataException.
            Add(new_entry);
        }
    }

    /// <summary>
    /// 从固件镜像文件中读取固件包的载荷块
    /// </summary>
    /// <param name="segment"> 原始的固件镜像文件片段 </param>
    /// <exception cref="InvalidDataException"> 元数据块内已实例化文件的起始地址越界或为空 </exception>
    /// <exception cref="InvalidDataException"> 载荷块长度非法 </exception>
    private void LoadFileContent(Segment segment)
    {
        foreach (var fpe in list_by_name)
        {
            // Address of the last content byte. For example, position 0x400 with size 0x200 gives
            // an end of 0x5FF. Both ends must lie inside the segment.
            uint rel_address_of_end =
                (uint)fpe.RelativeFlashPositionFromMetadata + fpe.FlashSize - 1;

            byte[] content = null;

            if (
                segment.ContainsAddress((ulong)fpe.RelativeFlashPositionFromMetadata) &&
                segment.ContainsAddress(rel_address_of_end))
            {
                content = new byte[fpe.FlashSize];
                // The relative position is used directly as an index into Data. This matches a
                // segment that starts at address 0, as Deserialization.LoadData creates.
                Array.Copy(segment.Data, fpe.RelativeFlashPositionFromMetadata,
                    content, 0, fpe.FlashSize);
            }

            if (content == null)
            {
                throw new InvalidDataException(
                    $"Invalid image in raw memory missing content for file {fpe.FileSystemName}");
            }

            // Encrypted files with a stored ciphertext hash get the content as ciphertext.
            // Otherwise the content is accepted as plaintext only when IsFileHashValuePreloader is
            // true; every other case throws.
            if (fpe.IsFileEncrypted() && (fpe.CiphertextHashValue != null))
            {
                fpe.SetCipherText(content, fpe.CiphertextHashValue);
            }
            else if (fpe.IsFileHashValuePreloader())
            {
                fpe.SetPlainText(content);
            }
            else
            {
                throw new InvalidDataException(
                    "Invalid file meta data which misses hash value");
            }
        }
    }

    /// <summary>
    /// 生成罚固包元数据块信息（载荷块信息+镜像块信息）
    /// </summary>
    /// <returns> 返回metadata块，后面带署名准备 </returns>
    private byte[] GetFileMetadataBlockWithoutSignature()
    {
        // One block for the image metadata plus one per entry in position order. For example, 2
        // entries give 384 bytes, with entry i at offset (i + 1) * 128.
        byte[] metaDatabuffer =
            new byte[BLOCK_SIZE * (list_by_addr.Count + 1)];
        for (int idx = 0; idx < list_by_addr.Count; idx++)
        {
            byte[] content = list_by_addr[idx].BuildMetadata()
                .ToBytes(StructExtensionMethods.Endianness.Little);
            Array.Copy(content, 0, metaDatabuffer,
                (idx + 1) * BLOCK_SIZE, content.Length);
        }

        // Must come after the file blocks are written, because it hashes them. Block 0 is still
        // all zeros when the hash is taken and is excluded from it anyway.
        BuildImageMetadata(metaDatabuffer);
        {
            byte[] content =
                image_meta_data.ToBytes(StructExtensionMethods.Endianness.Little);
            // Block 0 is written last and carries the new hash, along with whatever
            // EnvironmentSignature the struct holds at that moment.
            Array.Copy(content, 0, metaDatabuffer, 0, content.Length);
        }

        return (metaDatabuffer);
    }

    /// <summary>
    /// 产生固件镜像元数据块
    /// </summary>
    /// <param name="metadata_table"> 元数据表 </param>
    private void BuildImageMetadata(byte[] metadata_table)
    {
        // Every header field is overwritten, so a rebuilt header never depends on the one parsed
        // by LoadRaw, apart from the signature bytes.
        image_meta_data.type = TAG_IMAGE_METADATA;
        image_meta_data.package_version = this.PackageVersion;
        // Whole seconds since 1970-01-01 UTC, truncated to uint.
        image_meta_data.timestamp =
            (uint)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))
                .TotalSeconds;
        image_meta_data.num_files = (uint)this.list_by_addr.Count;
        image_meta_data.index_of_BL2A = 0;
        image_meta_data.index_of_BL2B = 0;
        image_meta_data.index_of_OS = 0;
        image_meta_data.index_of_App = 0;

        // Indices are 1-based positions in list_by_addr, matching the block numbers, and 0 means
        // no entry has that name. For example, if "OS" is the second entry, index_of_OS becomes 2.
        for (int i = 0; i < this.list_by_addr.Count; i++)
        {
            ushort file_id = (ushort)(i + 1);
            if (this.list_by_addr[i].Filename == "BL2A")
                image_meta_data.index_of_BL2A = file_id;
            if (this.list_by_addr[i].Filename == "BL2B")
                image_meta_data.index_of_BL2B = file_id;
            if (this.list_by_addr[i].Filename == "OS")
                image_meta_data.index_of_OS = file_id;
            if (this.list_by_addr[i].Filename == "App")
                image_meta_data.index_of_App = file_id;
        }

        using (SHA256 sha256Hash = SHA256.Create())
        {
            // Hashes every block after block 0, the same range that ValidateImageMetaData checks
            // against num_files * 128 bytes.
            ReadOnlySpan<byte> calcData = sha256Hash.ComputeHash(metadata_table,
                BLOCK_SIZE,
                metadata_table.Length - BLOCK_SIZE);
            var hash = calcData.ToArray();
            image_meta_data.FileMetadataVectorHash = hash;
        }
    }

    /// <summary>
    /// 为固件数据包的元数据块签名
    /// </summary>
    /// <param name="metadata_table"> 元数据表 </param>
    private async Task<byte[]> SignMetaDataBlock(byte[] metadata_table,
        IRWTrustedKeyServiceClient signing_client)
    {
        // Signs the first 64 bytes of block 0 and writes a 64-byte signature into its last 64
        // bytes, so the signing client must return at least 64 bytes or Array.Copy throws.
        int data_length = BLOCK_SIZE - 64;
        {
            byte[] data_to_sign = new byte[data_length];
            Array.Copy(metadata_table, 0, data_to_sign, 0, data_length);
            byte[] sig = await signing_client.SignWithEnvironmentKey(data_to_sign);
            Array.Copy(sig, 0, metadata_table, data_length, 64);
            // A copy of the signature is kept, so PackageSignature and any later regeneration of
            // block 0 carry it.
            image_meta_data.EnvironmentSignature = (sig.AsSpan()).ToArray();
            return metadata_table;
        }
    }

    /// <summary>
    /// 验证固件包的完整性
    /// </summary>
    public void ValidateEntries()
    {
        // Only entries in list_by_addr are checked, so entries that were never allocated are
        // skipped.
        for (int idx = 0; idx < list_by_addr.Count; idx++)
        {
            list_by_addr[idx].Validate();
        }
    }

    /// <summary>
    /// 获取包括完整的固件镜像元数据和明文的原始固件镜像
    /// </summary>
    /// <returns> 包含整个固件包的原始二进制镜像数据。 </returns>
    public RawMemory GetRawPlaintext()
    {
        RawMemory ret = new RawMemory();
        ValidateEntries();
        // Block 0 of the metadata table is placed at the start of the metadata partition, and
        // entry positions are offsets from that same address.
        Partition package = mbr.FindMetadataPartition();

        ret.TryAddSegment(new Segment(package.StartAddress,
            GetFileMetadataBlockWithoutSignature()));

        ulong begin =
            mbr["MBR"].StartAddress; // Base address of image

        // Offset from the MBR start to the end of the image content partition, turned into a
        // sector index. For example, an offset of 0x10000 with a sector size of 0x1000 gives 16;
        // an entry whose start sector is greater than that throws.
        int data_partition_base_offset =
            (int)(mbr.FindImageContentPartition().EndAddress - begin);

        int rel_end_sect_data_par_partition = data_partition_base_offset / (int)FirmwareDefinitions.FLASH_ERASABLE_SECTOR_SIZE;

        foreach (var fpe in list_by_addr)
        {
            if (fpe.PlainText == null)
                throw new InvalidDataException(
                    "Flash image plain text is unavailable");

            if (FlashSpaceAllocator.RelativeAddressToSectorOffset(
                    fpe.RelativeFlashPositionFromMetadata) >
                rel_end_sect_data_par_partition)
                throw new InvalidDataException("File " + fpe.Filename +
                                               " has been placed outside data contents partition");
            // Each entry's plaintext is placed at the metadata partition start plus its relative
            // position.
            ret.TryAddSegment(new Segment(
                (uint)((int)package.StartAddress +
                       fpe.RelativeFlashPositionFromMetadata),
                fpe.PlainText));
        }

        return ret;
    }

    /// <summary>
    /// 获取包括完整的固件镜像元数据和密文的原始固件镜像
    /// </summary>
    /// <returns> 包含整个固件包的原始二进制镜像数据。 </returns>
    public async Task<RawMemory> GetRawCiphertext(
        IRWTrustedKeyServiceClient signing_client)
    {
        RawMemory ret = new RawMemory();
        ValidateEntries();
        Partition package = mbr.FindMetadataPartition();

        {
            // Here the metadata table is signed before it is added, so the ciphertext image
            // carries block 0 with its signature. The plaintext form leaves the signature bytes as
            // they are in the struct.
            byte[] content = await SignMetaDataBlock(
                GetFileMetadataBlockWithoutSignature(), signing_client);
            ret.TryAddSegment(new Segment(package.StartAddress, content));
        }

        ulong begin =
            mbr["MBR"].StartAddress; // Base address of image

        int data_partition_base_offset =
            (int)(mbr.FindImageContentPartition().EndAddress - begin);

        int rel_end_sect_data_par_partition = data_partition_base_offset / (int)FirmwareDefinitions.FLASH_ERASABLE_SECTOR_SIZE;

        // Same placement and partition check as GetRawPlaintext, but using CipherText, which must
        // be present for every allocated entry.
        foreach (var fpe in list_by_addr)
        {
            if (fpe.CipherText == null)
                throw new InvalidDataException(
                    $"{fpe.FileSystemName} flash image cipher text is unavailable");

            if (FlashSpaceAllocator.RelativeAddressToSectorOffset(
                    fpe.RelativeFlashPositionFromMetadata) >
                rel_end_sect_data_par_partition)
                throw new InvalidDataException("File " + fpe.Filename +
                                               " has been placed outside data contents partition");
            ret.TryAddSegment(new Segment(
                (uint)((int)package.StartAddress +
                       fpe.RelativeFlashPositionFromMetadata),
                fpe.CipherText));
        }

        return ret;
    }

    /// <summary>
    /// 从特定位置加载一个固件包
    /// </summary>
    /// <param name="rawMemory"> 原始的固件镜像文件的片段 </param>
    public async Task LoadRaw(RawMemory rawMemory,
        IRWTrustedKeyServiceClient signing_client)
    {
        // All three lists are emptied first, so loading replaces the package contents instead of
        // merging with them. list_by_addr stays empty after loading.
        list_by_name.Clear();
        list_by_addr.Clear();
        list_by_encryption_setting.Clear();

        // Only the first segment is read. Its metadata must be validated before LoadFileMetaData,
        // which relies on num_files, and entries must exist before LoadFileContent copies their
        // data.
        await LoadImageMetaData(rawMemory.Segments[0], signing_client);
        LoadFileMetaData(rawMemory.Segments[0]);
        LoadFileContent(rawMemory.Segments[0]);
    }

    /// <summary>
    /// 按名称比较的排序的比较器类
    /// </summary>
    private class FirmwarePackageEntryNameComparer : IComparer<FirmwarePackageEntry>
    {
        /// <summary>
        /// 按名称比较固件包条目。
        /// </summary>
        /// <remarks>
        /// 当 x 小于 y 时，返回值为小于零的数；等于 y 时，返回值为零；大于 y 时，返回值为大于零的数。
        /// </remarks>
        public int Compare(FirmwarePackageEntry x, FirmwarePackageEntry y)
        {
            // Null sorts before any entry in all three comparers.
            if ((x == null) && (y == null)) return (0);
            if ((x == null) && (y != null)) return (-1);
            if ((x != null) && (y == null)) return (1);

            // Ordinal comparison, so names are matched case-sensitively and by character code.
            return (string.CompareOrdinal(x.Filename, y.Filename));
        }
    }

    /// <summary>
    /// 按物理存储范围的排序的比较器类
    /// </summary>
    private class FirmwarePackageEntryRangeComparer : IComparer<FirmwarePackageEntry>
    {
        /// <remarks> 按地址范围比较固件包条目 </remarks>
        public int Compare(FirmwarePackageEntry x, FirmwarePackageEntry y)
        {
            if ((x == null) && (y == null)) return (0);
            if ((x == null) && (y != null)) return (-1);
            if ((x != null) && (y == null)) return (1);

            int val1 = x.RelativeFlashPositionFromMetadata;
            int val2 = y.RelativeFlashPositionFromMetadata;

            // All negative positions compare equal to one another, so entries with no position yet
            // form one tied group ahead of every placed entry.
            if (val1 < 0 && val2 < 0) return 0;
            return (val1.CompareTo(val2));
        }
    }

    /// <summary>
    /// 按加密状态的排序的比较器类
    /// </summary>
    private class FirmwarePackageEntryEncryptionSettingComparer
        : IComparer<FirmwarePackageEntry>
    {
        /// <remarks> 比较加密设置的固件包条目。 </remarks>
        public int Compare(FirmwarePackageEntry x, FirmwarePackageEntry y)
        {
            if ((x == null) && (y == null)) return (0);
            if ((x == null) && (y != null)) return (-1);
            if ((x != null) && (y == null)) return (1);

            // Ties on EncryptionSetting are broken by ordinal name, so two distinct names never
            // compare as equal.
            int status = x.EncryptionSetting.CompareTo(y.EncryptionSetting);
            if (status == 0)
                return (string.CompareOrdinal(x.Filename, y.Filename));
            else
                return (status);
        }
    }
}
