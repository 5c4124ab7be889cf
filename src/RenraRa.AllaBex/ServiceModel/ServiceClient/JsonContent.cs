/*
 * Provides UTF-8 application/json StringContent that can be built only through two factories: one
 * serializes an object through a Newtonsoft JToken, and the other takes ready-made JSON text
 * unchanged.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    public class JsonContent : StringContent
    {
        JsonContent(string json) : base(json, Encoding.UTF8, "application/json")
        {
        }
        public static JsonContent FromObject(object obj)
        {
            return new JsonContent(JToken.FromObject(obj).ToString());
        }

        public static JsonContent FromJson(string json)
        {
            return new JsonContent(json);
        }
    }
}
