/*
 * Checks an ObdDevice by throwing ValidationException at the first broken rule. The rules are, in
 * order: the required fields, a known product type name, a variant for OBDSnoop devices, and a
 * serial prefix that matches the product type.
 */
using System.ComponentModel.DataAnnotations;

namespace RenraRa.AllaBex.ObdDeviceService.Models.Extensions
{
    public static class ObdDeviceExtensions
    {
        public static void Validate(this ObdDevice device)
        {
            if (device == null)
            {
                throw new ValidationException("device must not be null");
            }
            if (string.IsNullOrEmpty(device.SerialNo))
            {
                throw new ValidationException("SerialNo must be provided");
            }
            if (string.IsNullOrEmpty(device.ProductType))
            {
                throw new ValidationException("ProductType must be provided");
            }
            Guid productTypeId;
            try
            {
                productTypeId = device.ProductType.OdbDeviceProductTypeId();
            }
            catch (ArgumentException ex)
            {
                // Rewraps the name lookup's ArgumentException so callers need to catch only
                // ValidationException; the message and the inner exception are kept.
                throw new ValidationException(ex.Message, ex);
            }
            if (productTypeId == ObdDeviceProductType.OBDSnoop && string.IsNullOrEmpty(device.Variant))
            {
                throw new ValidationException("Variant must be provided for OBDSnoop devices");
            }
            // && binds tighter than ||, so each prefix applies only to its own type. StartsWith is
            // case-sensitive, so "vol123" fails for a VolvoDongle.
            if (productTypeId == ObdDeviceProductType.VolvoDongle && !device.SerialNo.StartsWith("VOL") ||
                productTypeId == ObdDeviceProductType.OBDSnoop && !device.SerialNo.StartsWith("OBS"))
            {
                throw new ValidationException("Serial Number format invalid for specified ProductType");
            }
        }
    }
}
