/*
 * Registers the in-memory cache, the HTTP context accessor, and singleton ICacheProvider and
 * IUserPreferencesProvider implementations so user preferences can be resolved.
 */
using RenraRa.AllaBex.Common.Cache;
using Microsoft.Extensions.DependencyInjection;

namespace RenraRa.AllaBex.Common.Preferences;

public static class ServiceProviderUserPreferencesExtensions
{
	public static IServiceCollection AddUserPreferences(this IServiceCollection services)
		=> services
		.AddMemoryCache()
		.AddHttpContextAccessor()
		.AddSingleton<ICacheProvider, CacheProvider>()
		.AddSingleton<IUserPreferencesProvider, UserPreferencesProvider>();
}
