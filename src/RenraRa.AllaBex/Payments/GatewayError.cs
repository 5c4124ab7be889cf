/*
 * Holds one gateway error and formats it, putting the field name before the message when one is
 * given.
 */
namespace RenraRa.AllaBex.Payments;

public sealed record GatewayError(string Code, string Message, string Field = null)
{
    public override string ToString()
    {
        return string.IsNullOrEmpty(Field)
            ? $"Code: {Code}, Message: {Message}"
            : $"Code: {Code}, Message: {Field} {Message}";
    }
}
