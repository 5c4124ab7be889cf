/*
 * Flattens a RawMemory's segments, which must be sorted by address, into one contiguous byte
 * array. The array runs from the first segment's start to the last segment's end, both inclusive.
 * Gaps between segments are filled with 0xFF.
 */
using RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace RenraRa.AllaBex.RwxDevice.FirmwareCommon
{
    public class Serialization
    {
        public static byte[] GetData(RawMemory memory)
        {
            Segment? first = memory.Segments.FirstOrDefault();
            Segment? last = memory.Segments.LastOrDefault();

            if (last == null || first == null)
            {
                throw new ArgumentException("Try to serialize RawMemory without content");
            }

            //Filling with 0xFF
            byte[] all = new byte[last.EndAddress - first.StartAddress + 1];

            int offset = 0;
            ulong currentAddr = first.StartAddress;
            foreach (var seg in memory.Segments)
            {
                // Rejects a segment that starts before the previous one ended, which covers both
                // unsorted and overlapping input.
                if (seg.StartAddress < currentAddr)
                {
                    throw new ArgumentException("Try to serialize unsorted RawMemory");
                }
                // A segment reaching past the last segment's end would overflow the array.
                if (seg.EndAddress > last.EndAddress)
                {
                    throw new System.IO.InvalidDataException("Try to serialize unsorted RawMemory");
                }

                if (seg.StartAddress > currentAddr)
                {
                    int addedData = (int)(seg.StartAddress - currentAddr);
                    Array.Fill(all, (byte)0xFF, offset, addedData);
                    offset += addedData;
                }

                Array.Copy(seg.Data, 0, all, offset, seg.Data.Length);
                currentAddr = seg.EndAddress + 1;
                offset += seg.Data.Length;
            }

            return all;
        }
    }
}
