using RenraRa.AllaBex.ServiceModel.ServiceClient;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient.Api
{
    public interface IApiClientBuilder
    {
        IApiClientBuilder AddHandler<THandler>() where THandler : IResponseHandler;
    }
}
