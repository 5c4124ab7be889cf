/*
 * Holds four device variant identifiers as uppercase Guid text; because they are const strings,
 * their values are copied into any code that uses them.
 */
namespace RenraRa.AllaBex.ObdDeviceService.Models
{
    public static class ObdDeviceVariant
    {
        public const string ID88 = "6318F9BB-2E66-42AD-B8FE-A661D933CC2F";
        public const string ID491E = "AC258B7A-D2EE-443C-B2B6-31D7F6F358CE";
        public const string ID47 = "B7FCBFFE-5E9F-4064-B37F-FE00229A542E";
        public const string ID47AndID491E = "9573667A-599A-45F3-8C5E-14297C9B18A7";
    }
}
