using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using RenraRa.AllaBex.ServiceModel.Extensions;
using RenraRa.AllaBex.ServiceModel.WebHooks.Receivers;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Routing
{
    /// <summary>
    /// <see cref="IActionConstraint"/> that only accepts actions with a
    /// matching <see cref="IWebHookEventNameResolver"/> resolved event name
    /// </summary>
    /// <remarks>
    /// Resolves event name using <see cref="IWebHookEventNameResolver" /> as resolved from the container.</remarks>
    public class EventNameConstraint : IActionConstraint
    {
        /// <summary>
        /// Order 0 is evaluated before CatchAllConstraint, whose order is int.MaxValue.
        /// </summary>
        public int Order => 0;

        /// <inheritdoc/>
        public bool Accept(ActionConstraintContext context)
        {
            var attribute = context.CurrentCandidate.Action.GetAttribute<WebHookAttribute>();
            if (attribute == null)
            {
                return false;
            }

            HttpContext httpContext = context.RouteContext.HttpContext;

            // An unregistered type gives null from GetService, and a type that is not a resolver
            // gives null from 'as'. Both reject the action instead of throwing.
            var eventNameResolver = httpContext.RequestServices.GetService(attribute.EventNameResolverType) as IWebHookEventNameResolver;
            if (eventNameResolver == null)
            {
                return false;
            }

            // The resolver runs once per candidate action, so a body-reading resolver reads the
            // body again for each one. A null resolved name matches only a null EventName.
            return attribute.EventName == eventNameResolver.GetEventName(httpContext);
        }
    }
}
