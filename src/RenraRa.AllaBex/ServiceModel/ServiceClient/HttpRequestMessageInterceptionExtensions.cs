/*
 * Keeps per-request lists of request interceptors and response handlers in the HttpRequestMessage
 * Options bag. Each list is created on first access, so repeated adds accumulate on the same list.
 * The add methods append to these lists, and a bare delegate is wrapped in
 * DelegatingRequestInterceptor. The internal getters let other code in the assembly read the
 * lists. SetHeader replaces a header value instead of adding another one.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    public static class HttpRequestMessageInterceptionExtensions
    {

        /// <summary>
        /// The keys are typed by element type, so interceptors and handlers sit under separate
        /// Options entries and neither list can be read through the other key.
        /// </summary>
        private static readonly HttpRequestOptionsKey<List<IRequestInterceptor>> InterceptorsKey =
            new HttpRequestOptionsKey<List<IRequestInterceptor>>("__interceptors");

        private static readonly HttpRequestOptionsKey<List<IResponseHandler>> HandlersKey =
            new HttpRequestOptionsKey<List<IResponseHandler>>("__handlers");

        public static void AddInterceptor(this HttpRequestMessage request, IRequestInterceptor interceptor)
        {
            GetInterceptors(request).Add(interceptor);
        }

        public static void AddInterceptor(this HttpRequestMessage request, RequestInterceptor interceptor)
        {
            GetInterceptors(request).Add(new DelegatingRequestInterceptor(interceptor));
        }

        public static void AddInterceptors(this HttpRequestMessage request,
            IEnumerable<IRequestInterceptor> interceptors)
        {
            GetInterceptors(request).AddRange(interceptors);
        }

        public static void AddHandler(this HttpRequestMessage request, IResponseHandler handler)
        {
            GetHandlers(request).Add(handler);
        }

        public static void AddHandlers(this HttpRequestMessage request,
            IEnumerable<IResponseHandler> handlers)
        {
            GetHandlers(request).AddRange(handlers);
        }


        internal static List<IRequestInterceptor> GetInterceptors(this HttpRequestMessage request)
        {
            return request.GetList(InterceptorsKey);
        }

        internal static List<IResponseHandler> GetHandlers(this HttpRequestMessage request)
        {
            return request.GetList(HandlersKey);
        }

        /// <summary>
        /// Creates and stores the list only when it is missing. Later calls return the same
        /// instance, so items added through the returned list stay on the request.
        /// </summary>
        private static List<T> GetList<T>(this HttpRequestMessage request, HttpRequestOptionsKey<List<T>> key)
        {
            if (!request.Options.TryGetValue(key, out var list))
            {
                list = new List<T>();
                request.Options.Set(key, list);
            }

            return list;
        }

        /// <summary>
        /// Helper method for setting a request header by clearing out the old header and adding the new value
        /// </summary>
        /// <param name="request"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void SetHeader(this HttpRequestMessage request, string name, string value)
        {
            request.Headers.Remove(name); //clear out the old header (this method is intended to overwrite not add multiple)
            // TryAddWithoutValidation skips header value parsing, so values that the typed header
            // parsers would reject are still stored.
            request.Headers.TryAddWithoutValidation(name, value);
        }
    }
}
