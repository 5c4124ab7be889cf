/*
 * Result of a payment operation, holding its totals, tax rate and items, plus a symbol looked up
 * from the currency code.
 */
using System.Collections.Generic;

namespace RenraRa.AllaBex.Payments.Model;

public record Receipt(string InvoiceNumber,
    decimal SubTotal, decimal Tax, decimal Discount, decimal Total,
    string Currency, decimal TaxRate, IReadOnlyList<ReceiptItem> Items)
{
    public bool InvoiceGenerated => !string.IsNullOrEmpty(InvoiceNumber);

    public string CurrencySymbol => LocalizationHelper.GetCurrencySymbol(Currency);
}
