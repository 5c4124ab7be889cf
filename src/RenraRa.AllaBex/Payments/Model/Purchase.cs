/*
 * Builds a purchase in one fixed currency from line items keyed by product id, plus a set of
 * coupon codes. Add merges a repeated product by summing its quantities. Update sets a new
 * quantity, or removes the line when the quantity is zero. Remove drops a line if it is present.
 * Items are immutable records, and each change replaces the stored record for that id.
 */
using System;
using System.Collections.Generic;
using Ardalis.GuardClauses;

namespace RenraRa.AllaBex.Payments.Model;

public class Purchase
{
    /// <summary>
    /// Keys use the default ordinal comparison, so ids that differ only in case become separate
    /// lines.
    /// </summary>
    private readonly Dictionary<string, PurchaseItem> items = new();
    /// <summary>
    /// The set ignores case, so SAVE10 and save10 count as one coupon, and adding a code again has
    /// no effect.
    /// </summary>
    private readonly HashSet<string> coupons = new(StringComparer.OrdinalIgnoreCase);

    public Purchase(string currency)
    {
        Guard.Against.NullOrWhiteSpace(currency, nameof(currency));
        Currency = currency;
    }

    public IReadOnlyCollection<PurchaseItem> Items => items.Values;

    public IReadOnlyCollection<string> Coupons => coupons;

    public string Currency { get; }

    public void Add(string productId, string description,
        decimal unitPrice, int quantity = 1)
    {
        Guard.Against.NullOrWhiteSpace(productId, nameof(productId));
        Guard.Against.NegativeOrZero(unitPrice, nameof(unitPrice));
        Guard.Against.NegativeOrZero(quantity, nameof(quantity));

        if (items.TryGetValue(productId, out var item))
        {
            // A repeat keeps the first description and unit price; for example, adding A with
            // quantity 2 and then 3 gives one line with quantity 5.
            item = item with { Quantity = item.Quantity + quantity };
        }
        else
        {
            item = new(productId, description, unitPrice, quantity);

        }
        items[productId] = item;
    }

    public void Update(string productId, int quantity)
    {
        Guard.Against.NullOrWhiteSpace(productId, nameof(productId));
        Guard.Against.Negative(quantity, nameof(quantity));

        Guard.Against.InvalidInput(productId, nameof(productId),
            id => items.ContainsKey(productId),
            $"Item with Product Id {productId} has not been added to the purchse");

        // Update allows zero, unlike Add, and zero removes the line.
        if (quantity == 0)
        {
            Remove(productId);
            return;
        }

        var item = items[productId];
        items[productId] = item with { Quantity = quantity };
    }

    public void Remove(string productId)
    {
        if (items.ContainsKey(productId))
        {
            items.Remove(productId);
        }
    }

    public void AddCoupon(string couponCode)
    {
        Guard.Against.NullOrWhiteSpace(couponCode, nameof(couponCode));
        coupons.Add(couponCode);
    }

    public void RemoveCoupon(string couponCode)
    {
        Guard.Against.NullOrWhiteSpace(couponCode, nameof(couponCode));
        coupons.Remove(couponCode);
    }
}

public record PurchaseItem(string ProductId,
    string Description, decimal UnitPrice, int Quantity);
