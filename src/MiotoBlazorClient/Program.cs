/*
 * Starts the WebAssembly client, mounting App on #app and registering an HttpClient bound to the
 * host base address.
 */
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MiotoBlazorClient;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
await builder.Build().RunAsync();
