/*
 * A route attribute that also carries a service name. The one-argument form passes an empty route
 * template to RouteAttribute.
 */
using RenraRa.AllaBex.ServiceModel.ServiceClient;
using Microsoft.AspNetCore.Mvc;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    public class ServiceRouteAttribute : RouteAttribute
	{
		public ServiceRouteAttribute(string serviceName) : this(serviceName, string.Empty)
        {
            
		}

		public ServiceRouteAttribute(string serviceName, string template) : base(template)
		{
            this.ServiceName = serviceName;
		}

		public string ServiceName { get; }
    }
}
