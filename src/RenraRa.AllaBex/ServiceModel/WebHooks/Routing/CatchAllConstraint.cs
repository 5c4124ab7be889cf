using RenraRa.AllaBex.ServiceModel.Extensions;
using RenraRa.AllaBex.ServiceModel.WebHooks.Receivers;
using Microsoft.AspNetCore.Mvc.ActionConstraints;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Routing
{
    /// <summary>
    /// <see cref="IActionConstraint"/> that only accepts actions with event name "*".
    /// </summary>
    public class CatchAllConstraint : IActionConstraint
    {
        /// <summary>
        /// Make this as last constraint to process.
        /// </summary>
        public int Order => int.MaxValue;

        /// <inheritdoc/>
        public bool Accept(ActionConstraintContext context)
        {
            var attribute = context.CurrentCandidate.Action.GetAttribute<WebHookAttribute>();
            if (attribute == null)
            {
                // Actions without the attribute never match the catch-all selector.
                return false;
            }

            // An exact ordinal match on "*". Any other name, including null, is left to
            // EventNameConstraint.
            return attribute.EventName == "*";
        }
    }
}
