/*
 * Payment method naming a gateway account, with an optional, settable SCA token.
 */
namespace RenraRa.AllaBex.Payments.Model;

public class GatewayAccount : IPaymentMethod
{
    public GatewayAccount(string accountId)
    {
        AccountId = accountId;
    }
    public string AccountId { get; }
    public string ScaToken { get; set; }
}
