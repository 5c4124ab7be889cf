/*
 * Shortcut that reads problem details with ApiError as the element type of the errors extension,
 * so callers need not supply a type argument.
 */
using RenraRa.AllaBex.ServiceModel.ServiceClient;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient.Api
{
    public static class HttpResponseMessageApiExtensions
    {
        public static async Task<Microsoft.AspNetCore.Mvc.ProblemDetails> ReadProblemDetailsAsync(this HttpResponseMessage response) => 
            await response.ReadProblemDetailsAsync<ApiError>();
    }
}
