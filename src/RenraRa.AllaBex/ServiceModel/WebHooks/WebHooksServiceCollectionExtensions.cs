/*
 * Registers the webhook services as singletons, a "Signature" authentication scheme and an MVC
 * route convention. Options are read at registration time from a temporary service provider to
 * build the key store. That store is installed on the static EncryptionHelper and also registered
 * as IKeyStore, so those options must be configured before this call.
 */
using RenraRa.AllaBex.ServiceModel.WebHooks.Receivers;
using RenraRa.AllaBex.ServiceModel.WebHooks.Routing;
using RenraRa.AllaBex.ServiceModel.WebHooks.Security;
using RenraRa.AllaBex.ServiceModel.WebHooks.Storage;
using RenraRa.Security;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;

namespace RenraRa.AllaBex.ServiceModel.WebHooks;

public static class WebHooksServiceCollectionExtensions
{
	public static IServiceCollection AddWebHooks(this IServiceCollection services, Action<WebHookOptions> setupOptions = null)
	{
		if (setupOptions != null)
		{
			services.Configure(setupOptions);
		}
		services.Configure(delegate(KestrelServerOptions options)
		{
			options.AllowSynchronousIO = true;
		});
		services.Configure(delegate(IISServerOptions options)
		{
			options.AllowSynchronousIO = true;
		});
		// This separate provider sees only the registrations made so far and is not the one the
		// application resolves from.
		IServiceProvider serviceProvider = services.BuildServiceProvider();
		IOptions<WebHookOptions> webHookOptions = serviceProvider.GetRequiredService<IOptions<WebHookOptions>>();
		KeyStore keyStore = new KeyStore(webHookOptions);
		// A failure assigning the static key store is written to the console and registration
		// continues; a failure creating the store propagates.
		try
		{
			EncryptionHelper.KeyStore = keyStore;
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.ToString());
		}
		services.AddSingleton<IWebHookStore, WebHookStore>();
		services.AddSingleton<ISignatureAlgorithm, HmacSha256SignatureAlgorithm>();
		services.AddSingleton<IRequestSigner, RequestSigner>();
		services.AddSingleton<IAuthenticationValueProvider, SignatureAuthenticationValueProvider>();
		services.AddSingleton<IWebHookDispatcher, AzureQueueWebHookDispatcher>();
		services.AddSingleton<IWebHookSender, WebHookSender>();
		services.AddSingleton<ICredentialStore, CredentialStore>();
		services.AddSingleton<IMessageHistory, MessageHistory>();
		// Registers the same instance assigned to EncryptionHelper above.
		services.AddSingleton((IKeyStore)keyStore);
		services.AddSingleton((IEncryptionService)new EncryptionService());
		services.Configure(delegate(AuthenticationOptions o)
		{
			o.AddScheme<SignatureAuthenticationHandler>("Signature", "Signature");
		});
		services.Configure(delegate(MvcOptions o)
		{
			o.Conventions.Add(new WebHookRouteConvention());
		});
		services.AddSingleton<MkpWebHookEventNameResolver>();
		services.AddSingleton<XmlRootEventNameResolver>();
		return services;
	}
}
