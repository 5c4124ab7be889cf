/*
 * Parses Windows PnP device ID strings into an immutable value holding the leading interface
 * segment, the full ID, numeric vendor and product IDs and the instance segment. TryParse splits
 * on backslashes for the interface and instance parts and uses a case-insensitive regex only for
 * the hexadecimal VID and PID values. Equality, hashing and ToString all cover the same five
 * fields, so two descriptors are equal only when every field matches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.RegularExpressions;
namespace RenraRa.AllaBex.Devices.Connectors.Usb;

public readonly struct UsbDeviceDescriptor : IEquatable<UsbDeviceDescriptor> {

    /// <summary>
    /// Matches IDs shaped like "USB\VID_1A2B&amp;PID_0010\ABC", optionally with an "&amp;..."
    /// suffix after the PID; TryParse reads only the vid and pid groups.
    /// </summary>
    private static readonly Regex Pattern = new Regex(pattern: @"^.+\\VID_(?<vid>[0-9A-F]{4})&PID_(?<pid>[0-9A-F]{4})(&(?<rid>.+))?\\(?<iid>.+)?$", options: RegexOptions.Compiled | RegexOptions.IgnoreCase);
    

    private readonly string _interface;
    private readonly string _deviceId;
    private readonly int    _vendorId;
    private readonly int    _productId;
    private readonly string _instanceId;
    
    

    private UsbDeviceDescriptor(string @interface, string deviceId, int vendorId, int productId, string instanceId) {
        _interface  = @interface;
        _deviceId   = deviceId;
        _vendorId   = vendorId;
        _productId  = productId;
        _instanceId = instanceId;
    }


    public int VendorId => _vendorId;
    public int ProductId => _productId;
    public string InstanceId => _instanceId;
    public string Interface => _interface;
    public string DeviceId => _deviceId;

    /// <summary>
    /// Fails only when the ID has no backslash; an ID that the pattern does not match still
    /// succeeds, with VendorId and ProductId left at 0.
    /// </summary>
    public static bool TryParse(string pnpDeviceId, out UsbDeviceDescriptor descriptor) {
        descriptor = default(UsbDeviceDescriptor);
        string[] split = pnpDeviceId.Split('\\');
        

        if(split.Length < 2) {
            return false;
        }

        var @interface = split[0];
        var instanceId = string.Empty;
        var vid        = 0;
        var pid        = 0;

        // With exactly two segments, such as "USB\ROOT", the instance ID stays empty; with three
        // or more it is the last segment.
        if(split.Length > 2)
        {
            instanceId  = split[^1];
        }

        var match = Pattern.Match(pnpDeviceId);

        if (match.Success) {
            // The captures are read as hex. For "USB\VID_1A2B&PID_0010\ABC", vid becomes 0x1A2B =
            // 6699 and pid becomes 0x0010 = 16, with interface "USB" and instance "ABC".
            int.TryParse(match.Groups["vid"].Value, System.Globalization.NumberStyles.HexNumber, null, out vid);
            int.TryParse(match.Groups["pid"].Value, System.Globalization.NumberStyles.HexNumber, null, out pid);
        }

        descriptor = new UsbDeviceDescriptor(@interface, pnpDeviceId, vid, pid, instanceId);

        return true;
    }

    /// <inheritdoc />
    public override string ToString() {
        StringBuilder builder = new StringBuilder();
        builder.Append("UsbDeviceDescriptor");
        builder.Append(" { ");
        if (PrintMembers(builder)) {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder) {
        builder.Append("VendorId = ");
        builder.Append(VendorId.ToString());
        builder.Append(", ProductId = ");
        builder.Append(ProductId.ToString());
        builder.Append(", InstanceId = ");
        builder.Append(InstanceId);
        builder.Append(", Interface = ");
        builder.Append(Interface);
        builder.Append(", DeviceId = ");
        builder.Append(DeviceId);
        return true;
    }

    /// <inheritdoc />
    public static bool operator !=(UsbDeviceDescriptor left, UsbDeviceDescriptor right)
        => !(left == right);

    /// <inheritdoc />
    public static bool operator==(UsbDeviceDescriptor left, UsbDeviceDescriptor right)
        => left.Equals(right);

    /// <inheritdoc />
    public override int GetHashCode() {
        // Folds the five fields in the same order that Equals compares them, so equal descriptors
        // always hash alike; the null strings of a default instance hash without throwing.
        int hashCode = EqualityComparer<int>.Default.GetHashCode(_vendorId);
        hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(_productId);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_instanceId);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_interface);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_deviceId);
        return hashCode;
    }

    /// <inheritdoc />
    public override bool Equals([NotNullWhen(returnValue: true)] object? obj) {
        return obj is UsbDeviceDescriptor descriptor && Equals(descriptor);
    }

    /// <inheritdoc />
    [SuppressMessage(category: "ReSharper", checkId: "RedundantNameQualifier")]
    public bool Equals(UsbDeviceDescriptor other) {
        // Strings compare with default ordinal equality, so "vid_1a2b" and "VID_1A2B" IDs are
        // unequal even though both parse to the same numbers.
        return EqualityComparer<int>.Default.Equals(_vendorId, other._vendorId) &&
               EqualityComparer<int>.Default.Equals(_productId, other._productId) &&
               EqualityComparer<string>.Default.Equals(_instanceId, other._instanceId) &&
               EqualityComparer<string>.Default.Equals(_interface, other._interface) &&
               EqualityComparer<string>.Default.Equals(_deviceId, other._deviceId);
    }
}
