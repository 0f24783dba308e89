using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using MiotoBlazorCommon.Struct;
using System.Net.Http.Json;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiotoBlazorClient.Tests
{
    /// <summary>
    /// A bUnit context whose pages talk to the stand-in server, started once on a free loopback port
    /// with a fresh copy of the sample config. ConfigSingleton keeps one config for the whole run.
    /// </summary>
    public class ServerContext : BunitContext
    {
        static readonly Lazy<string> server = new Lazy<string>(() =>
        {
            var app = MiotoServer.Create(new[] { "--urls", "http://127.0.0.1:0", "--ConfigPath", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json") });
            app.StartAsync().GetAwaiter().GetResult();
            return app.Urls.First() + "/";
        });

        protected readonly TestNavigationManager Nav = new TestNavigationManager(server.Value);

        public ServerContext()
        {
            Services.AddSingleton<NavigationManager>(Nav);
            Services.AddSingleton(new HttpClient());
        }

        /// <summary>
        /// Clicks the button or link with the text, in the last table row holding rowText if one is given.
        /// </summary>
        protected static Task Press<T>(IRenderedComponent<T> cut, string text, string rowText = null) where T : IComponent
        {
            var scope = rowText == null ? cut.FindAll("button, a") : cut.FindAll("tr").Last(r => r.TextContent.Contains(rowText)).QuerySelectorAll("button");
            return scope.First(b => b.TextContent == text).ClickAsync(new MouseEventArgs());
        }

        /// <summary>
        /// The config as the server holds it now.
        /// </summary>
        protected static Task<Config> ServerConfig()
        {
            return new HttpClient().GetFromJsonAsync<Config>(server.Value + "api/config");
        }

        /// <summary>
        /// The config that ConfigSingleton keeps, which the pages change in place.
        /// </summary>
        protected async Task<Config> KeptConfig()
        {
            Config config = null;
            await ConfigSingleton.getInstance().getConfigAsync(Nav, c => config = c, false);
            return config;
        }
    }

    public class TestNavigationManager : NavigationManager
    {
        public TestNavigationManager(string baseUri)
        {
            Initialize(baseUri, baseUri);
        }

        protected override void NavigateToCore(string uri, bool forceLoad)
        {
            Uri = ToAbsoluteUri(uri).ToString();
        }
    }
}
