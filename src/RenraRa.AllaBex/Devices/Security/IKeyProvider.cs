/*
 * Looks up key bytes by a string identifier.
 */
namespace RenraRa.AllaBex.Devices.Security;

public interface IKeyProvider
{
    byte[] GetKey(string identifier);
}
