namespace RenraRa.AllaBex.Devices.Extensibility;

public interface IExtensible
{
    T GetExtension<T>()
        where T : class;

    bool TryGetExtension<T>(out T extension)
        where T : class;

    /// <summary>
    /// Extends a device with a new extension.
    /// </summary>
    /// <typeparam name="T">Any arbitrary extension type.</typeparam>
    /// <param name="extension">An extension instance.</param>
    /// <returns>A previously added instance of the extension with the same type if exists; otherwise, <c>null</c>.</returns>
    T AddExtension<T>(IDeviceExtension extension) where T : class;
}
