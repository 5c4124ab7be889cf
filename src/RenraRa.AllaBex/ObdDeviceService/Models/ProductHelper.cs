/*
 * Guesses a display variant name from the first four characters of a serial number. It follows the
 * Try pattern, returning success and passing the name through an out value.
 */
namespace RenraRa.AllaBex.ObdDeviceService.Models
{
    public static class ProductHelper
    {
        /// <summary>
        /// Try to infer variant name based on serial number
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="variantName"></param>
        /// <returns></returns>
        public static bool TryInferVariantName(string serialNumber, out string? variantName)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                throw new ArgumentException("serialNumber is required", nameof(serialNumber));
            }
            variantName = default;
            // A serial too short to hold a prefix returns false with variantName null, rather than
            // throwing.
            if (serialNumber.Length < 4)
            {
                return false;
            }
            // The prefix is upper-cased, so "obsb1234" gives "OBD Snoop ID47". Any other prefix
            // leaves the name null and returns false.
            variantName = serialNumber[..4].ToUpperInvariant() switch
            {
                "OBSA" => "OBD Snoop ID88",
                "OBSB" => "OBD Snoop ID47",
                "OBSC" => "OBD Snoop ID49-1E",
                "OBSD" => "OBD Snoop ID47 & ID49-1E",
                _ => null
            };
            return variantName != null;
        }
    }
}
