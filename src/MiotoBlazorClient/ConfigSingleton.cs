using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using MiotoBlazorCommon.Struct;

namespace MiotoBlazorClient
{
    /// <summary>
    /// Keeps the one config of the client. The pages change it in place and send it back with update.
    /// The server is the one the pages were loaded from (NavigationManager.BaseUri).
    /// </summary>
    public class ConfigSingleton
    {
        private static readonly ConfigSingleton instance = new ConfigSingleton();
        private readonly HttpClient http = new HttpClient();
        private Config config;

        public static ConfigSingleton getInstance()
        {
            return instance;
        }

        /// <summary>
        /// Loads the config from the server unless it is kept already (or isReload asks for it again),
        /// then hands it to the callback.
        /// </summary>
        public async Task getConfigAsync(NavigationManager nav, Action<Config> callback, bool isReload)
        {
            if (config == null || isReload)
            {
                config = await http.GetFromJsonAsync<Config>(nav.BaseUri + "api/config");
            }
            callback(config);
        }

        /// <summary>
        /// Sends the kept config back to the server.
        /// </summary>
        public async Task update(NavigationManager nav)
        {
            var res = await http.PostAsJsonAsync(nav.BaseUri + "api/config", config);
            res.EnsureSuccessStatusCode();
        }
    }
}
