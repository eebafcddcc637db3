extern alias ApiServer;
using Bunit;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using ZenmeLin.BlazorWasm;

namespace ZenmeLin.Tests;

/// <summary>The API and chain stand-in, running in process.</summary>
public sealed class ApiFactory : WebApplicationFactory<ApiServer::Program>;

/// <summary>
/// Renders the app's components with the app's own registrations, the API clients talking to the stand-in.
/// </summary>
public abstract class AppTestContext : BunitContext, IClassFixture<ApiFactory>
{
    protected AppTestContext(ApiFactory api)
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        var configuration = new ConfigurationBuilder().AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).Build();
        Services.AddSingleton<IConfiguration>(configuration);
        Services.AddSingleton(api.CreateClient());
        Services.AddSingleton<IWebAssemblyHostEnvironment, TestHostEnvironment>();
        Services.AddAppServices(configuration);
    }

    private sealed class TestHostEnvironment : IWebAssemblyHostEnvironment
    {
        public string Environment => "Test";
        public string BaseAddress => "http://localhost/";
    }
}
