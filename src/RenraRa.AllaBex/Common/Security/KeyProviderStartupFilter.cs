/*
 * While the application pipeline is built, copies the container's IKeyProvider into the static
 * property that the encryption extensions read, then hands off to the next startup step.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace RenraRa.AllaBex.Common.Security;

internal class KeyProviderStartupFilter : IStartupFilter
{
	public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next)
	{
		return app =>
		{
			EncryptionServiceExtensions.KeyProvider = app.ApplicationServices.GetRequiredService<IKeyProvider>();
			next(app);
		};
	}
}
