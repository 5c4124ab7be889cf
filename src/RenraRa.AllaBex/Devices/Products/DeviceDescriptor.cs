/*
 * Describes a device by id, display name, serial number and product id. The advertisement-based
 * constructor derives the product and serial number by matching the name against per-product
 * patterns, and falls back to the id text. The product-based constructor goes the other way and
 * builds a display name from a product prefix plus the serial number.
 */
using System.Text.RegularExpressions;

namespace RenraRa.AllaBex.Devices.Products;

/// <summary>
/// Record equality compares every field, and compares the advertisement sequence by reference, so
/// descriptors with equal contents but different sequence instances are unequal.
/// </summary>
public record DeviceDescriptor
{
    private readonly Guid id;
    private readonly string name;
    private readonly string serialNumber;
    private readonly Guid productId;
    private readonly IEnumerable<byte[]> advertisements;

    public DeviceDescriptor(Guid id, string name, IEnumerable<byte[]> advertisements)
    {
        this.id = id;
        // A null or empty name is shown as the id text, but pattern matching below still depends
        // on the original name being non-null.
        this.name = string.IsNullOrEmpty(name) ? id.ToString() : name;
        this.advertisements = advertisements;

        if (name != null)
        {
            // KA-9435 some products start with a product name for specifying the product type,
            // followed by the serial number which is also passed to the OS. Identify those devices,
            // and extract the actual expected serial number.
            foreach (var mapping in Mappings)
            {
                // Every mapping is tried without stopping, so if more than one pattern matched,
                // the last match would set the product and serial.
                Match match = mapping.Pattern.Match(name);

                if (match.Success)
                {
                    productId = mapping.ProductId;
                    // The serial is the last capture group. For example, "RW5 ABC-12" yields
                    // ABC-12 with the RW5 product, and "OBDS OBSA1" yields OBSA1 with the ObdSnoop
                    // product.
                    serialNumber = match.Groups[match.Groups.Count - 1].Value;
                }
            }
        }

        // When no pattern matched, the serial is still null, so it falls back to the id text; the
        // product id stays Guid.Empty.
        if (SerialNumber == null)
        {
            serialNumber = id.ToString();
        }
    }

    public DeviceDescriptor(Guid productId, string serialNumber, Guid? id = null)
    {
        this.productId = productId;
        this.serialNumber = serialNumber;
        this.id = id ?? Guid.Empty;
        advertisements = [];

        // Example: RW5 with serial "X1" gives "RW5 X1". ObdSnoop with a null serial gives an empty
        // name. Unlisted products use the serial as-is, which may be null.
        name = productId switch
        {
            var _ when productId == KnownProducts.RW5 => "RW5 " + serialNumber,
            var _ when productId == KnownProducts.SmartAerialPlus => "SA2 " + serialNumber,
            var _ when productId == KnownProducts.ObdSnoop => serialNumber ?? "",
            var _ when productId == KnownProducts.Titan => "SPT " + serialNumber,
            _ => serialNumber
        };
    }

    public Guid Id => id;

    public string Name => name;

    public string SerialNumber => serialNumber;

    public Guid ProductId => productId;

    public IEnumerable<byte[]> Advertisements => advertisements;

    private sealed class Mapping
    {
        public Mapping(string pattern, Guid productId)
        {
            Pattern = new Regex(pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
            ProductId = productId;
        }

        public Regex Pattern { get; }

        public Guid ProductId { get; }
    }

    /// <summary>
    /// Compiled once and matched case-insensitively; each pattern captures the serial number in its
    /// last group.
    /// </summary>
    private static readonly Mapping[] Mappings =
    {
        new("^RW5\\s?([a-zA-Z0-9\\-]+)$", KnownProducts.RW5),
        new("^SA2\\s?([a-zA-Z0-9\\-]+)$", KnownProducts.SmartAerialPlus),
        new("^(?:OBDS)?\\s?(OBS[A-Z][0-9]+)$", KnownProducts.ObdSnoop),
        new("^SPT\\s?([a-zA-Z0-9\\-]+)$", KnownProducts.Titan),
    };
}
