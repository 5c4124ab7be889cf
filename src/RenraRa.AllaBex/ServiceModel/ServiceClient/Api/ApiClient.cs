/*
 * Base type that keeps the IServiceClient passed at construction so derived API clients can use
 * it.
 */
using RenraRa.AllaBex.ServiceModel.ServiceClient;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient.Api
{
    public abstract class ApiClient
	{
        protected ApiClient(IServiceClient serviceClient) 
        {
            ServiceClient = serviceClient;
        }

        protected IServiceClient ServiceClient { get; }
    }
}
