using Microsoft.AspNetCore.Http;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    public interface IServiceClientFactory
    {
        IServiceClient Create(string serviceName);

        /// <summary>
        /// Creates a client that passes the caller's authorization from <paramref name="headers"/> on to the service.
        /// </summary>
        IServiceClient Create(string serviceName, IHeaderDictionary headers);
    }
}
