using System.Net.Http;
using System.Threading.Tasks;
using RenraRa.AllaBex.MediaService.Models;
using RenraRa.AllaBex.MyKeysProTokenProvider;
using RenraRa.AllaBex.ServiceModel.ServiceClient;
using RenraRa.AllaBex.ServiceModel.ServiceClient.Api;
using Microsoft.Net.Http.Headers;

namespace RenraRa.AllaBex.MediaService.InstallerDownloadClient
{
    public class InstallerDownloadClient : ApiClient, IInstallerDownloadClient
    {
        private readonly ITokenProvider tokenProvider;

        public InstallerDownloadClient(IServiceClient serviceClient, ITokenProvider tokenProvider) : base(serviceClient)
        {
            this.tokenProvider = tokenProvider;
        }

        public Task<InstallerInfo> GetInstallerInfoAsync(string installerName)
        {
            return ServiceClient.GetAsync<InstallerInfo>($"api/installers/{installerName}",
                RequestOptions.WithInterceptor(request => AddBearerToken(request)));
        }

        public async Task<StreamingDownload> DownloadInstallerAsync(string installerName)
        {
            var response = await ServiceClient.GetAsync($"api/installers/{installerName}/download",
                RequestOptions.WithInterceptor(request => AddBearerToken(request)));
            response.EnsureSuccessStatusCode();

            return new StreamingDownload
            {
                Length = response.Content.Headers.ContentLength ?? 0,
                Stream = await response.Content.ReadAsStreamAsync(),
                MD5 = response.Content.Headers.ContentMD5
            };
        }

        private async Task AddBearerToken(HttpRequestMessage request)
        {
            var bearerToken = await tokenProvider.GetTokenAsync();
            request.SetHeader(HeaderNames.Authorization, $"Bearer {bearerToken}");
        }
    }
}
