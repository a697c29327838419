// Stand-in for ASP.NET Core 6's minimal hosting (WebApplicationBuilder, WebApplication), which net48 lacks: it hands on to Kestrel 2.3's WebHost.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.Builder
{
    public class WebApplicationBuilder
    {
        public IServiceCollection Services { get; } = new ServiceCollection();

        public WebApplication Build() => new WebApplication(Services);
    }

    public class WebApplication : IApplicationBuilder
    {
        private readonly IWebHost host;
        private readonly List<Func<RequestDelegate, RequestDelegate>> middleware = new List<Func<RequestDelegate, RequestDelegate>>();
        private readonly List<KeyValuePair<string, RequestDelegate>> getRoutes = new List<KeyValuePair<string, RequestDelegate>>();

        internal WebApplication(IServiceCollection services)
        {
            host = new WebHostBuilder()
                .UseKestrel()
                .ConfigureServices(hostServices =>
                {
                    foreach (var service in services) hostServices.Add(service);
                    hostServices.AddRouting();
                })
                .Configure(hostApp =>
                {
                    foreach (var component in middleware) hostApp.Use(component);
                    var routes = new RouteBuilder(hostApp);
                    foreach (var route in getRoutes) routes.MapGet(route.Key, route.Value);
                    hostApp.UseRouter(routes.Build());
                })
                .Build();
            ApplicationServices = host.Services;
        }

        public static WebApplicationBuilder CreateBuilder() => new WebApplicationBuilder();

        public IServiceProvider ApplicationServices { get; set; }

        public IFeatureCollection ServerFeatures => host.ServerFeatures;

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public IApplicationBuilder Use(Func<RequestDelegate, RequestDelegate> component)
        {
            middleware.Add(component);
            return this;
        }

        public void MapGet(string pattern, RequestDelegate handler) => getRoutes.Add(new KeyValuePair<string, RequestDelegate>(pattern, handler));

        public void Run(string url)
        {
            ServerFeatures.Get<IServerAddressesFeature>().Addresses.Add(url);
            host.Run();
        }

        public Task StopAsync(CancellationToken cancellationToken = default) => host.StopAsync(cancellationToken);

        /// <summary>
        /// New and Build throw here, whereas ASP.NET Core's WebApplication supports them, so
        /// branching helpers such as UseWhen fail.
        /// </summary>
        IApplicationBuilder IApplicationBuilder.New() => throw new NotSupportedException();

        RequestDelegate IApplicationBuilder.Build() => throw new NotSupportedException();
    }
}
