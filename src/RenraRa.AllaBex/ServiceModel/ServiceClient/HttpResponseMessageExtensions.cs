using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    public static class HttpResponseMessageExtensions
    {
        public static async Task<T> ReadContentAsync<T>(this HttpResponseMessage response) =>
            JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());

        /// <summary>
        /// Reads an application/problem+json body; its "errors" extension is read as a list of <typeparamref name="TError"/>.
        /// </summary>
        public static async Task<ProblemDetails> ReadProblemDetailsAsync<TError>(this HttpResponseMessage response)
        {
            var json = JObject.Parse(await response.Content.ReadAsStringAsync());
            var problem = json.ToObject<ProblemDetails>();
            foreach (var property in json.Properties())
            {
                if (property.Name == "errors")
                {
                    problem.Extensions[property.Name] = property.Value.ToObject<List<TError>>();
                }
                else if (property.Name is not ("type" or "title" or "status" or "detail" or "instance"))
                {
                    problem.Extensions[property.Name] = property.Value is JValue value ? value.Value : property.Value;
                }
            }

            return problem;
        }
    }
}
