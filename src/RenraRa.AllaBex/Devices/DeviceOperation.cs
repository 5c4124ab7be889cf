using System.CodeDom;

namespace RenraRa.AllaBex.Devices;

/// <summary>Contains metadata about an operation.</summary>
public class DeviceOperation {
    /// <summary>Initializes a new instance of the <see cref="DeviceOperation"/> class.</summary>
    /// <param name="name">The operation name.</param>
    /// <param name="returnType">An optional return type.</param>
    /// <param name="handlerType">An optional handler type.</param>
    public DeviceOperation ( string name, Type? returnType = null, Type? handlerType = null ) {
        // Both types are optional; null means none is declared.
        Name = name;
        ReturnType = returnType;
        HandlerType = handlerType;
    }

    /// <summary>Gets the name of the operation.</summary>
    public string Name { get; }

    /// <summary>Gets the return type of the operation.</summary>
    public Type? ReturnType { get; }

    /// <summary>Gets the handler of the operation.</summary>
    public Type? HandlerType { get; }

    /// <summary>
    /// Lets an operation be passed wherever an operation name string is expected.
    /// </summary>
    public static implicit operator string ( DeviceOperation operation ) => operation.Name;

}
