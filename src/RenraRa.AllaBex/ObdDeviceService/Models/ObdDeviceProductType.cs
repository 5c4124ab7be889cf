/*
 * Maps the two OBD device product types between their fixed Guids and their names, in both
 * directions, and throws ArgumentException for any other input.
 */
namespace RenraRa.AllaBex.ObdDeviceService.Models
{
    public static class ObdDeviceProductType
    {
        private const string obdSnoop = "cbed4bac-d9a5-4a2b-aa7f-c0e2972b7c57";
        private const string volvoDongle = "fde3250e-35bb-4a73-8d42-771df55278f9";

        /// <summary>
        /// Parsed from the same constants that the Guid-to-name switch matches, so both directions
        /// stay consistent.
        /// </summary>
        public static Guid OBDSnoop { get; private set; } = Guid.Parse(obdSnoop);
        public static Guid VolvoDongle { get; private set; } = Guid.Parse(volvoDongle);

        public static string ObdDeviceProductTypeName(this Guid productType)
        {
            // Guid.ToString() yields lowercase text, which matches the lowercase constants.
            return productType.ToString() switch
            {
                obdSnoop => "OBDSnoop",
                volvoDongle => "VolvoDongle",
                _ => throw new ArgumentException("Input Guid is not a OdbDevice ProductType", nameof(productType))
            };
        }

        public static Guid OdbDeviceProductTypeId(this string productTypeName)
        {
            // Case is ignored, so "OBDSNOOP" and "obdsnoop" both map to OBDSnoop.
            return productTypeName.ToLowerInvariant() switch
            {
                "obdsnoop" => OBDSnoop,
                "volvodongle" => VolvoDongle,
                _ => throw new ArgumentException($"{productTypeName} is not a valid productTypeName", nameof(productTypeName))
            };
        }
    }
}
