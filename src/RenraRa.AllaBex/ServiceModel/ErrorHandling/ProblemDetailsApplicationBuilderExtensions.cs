using Microsoft.AspNetCore.Builder;
using Hellang.Middleware.ProblemDetails;

namespace RenraRa.AllaBex.ServiceModel.ErrorHandling
{
    /// <summary>
    ///     <see cref="IApplicationBuilder"/> extensions for problem details
    /// </summary>
    public static class ProblemDetailsApplicationBuilderExtensions
    {
        /// <summary>
        ///     <para>
        ///         Adds the <see cref="ProblemDetailsMiddleware"/> to the request pipeline.
        ///     </para>
        /// </summary>
        /// <param name="app">
        ///     The application builder.
        /// </param>
        /// <returns>The application builder.</returns>
        public static IApplicationBuilder UseProblemDetails(this IApplicationBuilder app)
        {
            _ = app.UseMiddleware<ProblemDetailsMiddleware>();
            return app;
        }
    }
}
