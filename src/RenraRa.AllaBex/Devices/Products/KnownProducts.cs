/*
 * Fixed product ids for supported device models, plus extension methods that test a Guid against
 * one product or against the Gulliver group.
 */
namespace RenraRa.AllaBex.Devices.Products;

public static class KnownProducts
{
    public static readonly Guid RW5 = Guid.Parse("104e8236-d28d-461c-bb93-99e44c0cfd07");
    public static readonly Guid SmartAerialPlus = Guid.Parse("b4d79933-0d59-4f33-9b1b-fe5c9bf65ff0");
    public static readonly Guid ObdSnoop = Guid.Parse("cbed4bac-d9a5-4a2b-aa7f-c0e2972b7c57");
    public static readonly Guid SmartPro = Guid.Parse("a986e008-9f93-4946-865b-b68ef7d0934b");
    public static readonly Guid Titan = Guid.Parse("5e479488-c80b-4f94-bb41-de5d28ee2125");

    public static bool IsGulliver(this Guid guid) => GulliverProducts.Contains(guid);

    public static bool IsOBDSnoop(this Guid guid) => guid == ObdSnoop;

    public static bool IsTitan(this Guid guid) => guid == Titan;

    public static bool IsSmartPro(this Guid guid) => guid == SmartPro;

    /// <summary>
    /// Holds all five ids, including SmartPro, which DeviceDescriptor neither matches by name nor
    /// gives a name prefix.
    /// </summary>
    public static IEnumerable<Guid> All { get; } = new HashSet<Guid>
    {
        RW5,
        SmartAerialPlus,
        ObdSnoop,
        SmartPro,
        Titan,
    };

    /// <summary>
    /// Only RW5 and SmartAerialPlus count as Gulliver products.
    /// </summary>
    private static IEnumerable<Guid> GulliverProducts { get; } = new HashSet<Guid>
    {
        RW5,
        SmartAerialPlus,
    };
}
