using System.Threading.Tasks;
using RenraRa.AllaBex.RwxDevice.FirmwareCommon.Models;
using RenraRa.AllaBex.RWTrustedKeyServiceClient;

namespace RenraRa.AllaBex.RwxDevice.FirmwareCommon;

/// <summary>
/// 值扩展类
/// </summary>
public class Expander
{
    /// <summary>
    /// 通过指定的主引导记录 (MBR) 和二进制镜像数据来展开固件包。
    /// </summary>
    /// <param name="mbr"> 用于是添加到固件包中的主引导记录 (MBR)。 </param>
    /// <returns> 一个表示固件包的 FirmwarePackage 对象。 </returns>
    public static async Task<FirmwarePackage> ExpandImageAsync(
        MasterBootRecord mbr, byte[] image, IRWTrustedKeyServiceClient signing_client)
    {
        // The package starts from the supplied MBR; the image contents are loaded into it
        // afterwards.
        FirmwarePackage ret = new FirmwarePackage(mbr);
        RawMemory rm = Deserialization.LoadData(image);
        // Awaited so the returned package is already filled.
        await ret.LoadRaw(rm, signing_client);
        return ret;
    }
}
