/*
 * Reduces a production test result to one pass/fail flag across its thirteen optional check
 * fields.
 */
namespace RenraRa.AllaBex.ObdDeviceService.Models.Extensions
{
    public static class ProductionTestResultExtensions
    {
        public static bool Success(this ProductionTestResult result)
        {
            // A null check counts as passed, so only an explicit false fails, and a result with
            // every field null returns true. Evaluation stops at the first false.
            return (result.FtdiInterfaceTest ?? true) &&
                   (result.Stm32BootloaderTest ?? true) &&
                   (result.PowerObdTest ?? true) &&
                   (result.PowerUsbTest ?? true) &&
                   (result.RedLedTest ?? true) &&
                   (result.GreenLedTest ?? true) &&
                   (result.BlueLedTest ?? true) &&
                   (result.FtdiCBus0Test ?? true) &&
                   (result.FtdiCBus1Test ?? true) &&
                   (result.FtdiCBus2Test ?? true) &&
                   (result.FtdiCBus3Test ?? true) &&
                   (result.InitCANChannelTest ?? true) &&
                   (result.CANLoopbackTest ?? true);
        }
    }
}
