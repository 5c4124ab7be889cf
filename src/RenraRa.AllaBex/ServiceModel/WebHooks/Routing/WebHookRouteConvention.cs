/*
 * For each action carrying a WebHook attribute, replaces its selectors with two selectors that
 * share the route api/webhooks/incoming/[receiver]. One selector is guarded by EventNameConstraint
 * and the other by CatchAllConstraint. Actions without the attribute keep their routes unchanged.
 */
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using RenraRa.AllaBex.ServiceModel.WebHooks.Receivers;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Routing
{
    /// <summary>
    /// Add <see cref="IActionConstraint"/>s on the action which has <see cref="WebHookAttribute"/>
    /// attribute applied.
    /// </summary>
    public class WebHookRouteConvention : IActionModelConvention
    {
        public void Apply(ActionModel action)
        {
            var attribute = action.Attributes.OfType<WebHookAttribute>().FirstOrDefault();
            if (attribute == null)
            {
                // No [WebHook] attribute => no constraints
                return;
            }

            // The [receiver] token in the template is filled from this route value, so a receiver
            // "orders" gives api/webhooks/incoming/orders.
            action.RouteValues["receiver"] = attribute.Receiver;

            var routeAttribute = new RouteAttribute("api/webhooks/incoming/[receiver]");
            var attributeRouteModel = new AttributeRouteModel(routeAttribute);

            // Clearing drops every existing route, so the action is reachable only through the two
            // selectors added below.
            action.Selectors.Clear();
            AddSelector(action, attributeRouteModel, new EventNameConstraint());
            // Runs last (Order is int.MaxValue) and accepts only actions whose event name is "*",
            // which lets such an action catch events that no specific action claimed.
            AddSelector(action, attributeRouteModel, new CatchAllConstraint());
        }

        private static void AddSelector(
            ActionModel action,
            AttributeRouteModel routeModel,
            IActionConstraintMetadata constraint)
        {
            var selectorModel = new SelectorModel
            {
                AttributeRouteModel = routeModel
            };

            selectorModel.ActionConstraints.Add(constraint);
            action.Selectors.Add(selectorModel);
        }
    }
}
