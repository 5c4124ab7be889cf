using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RenraRa.AllaBex.MyKeysProTokenProvider;
using RenraRa.AllaBex.ServiceModel.ServiceClient;
using RenraRa.AllaBex.Stubs;

namespace RenraRa.AllaBex.Tests
{
    /// <summary>
    /// The stub server on a free 127.0.0.1 port, and services built the way App.ConfigureServices builds them,
    /// with the service client's endpoints pointing at the stub server and the sign-in stand-in.
    /// </summary>
    public sealed class StubServerFixture : IAsyncDisposable
    {
        public const string Token = "signed-in-user";

        private readonly WebApplication app;

        private StubServerFixture(WebApplication app)
        {
            this.app = app;
        }

        public string Url => app.Urls.First();

        /// <param name="args">Extra configuration of the stub server, e.g. "--Gulliver:PackageFolder=..." or "--urls=...".</param>
        public static async Task<StubServerFixture> StartAsync(params string[] args)
        {
            var app = StubServer.Build(args.Prepend("--urls=http://127.0.0.1:0").ToArray());
            await app.StartAsync();
            return new StubServerFixture(app);
        }

        /// <param name="endpoints">Endpoint names (ServiceClient:Endpoints:name) that point at the stub server.</param>
        /// <param name="register">The registrations of the services under test.</param>
        public ServiceProvider BuildServices(IEnumerable<string> endpoints, Action<IServiceCollection, IConfiguration> register)
        {
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(endpoints.Select(name => KeyValuePair.Create($"ServiceClient:Endpoints:{name}", Url)))
                .Build();

            var services = new ServiceCollection();
            services.AddSingleton<IConfiguration>(configuration);
            services.AddLogging();
            services.AddSingleton<ITokenProvider>(new SignInTokenProvider(Token));
            services.AddServiceClient(options => configuration.Bind("ServiceClient", options));
            register(services, configuration);
            return services.BuildServiceProvider();
        }

        public async ValueTask DisposeAsync()
        {
            await app.DisposeAsync();
        }
    }
}
