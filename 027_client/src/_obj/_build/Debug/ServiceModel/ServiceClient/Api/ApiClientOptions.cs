namespace RenraRa.AllaBex.ServiceModel.ServiceClient.Api
{
    public class ApiClientOptions
    {
    }
}
