/*
 * Builds HTML pages that describe a service: a status greeting and a table of its HTTP endpoints.
 * Explore finds every type in the base controller's assembly that derives from it and reads its
 * route and HTTP verb attributes by reflection. Each action becomes an APIDetails record holding a
 * client group, a verb, a route and a simplified signature. GET routes are also checked for
 * placeholders with no matching parameter. The records are sorted and rendered as one table
 * grouped by client.
 */
using RenraRa.AllaBex.Common.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RenraRa.AllaBex.Common.Util
{
	public static class APIUtil
	{
		/// <summary>
		/// Gets all web controllers.
		/// </summary>
		private static List<Type> GetAllWebControllers(Type baseController)
		{
			// IsAssignableFrom is also true for the base type itself and for abstract subclasses,
			// so these are returned too. GetApiDetails skips names that start with BaseController
			// or TableController.
			var assembly = baseController.Assembly;
			var list = assembly.GetTypes()
			.Select(t => new { t, ca = t.GetCustomAttribute<RouteAttribute>(false) })
			.Where(k => baseController.IsAssignableFrom(k.t))
			.Select(k => k.t).ToList();
			return list;
		}

		/// <summary>
		/// Status Response
		/// </summary>
		public static string Status(Type baseController)
		{
			// Takes the third dot-separated segment of the full type name, so
			// "A.B.OrderService.Controllers.BaseController" gives "OrderService". A name with
			// fewer than three segments throws IndexOutOfRangeException.
			var serviceName = baseController.FullName.Split('.')[2];
			// The version comes from the assembly whose code called Status, not from the
			// controller's assembly. ToString(3) keeps major.minor.build, such as "2.1.5", and a
			// missing version leaves only the label.
			var version = "<br>Version: " + Assembly.GetCallingAssembly().GetName().Version?.ToString(3);
			var style = "table { font-family: arial, sans-serif; border-collapse: collapse; width: 100%; }";
			style += "body{background-color : #3252c1; color : #000000; } ";
			style += ".info{color : #ffffff; margin: auto; width: 70%; padding: 10px; font-size: xx-large; font-weight: 600; } ";
			var content = $"<html><style>{style}</style>" +
				$"<body>" +
				$"<div class='info'>Hello , <br> {serviceName} is up and running &#129313;{version}</div>" +
				$"</body>" +
				$"</html>";

			return content;
		}

		private static string GetServiceName(Type baseController)
		{
			// The segment "OrderService" becomes "Order Service". Explore uses this as the table
			// heading and checks it for "External".
			var serviceName = baseController.FullName.Split('.')[2];
			return serviceName.Replace("Service", " Service");
		}

		/// <summary>
		/// Replaces Nullable`1 and Collections.Generic.List`1 in a parameter type name
		/// </summary>
		private static string ReplaceReflectionDataType(string prmType, string name)
		{
			// "System.Nullable`1[System.Int32]" loses the wrapper and brackets to become
			// "System.System.Int32?". The next line removes every "System." and leaves "Int32?".
			if (prmType.Contains("Nullable`1"))
			{
				prmType = prmType.Replace("Nullable`1", string.Empty).Replace("[", string.Empty).Replace("]", string.Empty) + "?";
			}
			// A parameter of type "System.Collections.Generic.List`1[System.String]" named names
			// becomes "List[String] names".
			prmType = prmType.Replace("System.", string.Empty).Replace("Collections.Generic.List`1", "List") + " " + name;
			return prmType;
		}
		private static string ReplaceMethodReturnType(string prmType)
		{
			// The generic Task form must be replaced first; otherwise the plain Task rule would
			// turn it into "async`1[...]". The angle brackets are HTML-escaped because the text is
			// placed in table cells.
			prmType = prmType.Replace("System.Threading.Tasks.Task`1[Microsoft.AspNetCore.Mvc.IActionResult]", "async Task&lt;IActionResult&gt;");
			prmType = prmType.Replace("System.Threading.Tasks.Task", "async");
			prmType = prmType.Replace("Microsoft.AspNetCore.Mvc.IActionResult", "IActionResult");
			return prmType;
		}

		/// <summary>
		/// Gets the API details.
		/// </summary>
		private static List<APIDetails> GetApiDetails(Type baseController, bool IsExternalApi)
		{
			var client = string.Empty;
			var route = string.Empty;
			var apis = new List<APIDetails>();

			var routeType = string.Empty;
			foreach (var type in GetAllWebControllers(baseController))
			{
				// These base types would otherwise be listed as controllers, since the controller
				// scan includes the base type.
				if (type.Name.StartsWith("BaseController") ||
					type.Name.StartsWith("TableController"))
				{
					continue;
				}
				// Only the exact RouteAttribute type counts here, so a controller whose only route
				// attribute is a subclass is skipped.
				var routeAttribute = type.GetCustomAttributes(false).Where(ca => ca.GetType() == typeof(RouteAttribute)).FirstOrDefault();
				if (routeAttribute == null)
				{
					continue;
				}
				route = (routeAttribute as RouteAttribute)?.Template;

				// The first matching rule decides the client. A type name containing
				// AdminPortalApi wins over the route prefixes, and those win over MyKeysProApi.
				if (type.FullName.Contains("AdminPortalApi"))
				{
					client = "Admin Portal";
				}
				else if (route.StartsWith("api/cp"))
				{
					client = "Customer Portal";
				}
				else if (route.StartsWith("api/sync"))
				{
					client = "Mobile";
				}
				else if (type.FullName.Contains("MyKeysProApi"))
				{
					client = "Customer Portal & Mobile";
				}
				else
				{
					client = IsExternalApi ? "External API" : "Web(Admin/Customer) & Mobile";
				}

				// A method qualifies if any attribute's type name contains "Route" or the
				// attribute is one of the five HTTP verb attributes. NonActionAttribute itself
				// never qualifies.
				var actionMethods = type.GetMethods().Where(m => m.GetCustomAttributes(false).Any(ca => ca.GetType() != typeof(NonActionAttribute) && (ca.GetType().ToString().Contains("Route") || ca.GetType() == typeof(RouteAttribute) || ca.GetType() == typeof(HttpGetAttribute) || ca.GetType() == typeof(HttpPostAttribute) || ca.GetType() == typeof(HttpDeleteAttribute) || ca.GetType() == typeof(HttpPutAttribute) || ca.GetType() == typeof(HttpPatchAttribute))));

				foreach (var actionMethod in actionMethods)
				{
					var attributes = actionMethod.GetCustomAttributes(false).Where(ca => ca.GetType() != typeof(NonActionAttribute)).Where(ca => ca.GetType().ToString().Contains("Route") || ca.GetType() == typeof(RouteAttribute) || ca.GetType() == typeof(HttpGetAttribute) || ca.GetType() == typeof(HttpPostAttribute) || ca.GetType() == typeof(HttpDeleteAttribute) || ca.GetType() == typeof(HttpPutAttribute) || ca.GetType() == typeof(HttpPatchAttribute))?.ToList();

					if (attributes == null || !attributes.Any())
					{
						continue;
					}

					string methodParams;
					var apiDetails = new APIDetails();
					apiDetails.ControllerName = type.Name;
					try
					{
						var prms = actionMethod.GetParameters().Select(p => new { Param = ReplaceReflectionDataType(p.ParameterType.ToString(), p.Name) }).ToList();

						methodParams = string.Empty;
						prms.ForEach(p =>
						{
							methodParams += p.Param + ",";
						});
						// Drops the trailing comma. When there are no parameters the string stays
						// empty.
						if (methodParams.Length > 1)
						{
							methodParams = methodParams.Remove(methodParams.Length - 1);
						}
						apiDetails.ParamDetails = ReplaceMethodReturnType(actionMethod.ToString());
						// The search starts at index 1 and cuts the reflected signature at its
						// parameter list. The simplified list is then appended, so "IActionResult
						// Get(Int32)" becomes "IActionResult Get(Int32 id)".
						var pos = apiDetails.ParamDetails.IndexOf("(", 1);
						apiDetails.ParamDetails = apiDetails.ParamDetails.Remove(pos) + "(" + methodParams + ")";

						// The else branch covers actions matched only by an attribute whose type
						// name contains "Route" without being RouteAttribute or a verb attribute.
						// Such actions are listed as GET under their method name.
						if (attributes.Any(ca => ca is RouteAttribute || ca is HttpGetAttribute || ca is HttpPostAttribute || ca is HttpDeleteAttribute || ca is HttpPutAttribute || ca is HttpPatchAttribute))
						{
							apiDetails.Client = client;
							routeType = string.Empty;

							if (attributes.Any(ca => ca is Microsoft.AspNetCore.Mvc.Routing.HttpMethodAttribute))
							{
								// Uses the first verb of the first HTTP method attribute, such as
								// "POST" for HttpPost.
								apiDetails.Http = (attributes.FirstOrDefault(ca => ca is Microsoft.AspNetCore.Mvc.Routing.HttpMethodAttribute) as Microsoft.AspNetCore.Mvc.Routing.HttpMethodAttribute).HttpMethods.FirstOrDefault();
							}
							else
							{
								apiDetails.Http = "GET";
							}

							string routePrefix = string.Empty;
							if (attributes.Any(ca => ca is RouteAttribute))
							{
								routeType = "Route";
							}
							// When an action has both Route and a verb attribute, this later check
							// wins, so the verb attribute's template is used.
							if (attributes.Any(ca => ca is HttpGetAttribute || ca is HttpPostAttribute || ca is HttpDeleteAttribute || ca is HttpPutAttribute || ca is HttpPatchAttribute))
							{
								routeType = "NonRoute";
							}

							if (routeType == "NonRoute")
							{
								routePrefix = (attributes.FirstOrDefault(ca => ca is Microsoft.AspNetCore.Mvc.Routing.HttpMethodAttribute) as Microsoft.AspNetCore.Mvc.Routing.HttpMethodAttribute).Template;
							}
							else if (routeType == "Route")
							{
								routePrefix = (attributes.FirstOrDefault(ca => ca is RouteAttribute) as RouteAttribute).Template;
							}

							// Controller route "api/cp/orders" with template "{id}" gives
							// "api/cp/orders/{id}". Without a template, the action name is
							// appended instead.
							if (!string.IsNullOrWhiteSpace(routePrefix))
							{
								apiDetails.Method = route + "/" + routePrefix;
							}
							else
							{
								apiDetails.Method = route + "/" + actionMethod.Name;
							}
						}
						else
						{
							apiDetails.Client = client;
							apiDetails.Http = "GET";
							apiDetails.Method = route + "/" + actionMethod.Name;
						}

						// Only GET routes are checked. For "api/x/{id}/{name}" against "(Int32
						// id)", "id" is found but "name" is not, so ParamMismatch is set. The test
						// is a substring match.
						if (apiDetails.Http.Equals("GET"))
						{
							string prmSection = string.Empty;
							string routeParamSection = string.Empty;
							pos = apiDetails.Method.IndexOf("{");
							if (pos > 0)
							{
								prmSection = apiDetails.Method.Substring(pos, apiDetails.Method.Length - pos);
							}
							pos = apiDetails.ParamDetails.IndexOf("(");
							if (pos > 0)
							{
								routeParamSection = apiDetails.ParamDetails.Substring(pos, apiDetails.ParamDetails.Length - pos);
							}
							// A length above 2 means the parameter list is more than an empty
							// "()".
							if (!string.IsNullOrEmpty(prmSection) && routeParamSection.Length > 2)
							{
								var routeParams = prmSection.Split("/").ToList();
								routeParams.ForEach(prm =>
								{
									if (!routeParamSection.Contains(prm.Replace("{", string.Empty).Replace("}", string.Empty)))
									{
										apiDetails.ParamMismatch = true;
									}
								});
							}
							else
							{
								apiDetails.ParamMismatch = false;
							}
						}

						apis.Add(apiDetails);
					}
					catch (Exception)
					{
						// If building the record throws, the partly filled record is still listed,
						// so the action stays visible in the table.
						apis.Add(apiDetails);
					}
				}
			}

			return apis;
		}

		/// <summary>
		/// Explore, List the details of respective service
		/// </summary>
		public static string Explore(Type baseController)
		{
			var htmlContent = string.Empty;
			var sectionBreak = string.Empty;
			var serviceName = GetServiceName(baseController);
			// Services whose spaced name contains "External" group their otherwise unclassified
			// controllers as External API.
			var data = GetApiDetails(baseController, serviceName.Contains("External"));
			var colspan = 5;
			var style = "table { border-collapse: collapse; width: 100%; }";
			style += "td, th { font-family: monospace; font-size: large; border: 1px solid #dddddd; text-align: left; padding: 8px; } ";
			style += ".section{background-color : #0054b2; color : #ffffff; text-align:center; font-weight : 600; } ";
			style += ".error-section{background-color : #DF401E; color : #ffffff;} ";
			style += ".hd-section{background-color : #1a2300; color : #ffffff; text-align:center; font-weight : 600;} ";
			style += ".post{background-color : #b2e1e7; color : #000000; } ";
			style += ".delete{background-color : #F5D294; color : #000000; } ";
			style += ".put{background-color : #D8D4CD; color : #000000; } ";
			style += ".patch{background-color : #D3972E; color : #000000; } ";
			htmlContent = $"<html><style>{style}</style>" +
							$"<body>" +
							$"<table>" +
							$"<tr class = 'hd-section'><th colspan='{colspan}' class = 'hd-section'>{serviceName}</th></tr>";

			// Sorting by Client first keeps each client's rows together. A header pair is
			// therefore written once for each client.
			data.OrderBy(data => data.Client).ThenBy(data => data.ControllerName).ThenBy(data => data.Http).ThenBy(data => data.Method)?.ToList().ForEach(data =>
			{
				if (string.IsNullOrWhiteSpace(sectionBreak) || sectionBreak != data.Client)
				{
					sectionBreak = data.Client;
					htmlContent += $"<tr class='section'><td class='section' colspan='{colspan}'>{data.Client}</td></tr>";
					htmlContent += $"<tr class='section'><td class='section'>Controller</td><td class='section'>HTTP</td><td class='section'>Route</td><td class='section'>Method/Param Details</td><td class='section'>Get Method Param Match</td></tr>";
				}

				// Non-GET rows use the lower-cased verb as their CSS class, which matches the
				// post, delete, put and patch styles. The match column stays empty, and return
				// moves on to the next record.
				if (!data.Http.Equals("GET"))
				{
					htmlContent += $"<tr class='{data.Http.ToLower()}'><td>{data.ControllerName}</td><td>{data.Http}</td><td>{data.Method}</td><td>{data.ParamDetails}</td><td></td></tr>";
					return;
				}

				if (!data.ParamMismatch)
				{
					htmlContent += $"<tr><td>{data.ControllerName}</td><td>{data.Http}</td><td>{data.Method}</td><td>{data.ParamDetails}</td><td>&#9989;</td></tr>";
				}
				else
				{
					// A mismatched GET row highlights its route and signature cells in red and
					// shows a cross mark.
					htmlContent += $"<tr><td>{data.ControllerName}</td><td>{data.Http}</td><td class='error-section'>{data.Method}</td><td class='error-section'>{data.ParamDetails}</td><td>&#10060;</td></tr>";
				}
			});
			htmlContent += $"</table></body></html>";
			return htmlContent;
		}
	}
}
