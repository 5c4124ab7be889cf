/*
 * Downloads the latest DFU package for one device as raw bytes. The shared service client sends
 * the GET, and an interceptor passed with it adds the serial-number header and a bearer token from
 * the token provider.
 */
using System;
using System.Threading.Tasks;
using RenraRa.AllaBex.MyKeysProTokenProvider;
using RenraRa.AllaBex.ServiceModel.ServiceClient;
using RenraRa.AllaBex.ServiceModel.ServiceClient.Api;
using Microsoft.Net.Http.Headers;

namespace RenraRa.AllaBex.GulliverDeviceApiClient
{
    public class GulliverDeviceApiClient : ApiClient, IGulliverDeviceApiClient
    {
        private readonly ITokenProvider tokenProvider;

        public GulliverDeviceApiClient(IServiceClient serviceClient, ITokenProvider tokenProvider) : base(serviceClient)
        {
            this.tokenProvider = tokenProvider;
        }

        public async Task<byte[]> GetLatestDfuPackageAsync(string serialNumber)
        {
            // The interceptor closes over serialNumber, so checking it and fetching the token
            // happen when the request is prepared, not on entry here.
            var response = await ServiceClient.GetAsync("api/dfu/latest/package", RequestOptions.WithInterceptor(request => SetRequestHeaders(request, serialNumber)));
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }

        private async Task SetRequestHeaders(System.Net.Http.HttpRequestMessage request, string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                throw new ArgumentNullException(nameof(serialNumber));
            }

            request.SetHeader("SerialNumber", serialNumber);

            // The token is fetched only after the serial number passes the check, so an empty
            // serial fails without asking for a token.
            var token = await this.tokenProvider.GetTokenAsync();

            request.SetHeader(HeaderNames.Authorization, "Bearer " + token);
        }
    }
}
