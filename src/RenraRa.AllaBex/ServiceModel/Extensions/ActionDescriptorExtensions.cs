/*
 * Reads attributes from the action method behind a controller action descriptor; GetAttribute
 * simply takes the first match returned by GetAttributes.
 */
using System.Reflection;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Controllers;

namespace RenraRa.AllaBex.ServiceModel.Extensions
{
    public static class ActionDescriptorExtensions
    {
        /// <summary>
        /// Only controller actions are supported: any other descriptor makes the cast yield null
        /// and the MethodInfo access throw.
        /// </summary>
        public static IEnumerable<T> GetAttributes<T>(this ActionDescriptor action) 
            where T : Attribute =>
            (action as ControllerActionDescriptor)!.MethodInfo.GetCustomAttributes()
                .OfType<T>().ToArray();

        public static T? GetAttribute<T>(this ActionDescriptor action)
            where T : Attribute =>
            action.GetAttributes<T>().FirstOrDefault();
    }
}
