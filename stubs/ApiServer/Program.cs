// Stand-in for the site's API server and the chain; it also serves the built app, so one command starts everything.
using ApiServer;

var builder = WebApplication.CreateBuilder(args);
// The app's files (its wwwroot and _framework) come from the referenced project's static web assets.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddSingleton(sp => Store.Load(sp.GetRequiredService<IWebHostEnvironment>()));
builder.Services.AddSingleton(sp => Chain.LoadConfig(sp.GetRequiredService<IWebHostEnvironment>()));
builder.Services.AddSingleton<Chain>();

var app = builder.Build();
app.UseBlazorFrameworkFiles();
app.UseStaticFiles();

app.MapPublicApi();
app.MapAuthenticatedApi();
app.MapAdminUsersApi();
app.MapAdminContentApi();
app.MapDomainsApi();
app.MapAllowlistApi();
app.MapManageApi();
app.MapWrapLinkApi();
app.MapUnknownApi();
app.MapChain();
app.MapFallbackToFile("index.html");

// Fail at start, not at the first request, on a bad seed or config.
app.Services.GetRequiredService<Chain>();
app.Run();

public partial class Program { }
