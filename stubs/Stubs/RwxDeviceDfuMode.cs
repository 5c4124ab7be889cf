// Stand-in for an RWx device's DFU mode on USB. Hooked to a device stand-in: told to reboot into DFU, the device
// leaves its serial link and, once enumerated, shows up as a simulated DFU device (stubs/Dfu) with its serial
// number and its memories: the internal flash (first-stage bootloader and keys in the first 16 KiB, the second
// stage after them), the serial flash, and the settings block where the bootloader puts the device info (its
// status as JSON; the application is "Unknown" without a second stage). Rebooted from DFU, it boots on serial again.
using System.Security.Cryptography;
using System.Text;
using Dfu;
using Newtonsoft.Json.Linq;

namespace RenraRa.AllaBex.Stubs
{
    public sealed class RwxDeviceDfuMode
    {
        private const ulong SecondStageBootloader = 0x08004000;
        private const ulong DeviceInfo = 0x1FF00000;
        private static readonly TimeSpan Enumeration = TimeSpan.FromSeconds(1.5);

        /// <param name="secondStage">false for a device whose second-stage bootloader is gone.</param>
        public RwxDeviceDfuMode(RwxDeviceStandIn standIn, bool secondStage = true)
        {
            Device = new SimulatedDfuDevice(standIn.SerialNumber,
                "@Internal Flash /0x08000000/256*08Kg", "@SerialFlash /0x90000000/4096*004Kg", "@Settings /0x1FF00000/01*01Ka");
            if (secondStage)
            {
                Device.Store(SecondStageBootloader, RandomNumberGenerator.GetBytes(1024));
            }

            standIn.RebootToDfu += device =>
            {
                var info = JObject.FromObject(device.Status());
                info["SoftwareInfo"]["ApplicationType"] = Device.Read(SecondStageBootloader, 16).All(b => b == 0xFF) ? "Unknown" : "Application";
                Device.Store(DeviceInfo, Encoding.UTF8.GetBytes(info.ToString(Newtonsoft.Json.Formatting.None) + "\0"));
                Task.Delay(Enumeration).ContinueWith(_ => Device.Attach());
            };
            Device.Manifested += _ => Task.Delay(Enumeration).ContinueWith(_ => standIn.Boot());
        }

        public SimulatedDfuDevice Device { get; }
    }
}
