using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    /// <summary>
    /// Reads the forwarded client address (from the known proxies) before the rest of the pipeline runs.
    /// </summary>
    public class IPForwardingStartupFilter : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next)
        {
            return app =>
            {
                app.UseForwardedHeaders();
                next(app);
            };
        }
    }
}
