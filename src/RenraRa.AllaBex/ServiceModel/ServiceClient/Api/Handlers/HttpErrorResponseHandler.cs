/*
 * Turns every response with status 400 or above, such as 404 or 500, into an ApiException whose
 * message is the raw response body.
 */
namespace RenraRa.AllaBex.ServiceModel.ServiceClient.Api.Handlers
{
    public class HttpErrorResponseHandler : ApiResponseHandler
    {
        public override bool CanHandle(HttpResponseMessage response) => ((int)response.StatusCode) >= 400;

        protected override async Task HandleResponseAsync(HttpResponseMessage response)
        {
            var content = await response.Content.ReadAsStringAsync();
            throw new ApiException(content, response.StatusCode);
        }
    }
}
