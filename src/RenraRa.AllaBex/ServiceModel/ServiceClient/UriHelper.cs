/*
 * Appends a query string, built from the given parameters, to a base URI.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    public static class UriHelper
    {
        public static string MakeUriWithQuery(string baseUri, IDictionary<string, string> parameters)
        {
            if (baseUri == null)
            {
                throw new System.ArgumentNullException(nameof(baseUri));
            }
            if (parameters == null)
            {
                throw new System.ArgumentNullException(nameof(parameters));
            }

            QueryString query = QueryString.Create(parameters.Where(x => !string.IsNullOrWhiteSpace(x.Key)));
            return $"{baseUri}{query}";
        }
    }
}
