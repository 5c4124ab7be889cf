/*
 * Registers the service client infrastructure with dependency injection. The configure delegate
 * runs once, straight away, and that one options instance supplies the IOptions registration and
 * the endpoint map for the resolver. It also adds an MVC filter and a binding exclusion for
 * IServiceClient. When IP forwarding is enabled, it adds an interceptor, forwarded-header settings
 * built from KnownProxies, and a startup filter.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using RenraRa.AllaBex.ServiceModel.ServiceClient;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    public static class ServiceCollectionServiceClientExtensions
	{
        /// <summary>
        /// Registers a service client to the service collection.
        /// </summary>
        /// <param name="services">Available services.</param>
        /// <param name="configure">A delegate to configure the <see cref="ServiceClientOptions"/>.</param>
        public static IServiceCollection AddServiceClient(
            this IServiceCollection services, Action<ServiceClientOptions> configure)
		{
            // setup service client
            var options = new ServiceClientOptions();
            // IPForwardingEnabled and KnownProxies are read from this instance right after the
            // delegate returns, so the delegate decides which services get registered.
            configure.Invoke(options);
            // TryAdd keeps any IOptions<ServiceClientOptions> that is already registered, and in
            // that case the instance built here is not the one resolved.
            services.TryAddSingleton(Options.Create(options));
            services.TryAddSingleton<IEndpointResolver>(new EndpointResolver(options.Endpoints));
            services.TryAddSingleton<IHttpContextAccessor, HttpContextAccessor>();
            services.AddSingleton<HttpMessageHandler, SocketsHttpHandler>();
            services.AddSingleton<ServiceClientHandler>();
            services.AddTransient<IServiceClientFactory, ServiceClientFactory>();

            // api dispatcher 
            // propagates services to application controllers
            services.Configure<MvcOptions>(mvcOptions =>
            {
                mvcOptions.Filters.Add<ServiceClientInjector>();
                // This marks IServiceClient as not bindable, so MVC model binding does not try to
                // fill IServiceClient parameters or properties from the request.
                mvcOptions.ModelMetadataDetailsProviders.Add(new ExcludeBindingMetadataProvider(typeof(IServiceClient)));
            });

            // configure request interceptors
            if (options.IPForwardingEnabled)
            {
                services.AddSingleton<IRequestInterceptor, IPForwardingRequestInterceptor>();
                services.Configure<ForwardedHeadersOptions>(headerOptions =>
                {
                    // Null removes the cap on how many X-Forwarded-For entries are processed; the
                    // default cap is one.
                    headerOptions.ForwardLimit = null;
                    headerOptions.ForwardedHeaders = ForwardedHeaders.XForwardedFor;
                    foreach (var proxy in options.KnownProxies)
                    {
                        if (IPAddress.TryParse(proxy, out IPAddress? ip))
                        {
                            headerOptions.KnownProxies.Add(ip);
                        }
                    }
                        
                });
                services.AddTransient<IStartupFilter, IPForwardingStartupFilter>();
            }

            return services;
        }

        [Conditional("DEBUG")]
        private static void AddDebugInterceptor(this IServiceCollection services)
        {
            services.AddSingleton<IRequestInterceptor, DebugRequestInterceptor>();
        }
	}
}
