using System;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Receivers
{
    /// <summary>
    /// Associates and action with a WebHook receiver and specific event. This is used by convention to construct the action's
    /// route such that it will only be called for the corresponding WebHook receiver. The receiver will also verify
    /// the event name.
    /// </summary>
    public class WebHookAttribute : Attribute
    {
        /// <summary>
        /// eventNameResolverType must be registered in the request services and implement
        /// IWebHookEventNameResolver, or EventNameConstraint rejects the action. An EventName of
        /// "*" marks a catch-all action.
        /// </summary>
        public WebHookAttribute(string receiver, string eventName, Type eventNameResolverType)
        {
            Receiver = receiver;
            EventName = eventName;
            EventNameResolverType = eventNameResolverType;
        }

        public string Receiver { get; }

        public string EventName { get; }

        public Type EventNameResolverType { get; }

        public string PayloadPropertyPath { get; set; }

        public Type EnvelopType { get; set; }
    }
}
