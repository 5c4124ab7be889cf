/*
 * Adds the HTTP error handler and then the problem-JSON handler to an API client builder, and
 * returns the builder so calls can be chained.
 */
using RenraRa.AllaBex.ServiceModel.ServiceClient;
using RenraRa.AllaBex.ServiceModel.ServiceClient.Api.Handlers;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient.Api
{
    public static class ApiClientBuilderExtensions
	{
        public static IApiClientBuilder AddErrorHandlers(this IApiClientBuilder builder)
        {
            return builder.AddHandler<HttpErrorResponseHandler>().AddHandler<ProblemJsonResponseHandler>();
        }
    }
}
