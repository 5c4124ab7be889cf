using System.Threading.Tasks;

using RenraRa.AllaBex.Payments.Model;
using RenraRa.AllaBex.RWDeviceService.DomainModels.Billing;
using RenraRa.AllaBex.RWDeviceService.DomainModels.Transponder;

namespace RenraRa.AllaBex.RWDeviceServiceClient
{
    /// <summary>
    /// Contains extension methods for <see cref="IRWDeviceServiceClient"/>
    /// </summary>
    public static class RWDeviceServiceClientExtensions
    {
        /// <summary>
        /// Calculates the purchase costs of the specified operations.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="serialNo">The device serial no.</param>
        /// <param name="transponder">The transponder.</param>
        /// <param name="operations">The operations.</param>
        public static Task<Receipt> PreviewPurchaseAsync(this IRWDeviceServiceClient client, string serialNo, Transponder transponder, params Operation[] operations)
        {
            // With params, a call with no operations passes an empty array, so the order is built
            // with zero operations rather than null.
            var purchase = new PurchaseOrder(transponder, operations);

            return client.PreviewPurchaseAsync(serialNo, purchase);
        }

        /// <summary>
        /// Preauthorizes the payment.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="serialNo">The device serial no.</param>
        /// <param name="transponder">The transponder.</param>
        /// <param name="operations">The operations.</param>
        public static Task<string> AuthorizePaymentAsync(this IRWDeviceServiceClient client, string serialNo, Transponder transponder, params Operation[] operations)
        {
            // This builds the same order shape as the preview, so an authorization can be sent
            // with the operations that were previewed.
            var purchase = new PurchaseOrder(transponder, operations);

            return client.AuthorizePaymentAsync(serialNo, purchase);
        }

        /// <summary>
        /// Processes the purchase.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="serialNo">The device serial no.</param>
        /// <param name="transponder">The transponder.</param>
        /// <param name="operations">The operations.</param>
        public static Task<Receipt> CollectPaymentAsync(this IRWDeviceServiceClient client, string serialNo, Transponder transponder, params Operation[] operations)
        {
            // This is the one-step counterpart of authorize plus capture, and it returns a receipt
            // instead of an authorization code.
            var purchase = new PurchaseOrder(transponder, operations);

            return client.CollectPaymentAsync(serialNo, purchase);
        }
    }
}
