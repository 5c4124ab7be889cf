/*
 * Authorization filter that returns a forbid result for callers whose EULA claim does not parse as
 * true, unless the action opts out. A flag on the action method wins over the flag on the filter
 * instance. An AllowAnonymous marker on the method or its controller skips the check.
 */
using RenraRa.AllaBex.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;

using System;
using System.Reflection;
using System.Security.Claims;

namespace RenraRa.AllaBex.Authentication.Authorization.CustomFilters
{
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
  public class RequireEulaAgreed : Attribute, IAuthorizationFilter, IOrderedFilter
  {
    /// <summary>
    /// int.MaxValue puts this filter after the other ordered authorization filters.
    /// </summary>
    public int Order => int.MaxValue;

    public RequireEulaAgreed() : this(true) { }

    public RequireEulaAgreed(bool requireAgreed)
    {
      RequireAgreed = requireAgreed;
    }

    public bool RequireAgreed { get; }

    public void OnAuthorization(AuthorizationFilterContext context)
    {
      // The cast requires a controller action, because the method and controller type are read
      // from ControllerActionDescriptor.
      var method = ((ControllerActionDescriptor)context.ActionDescriptor).MethodInfo;
      var methodAgreeAttribute = method.GetCustomAttribute<RequireEulaAgreed>();
      var requireAgreedClaim = methodAgreeAttribute?.RequireAgreed ?? RequireAgreed;
      if (!requireAgreedClaim)
        return;

      var methodAnonymousAttribute = method.GetCustomAttribute<AllowAnonymousAttribute>()
        ?? ((ControllerActionDescriptor)context.ActionDescriptor).ControllerTypeInfo.GetCustomAttribute<AllowAnonymousAttribute>();
      if (methodAnonymousAttribute != null)
        return;

      var eulaClaim = context.HttpContext.User.GetClaim("http://schemas.renrara.com/ws/2019/06/identity/claims/accepted-eula");
      // A missing claim, or a value other than a case-insensitive "true" or "false", leaves
      // eulaAccepted false, so the request is forbidden.
      bool.TryParse(eulaClaim, out var eulaAccepted);
      if (!eulaAccepted)
        context.Result = new ForbidResult();
    }
  }
}
