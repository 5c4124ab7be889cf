/*
 * Registers encryption in one of two ways: with a caller-supplied IKeyProvider factory, or with
 * keys given as Base64 strings in a dictionary. Both ways then add the encryption services and the
 * startup filter that publishes the key provider.
 */
using RenraRa.Security;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenraRa.AllaBex.Common.Security;

public static class ServiceCollectionEncryptionExtensions
{
	public static IServiceCollection AddEncryption(this IServiceCollection services, Func<IServiceProvider, IKeyProvider> keyProviderFactory)
		=> services.AddSingleton(keyProviderFactory).AddServices();

	public static IServiceCollection AddEncryption(this IServiceCollection services, Action<Dictionary<string, string>> setupKeys)
	{
		var keys = new Dictionary<string, string>();
		setupKeys(keys);
		// Each value is decoded from Base64, so "AQID" becomes the bytes 1, 2, 3. An invalid
		// string throws FormatException at registration rather than on first use.
		var keyBytes = keys.Select(k => (k.Key, Convert.FromBase64String(k.Value))).ToDictionary(k => k.Key, k => k.Item2);
		return services.AddSingleton<IKeyProvider>(new KeyProvider(keyBytes)).AddServices();
	}

	private static IServiceCollection AddServices(this IServiceCollection services)
		=> services.AddSingleton<IEncryptionService>(new EncryptionService()).AddTransient<IAsymmetricEncryptionService, AsymmetricEncryptionService>().AddTransient<IStartupFilter, KeyProviderStartupFilter>();

}
