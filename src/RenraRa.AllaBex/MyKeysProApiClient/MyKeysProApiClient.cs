/*
 * Implements the branch client on top of the shared service client. Each request is sent with an
 * interceptor that fetches a token from the token provider and sets it as a bearer Authorization
 * header. The extension method registers this class with the service collection under the name
 * "MyKeysProApi" and appends error handlers.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using RenraRa.AllaBex.MyKeysProTokenProvider;
using RenraRa.AllaBex.ServiceModel.ServiceClient.Api;
using Microsoft.Extensions.DependencyInjection;

using RenraRa.AllaBex.ServiceModel.ServiceClient;
using RenraRa.AllaBex.MyKeysProApiClient.Models.CustomerService;
using System;

namespace RenraRa.AllaBex.MyKeysProApiClient
{
    public class MyKeysProApiClient : ApiClient, IMyKeysProApiClient
    {
        private readonly ITokenProvider tokenProvider;

        public MyKeysProApiClient(IServiceClient serviceClient, ITokenProvider tokenProvider) : base(serviceClient)
        {
            this.tokenProvider = tokenProvider;
        }

        public Task<List<BranchBasicInfo>> GetBranchBasicInfoAsync()
        {
            return ServiceClient.GetAsync<List<BranchBasicInfo>>("/api/branches", RequestOptions
                .WithInterceptor(request => AddBearerToken(request)));
        }

        public Task RegisterBranchDeviceAsync(DeviceReg deviceReg)
        {
            // deviceReg is serialized as the JSON request body, and the returned task carries no
            // result value.
            return ServiceClient.PostAsync("/api/branches/device/registration", JsonContent.FromObject(deviceReg)
                , RequestOptions.WithInterceptor(request => AddBearerToken(request)));
        }

        public Task<bool> IsDeviceRegisteredAsync(Guid deviceId)
        {
            // The Guid goes into the path in its default hyphenated string form, and the response
            // is read as a bool.
            return ServiceClient.GetAsync<bool>($"/api/branches/device/{deviceId}/isregistered"
                , RequestOptions.WithInterceptor(request => AddBearerToken(request)));
        }

        private async Task AddBearerToken(HttpRequestMessage request)
        {
            // A token is requested on every call; any caching is left to the provider.
            var bearerToken = await tokenProvider.GetTokenAsync();
            request.SetHeader("Authorization", $"Bearer {bearerToken}");
        }
    }

    public static class ServiceClientExtensions
    {
        public static IApiClientBuilder AddMyKeysProApiClient(this IServiceCollection services)
        {
            return services.AddApiClient<IMyKeysProApiClient, MyKeysProApiClient>("MyKeysProApi", options =>
            {
            }).AddErrorHandlers();
        }
    }
}
