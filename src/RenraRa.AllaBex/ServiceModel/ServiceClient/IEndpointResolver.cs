using System;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    public interface IEndpointResolver
    {
        Uri Resolve(string serviceName);
    }
}
