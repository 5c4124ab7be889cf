using System;
using System.Collections.Generic;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
	public class ServiceClientOptions
	{
        public ServiceClientOptions()
        {
            this.RequestTimeout = TimeSpan.FromMinutes(10.0);
            this.IPForwardingHeaderName = "X-Forwarded-For";
            this.IPForwardingEnabled = true;
            this.KnownProxies = new HashSet<string>();
            this.Endpoints = new Dictionary<string, string>();
        }

        /// <summary>
        /// How long should the application wait when calling required services? 
        /// The default value is 10 minutes.
        /// </summary>
        public TimeSpan RequestTimeout { get; set; }
        /// <summary>
        /// Stores the names/locations of all premise services.
        /// Example: {"keys": "http://10.0.4.1:5002"}
        /// </summary>
        public Dictionary<string, string> Endpoints { get; set; }
        /// <summary>
        /// Header name where the client sends its IP address.
        /// </summary>
        public string IPForwardingHeaderName { get; set; }
        /// <summary>
        /// Enables forwarding of client IP address information using 
        /// HTTP headers.
        /// </summary>
        public bool IPForwardingEnabled { get; set; }
        /// <summary>
        /// List of all network entry points that should be trusted when receiving
        /// share IP addresses.
        /// </summary>
        public HashSet<string> KnownProxies { get; set; }
	}
}
