using System;
using System.Collections.Generic;

namespace RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;

/// <summary>
/// Memory content as segments sorted by address, none overlapping another.
/// </summary>
public class RawMemory
{
    public List<Segment> Segments { get; } = new List<Segment>();

    /// <summary>
    /// Inserts the segment at its place by address.
    /// </summary>
    /// <returns>false, and nothing added, when the segment overlaps one already there.</returns>
    public bool TryAddSegment(Segment segment)
    {
        int index = Segments.FindIndex(s => s.StartAddress > segment.StartAddress);
        if (index < 0)
            index = Segments.Count;

        if ((index > 0 && Segments[index - 1].EndAddress >= segment.StartAddress) ||
            (index < Segments.Count && segment.EndAddress >= Segments[index].StartAddress))
            return false;

        Segments.Insert(index, segment);
        return true;
    }

    public void AddNewSegment(Segment segment)
    {
        if (!TryAddSegment(segment))
            throw new ArgumentException($"Segment at 0x{segment.StartAddress:X} overlaps the memory content", nameof(segment));
    }
}
