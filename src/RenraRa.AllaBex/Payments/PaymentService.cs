/*
 * Validates requests and forwards them to the injected payment gateway, returning the gateway's
 * results unchanged except for the currency list. Calls that take a purchase check that it has at
 * least one item and that a payment method is given. Calls that take an auth code reject blank
 * codes. AuthorizeAsync returns a code that CaptureAsync or CancelAsync then takes, while
 * CollectPaymentAsync works in a single call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using RenraRa.AllaBex.Payments.Gateway;
using RenraRa.AllaBex.Payments.Model;

namespace RenraRa.AllaBex.Payments;

public class PaymentService : IPaymentService
{
    private const string DefaultCurrency = "EUR";

    private readonly IPaymentGateway gateway;

    public PaymentService(IPaymentGateway gateway)
    {
        Guard.Against.Null(gateway, nameof(gateway));
        this.gateway = gateway;
    }

    public async Task<string> AuthorizeAsync(Purchase purchase, IPaymentMethod paymentMethod)
    {
        ValidatePurchase(purchase, paymentMethod);

        return await gateway.AuthorizeAsync(purchase, paymentMethod);
    }

    public async Task CancelAsync(string authCode)
    {
        Guard.Against.NullOrWhiteSpace(authCode, nameof(authCode));

        await gateway.CancelAsync(authCode);
    }

    public async Task<Receipt> CaptureAsync(string authCode)
    {
        Guard.Against.NullOrWhiteSpace(authCode, nameof(authCode));

        return await gateway.CaptureAsync(authCode);
    }

    public async Task<Receipt> PreviewAsync(Purchase purchase, IPaymentMethod paymentMethod)
    {
        ValidatePurchase(purchase, paymentMethod);

        return await gateway.PreviewAsync(purchase, paymentMethod); ;
    }

    public async Task<IEnumerable<string>> GetCurrenciesAsync()
    {
        var currencies = await gateway.GetCurrenciesAsync();

        // When the gateway lists no currencies, the result is a one-entry list holding the default
        // currency, so callers get at least one entry.
        return currencies.Any() ? currencies : new[] { DefaultCurrency };
    }

    public async Task<Receipt> CollectPaymentAsync(Purchase purchase, IPaymentMethod paymentMethod)
    {
        ValidatePurchase(purchase, paymentMethod);

        return await gateway.CollectPaymentAsync(purchase, paymentMethod);
    }

    public async Task<Receipt> RefundAsync(string invoiceNumber) =>
        await gateway.RefundAsync(invoiceNumber);

    private static void ValidatePurchase(Purchase purchase, IPaymentMethod paymentMethod)
    {
        Guard.Against.Null(purchase, nameof(purchase));
        // Checks for both null and empty, so a purchase with no items never reaches the gateway.
        Guard.Against.NullOrEmpty(purchase.Items, nameof(purchase.Items),
            "At least one item must be added to purchase.");

        Guard.Against.Null(paymentMethod, nameof(paymentMethod));
    }
}
