/*
 * Maps service names to endpoint URIs through a case-insensitive dictionary and builds endpoint
 * URLs with path segments appended. Resolve tries the name as given, then with hyphens removed,
 * and returns null when neither is registered. The extension turns that null into an empty string.
 * Enumerating the resolver yields the registered names.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    public class EndpointResolver : IEndpointResolver, IEnumerable<string>
    {
        public EndpointResolver()
        {
            Endpoints = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Copies the entries into the case-insensitive dictionary, so keys that differ only in
        /// case collapse into one entry.
        /// </summary>
        public EndpointResolver(Dictionary<string, string> endpoints) : this()
        {
            foreach (var kvp in endpoints)
            {
                Endpoints[kvp.Key] = kvp.Value;
            }
        }

        public Dictionary<string, string> Endpoints { get; }

        public Uri Resolve(string serviceName)
        {
            // the name as registered, else normalized, e.g Organization-Service -> OrganizationService
            if (Endpoints.TryGetValue(serviceName, out var endpoint) || Endpoints.TryGetValue(serviceName.Replace("-", ""), out endpoint))
                return new Uri(endpoint);
            return null;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Endpoints.Keys.GetEnumerator();
        }

        public IEnumerator<string> GetEnumerator()
        {
            return Endpoints.Keys.GetEnumerator();
        }
    }

    public static class EndpointResolverExtensions
    {
        public static string Resolve(this IEndpointResolver resolver, string serviceName, params string[] pathComponents)
        {
            var endpoint = resolver.Resolve(serviceName)?.AbsoluteUri.Trim('/');
            if (string.IsNullOrEmpty(endpoint))
                return string.Empty;
            var builder = new System.Text.StringBuilder();
            builder.Append(endpoint);
            foreach (var component in pathComponents)
            {
                builder.Append('/').Append(component.Trim('/'));
            }

            return builder.ToString();
        }
    }
}
