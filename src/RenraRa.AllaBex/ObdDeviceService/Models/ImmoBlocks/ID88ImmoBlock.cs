/*
 * Holds the key IDs and 16-byte component security key for ID88 immobilizers and converts them
 * into an ImmoBlock whose Type is the class name, in the same way as the ID47/ID49 block.
 */
using System.ComponentModel.DataAnnotations;

namespace RenraRa.AllaBex.ObdDeviceService.Models.ImmoBlocks;
public class ID88ImmoBlock : ITransponderImmoBlock
{
    public ID88ImmoBlock()
    {
        KeyIds = [];
        ComponentSecurity = [];
    }
    /// <summary>
    /// Key IDs
    /// </summary>
    public List<uint> KeyIds { get; set; }
    /// <summary>
    /// Component Security and Variant Key, was earlier known as "Key KH",  AES-128 (16 bytes)
    /// </summary>
    public byte[] ComponentSecurity { get; set; }

    public ImmoBlock ToImmoBlock(Guid deviceId, DateTimeOffset expiresAt)
    {
        // Key IDs 0 and 0xFFFFFFFF are skipped, and the others become eight uppercase hex digits,
        // so 4096 gives "00001000".
        return new ImmoBlock
        {
            ObdDeviceId = deviceId,
            Type = nameof(ID88ImmoBlock),
            ExpiresAt = expiresAt,
            TransponderIds = KeyIds.Where(x => x != 0 && x != uint.MaxValue).Select(x => x.ToString("X8")).ToList(),
            Data = ComponentSecurity
        };
    }

    public void Validate()
    {
        if (!KeyIds.Any())
        {
            throw new ValidationException("KeyIds is empty");
        }
        // Rejects a null array as well as any length other than 16 bytes.
        if (ComponentSecurity == null || ComponentSecurity.Length != 16)
        {
            throw new ValidationException("ComponentSecurity length invalid");
        }
    }
}
