using RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;

namespace RenraRa.AllaBex.RwxDevice.FirmwareCommon;

/// <summary>
/// 反序列化类
/// </summary>
public class Deserialization
{
    /// <summary>
    /// 解析来自内存对象中指定的二进制数据为 RawMemory 对象。
    /// </summary>
    /// <returns> RawMemory 对象，表示原始内存段的集合。 </returns>
    public static RawMemory LoadData(byte[] data)
    {
        RawMemory ret = new RawMemory();
        // The whole input becomes one segment at 0, with no parsing or splitting.
        ret.AddNewSegment(new Segment(0, data));
        return ret;
    }
}
