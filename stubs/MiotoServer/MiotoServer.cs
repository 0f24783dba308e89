// A stand-in for MiotoServer, the data-collection server that the settings pages talk to, which
// can't be had here. It serves the built client and keeps the config as JSON in the file that the
// setting ConfigPath names (config.json in the working folder by default). A missing file starts
// as a copy of sample-config.json.
public static class MiotoServer
{
    public static WebApplication Create(string[] args)
    {
        // Named, so that the static web assets are found when the tests start it in their process too.
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions() { Args = args, ApplicationName = "MiotoServer" });
        builder.WebHost.UseStaticWebAssets();
        var app = builder.Build();

        string path = app.Configuration["ConfigPath"] ?? "config.json";
        if (!File.Exists(path))
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "sample-config.json"), path);
        }
        app.MapGet("/api/config", () => Results.Text(File.ReadAllText(path), "application/json"));
        app.MapPost("/api/config", async (HttpRequest request) =>
        {
            using var reader = new StreamReader(request.Body);
            await File.WriteAllTextAsync(path, await reader.ReadToEndAsync());
        });

        app.MapStaticAssets();
        app.MapFallbackToFile("index.html");
        return app;
    }

    public static void Main(string[] args)
    {
        Create(args).Run();
    }
}
