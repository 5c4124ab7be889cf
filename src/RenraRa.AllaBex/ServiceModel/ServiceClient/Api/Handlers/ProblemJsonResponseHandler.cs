/*
 * Handles application/problem+json responses by raising an ApiException built from the problem's
 * detail, status and errors extension.
 */
using System.Net;
using RenraRa.AllaBex.ServiceModel.ServiceClient;
using RenraRa.AllaBex.ServiceModel.ErrorHandling;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient.Api.Handlers
{
    public class ProblemJsonResponseHandler : ApiResponseHandler
    {
        public ProblemJsonResponseHandler()
        {
            this.MediaTypes.Add("application/problem+json");
        }

        protected override async Task HandleResponseAsync(HttpResponseMessage response)
        {
            var problem = await response.ReadProblemDetailsAsync<ApiError>();
            // A missing errors extension, or one of another type, gives null, which ApiException
            // turns into an empty sequence.
            var errors = problem.GetExtension<IEnumerable<ApiError>>("errors");
            throw new ApiException(problem.Detail, (HttpStatusCode)problem.Status, errors, null);
        }
    }
}
