/*
 * Hands out sector-aligned absolute addresses inside the MBR's image-content partition and
 * converts between absolute addresses, sector offsets and relative addresses. Allocation only
 * moves forward: space_allocated_end grows with each call and is never released. Relative
 * addresses are shifted by the metadata partition's size, so a relative address equal to that size
 * maps to the content partition's start.
 */
using RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;
using System;

namespace RenraRa.AllaBex.RwxDevice.FirmwareCommon
{
    public class FlashSpaceAllocator
    {
        private readonly uint space_start_addr;
        private readonly uint space_end_addr;
        private uint space_allocated_end;

        const uint flash_addr_alignment = FirmwareDefinitions.FLASH_ERASABLE_SECTOR_SIZE;
        readonly uint contents_offset;

        /// <summary>
        /// Both bounds are inclusive, so the partition's end address itself passes.
        /// </summary>
        bool IsAddrInRange(uint absAddress) { return absAddress >= space_start_addr && absAddress <= space_end_addr; }

        /// <summary>
        /// Starts at 0, so areaId 0 always takes the fast path until another id is seen.
        /// </summary>
        System.Numerics.BigInteger last_area_id = 0;

        public FlashSpaceAllocator(MasterBootRecord mbr) {
            var imageContnet = mbr.FindImageContentPartition();
            space_start_addr = imageContnet.StartAddress;
            space_allocated_end = space_start_addr;
            space_end_addr = space_start_addr + imageContnet.Size;

            contents_offset = mbr.FindMetadataPartition().Size;
        }

        public uint AllocateAbsTrival(uint flashSize)
        {

            // Rounds up to the next sector boundary; the mask trick relies on the sector size
            // being a power of two. With a 0x1000 sector, 0x10234 becomes 0x11000, and a 0x3000
            // request then returns 0x11000 and moves the end to 0x14000.
            uint rangeAligned = (space_allocated_end + (flash_addr_alignment-1)) & (~(flash_addr_alignment - 1));

            // A block ending exactly at space_end_addr is accepted.
            if (rangeAligned + flashSize > space_end_addr)
                throw new System.OperationCanceledException("not enough space to allocate");
            space_allocated_end = rangeAligned + flashSize;
            return rangeAligned;
        }


        /// <summary>
        /// Consecutive blocks with the same areaId are packed directly. Switching to a new areaId
        /// first skips paddingSectors whole sectors, so the two areas never share an erase sector.
        /// </summary>
        public uint AllocateAbs(System.Numerics.BigInteger areaId, uint flashSize, uint paddingSectors = 0)
        {
            //Fast track : same areaId, or first entry
            if (areaId == last_area_id || space_allocated_end == space_start_addr)
            {
                last_area_id = areaId;
                // The very first allocation gets no padding, whatever its areaId.
                return AllocateAbsTrival(flashSize);
            }

            // We want last write not be shared with next first.
            uint toPad = space_allocated_end + paddingSectors * flash_addr_alignment;

            // Align toPad to flash_addr_alignment
            toPad = ((toPad + (flash_addr_alignment - 1)) & (~(flash_addr_alignment - 1)));

            // With a 0x1000 sector and end at 0x14000, one padding sector moves the start to
            // 0x15000 before the normal aligned allocation.
            if (toPad > space_end_addr)
                throw new System.OperationCanceledException("not enough space to allocate for padding");

            space_allocated_end = toPad;

            last_area_id = areaId;

            return AllocateAbsTrival(flashSize);
        }



        public static ushort RelativeAddressToSectorOffset(int relAddress)
        {
            // Integer division drops any offset within a sector, and the result is truncated to 16
            // bits.
            return (System.UInt16)(relAddress / FirmwareDefinitions.FLASH_ERASABLE_SECTOR_SIZE);
        }

        public static int SectorOffsetToRelativeAddress(ushort sectorOffset)
        {
            return sectorOffset * (int)FirmwareDefinitions.FLASH_ERASABLE_SECTOR_SIZE;
        }



        public uint SectorOffsetToAbsAddress(ushort sectorOffset)
        {
            return RelativeToAbsAddress(SectorOffsetToRelativeAddress(sectorOffset));
        }
        public ushort AbsAddressToSectorOffset(uint absAddress)
        {
            return RelativeAddressToSectorOffset(AbsToRelativeAddress(absAddress));
        }


        public uint RelativeToAbsAddress(int relAddress)
        {
            // Inverse of AbsToRelativeAddress: subtracts the metadata size, then adds the
            // partition start; the result must fall inside the partition.
            uint absAddress = (uint)relAddress - contents_offset + space_start_addr;
            if (!IsAddrInRange(absAddress)) throw new ArgumentOutOfRangeException(nameof(relAddress), relAddress, "Invalid relative addressin in allocator");
            return absAddress;
        }

        public int AbsToRelativeAddress(uint absAddress)
        {
            if (!IsAddrInRange(absAddress)) throw new ArgumentOutOfRangeException(nameof(absAddress), absAddress, "Invalid flash address in allocator");
            return (int)(absAddress - space_start_addr + contents_offset);
        }
    }
}
