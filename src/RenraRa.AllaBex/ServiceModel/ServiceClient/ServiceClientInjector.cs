using System.Linq;
using Microsoft.AspNetCore.Mvc.Filters;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    /// <summary>
    /// Gives an action of a controller routed with <see cref="ServiceRouteAttribute"/> its <see cref="IServiceClient"/>
    /// argument: a client of that service carrying the caller's authorization.
    /// </summary>
    public class ServiceClientInjector : IActionFilter
    {
        private readonly IServiceClientFactory factory;

        public ServiceClientInjector(IServiceClientFactory factory)
        {
            this.factory = factory;
        }

        public void OnActionExecuting(ActionExecutingContext context)
        {
            var route = context.ActionDescriptor.EndpointMetadata.OfType<ServiceRouteAttribute>().FirstOrDefault();
            if (route == null)
            {
                return;
            }

            foreach (var parameter in context.ActionDescriptor.Parameters.Where(p => p.ParameterType == typeof(IServiceClient)))
            {
                context.ActionArguments[parameter.Name] = factory.Create(route.ServiceName, context.HttpContext.Request.Headers);
            }
        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
        }
    }
}
