/*
 * Converts problem-details error responses from the service into typed billing exceptions. The
 * constructor adds the problem+json media type to the handler's list. The response's title is
 * matched against exception type names to choose which exception to throw. Any other title lets
 * the method finish without throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Mime;
using System.Threading.Tasks;

using RenraRa.AllaBex.Payments;
using RenraRa.AllaBex.Payments.Gateway;
using RenraRa.AllaBex.ServiceModel.ErrorHandling;
using RenraRa.AllaBex.ServiceModel.ServiceClient;
using RenraRa.AllaBex.ServiceModel.ServiceClient.Api;

using Microsoft.AspNetCore.Mvc;

namespace RenraRa.AllaBex.RWDeviceServiceClient.Handlers
{
    internal class BillingErrorHandler : ApiResponseHandler
    {
        public BillingErrorHandler()
        {
            MediaTypes.Add(MediaTypeNames.Application.ProblemJson);
        }

        protected override async Task HandleResponseAsync(HttpResponseMessage response)
        {
            var problems = await response.ReadProblemDetailsAsync<GatewayError>();

            var type = problems.Title;
            var detail = problems.Detail;
            // A missing "errors" extension becomes an empty sequence, so FirstOrDefault below
            // yields null instead of failing.
            var errors = problems.GetExtension<IEnumerable<GatewayError>>("errors") ?? Enumerable.Empty<GatewayError>();

            // Matching uses nameof, so renaming either exception class changes the title string
            // expected from the server.
            if (type == nameof(GatewayException))
            {
                throw new GatewayException(detail!, errors);
            }

            if (type == nameof(TransactionFailedException))
            {
                var gtwError = errors.FirstOrDefault();

                // A missing first error, a null code, or a code that names no TransactionErrorCode
                // member ends the method without throwing.
                if (!Enum.TryParse<TransactionErrorCode>(gtwError?.Code, out var code))
                {
                    return;
                }

                throw new TransactionFailedException(code, detail!)
                {
                    UserMessage = problems.GetExtension<string>("userMessage"),
                    GatewayErrorCode = problems.GetExtension<string>("gatewayErrorCode"),
                    ThreeDSecureActionToken = problems.GetExtension<string>("threeDSecureActionToken")
                };
                
            }
        }

    }
}
