extern alias ApiServer;
using AngleSharp.Dom;
using Blazor_Web3Modal;
using Bunit;
using Fluxor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Net;
using ZenmeLin.BlazorWasm;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.Common.Enums;

namespace ZenmeLin.Tests;

/// <summary>The API and chain stand-in, running in process; each test class gets its own, seeded afresh.</summary>
public sealed class ApiFactory : WebApplicationFactory<ApiServer::Program>;

/// <summary>Private keys of the wallets seeded in stubs/ApiServer/seed.json.</summary>
public static class TestWallets
{
    public const string Admin = "0x584e0e2c5563fc396a97262730293a7f36cdc949110dd9809a90a008b7dd72ba";
    public const string Alice = "0x1b1009db31d6a2cd6b6cf9e5f42cc6bdb9f3a97d048f2121fa6d219bef87bb18";
    public const string Bob = "0xcd51fcb0df1d9003d715e6ed4a6db6cd4662af3b062b6cc66e8fc6422d1400c5";
}

/// <summary>
/// Renders the app's components with the app's own registrations, the API clients and the wallet talking to the
/// stand-in.
/// </summary>
public abstract class AppTestContext : BunitContext, IClassFixture<ApiFactory>
{
    /// <summary>The addresses of the <see cref="TestWallets"/> keys.</summary>
    protected const string AdminAddress = "0xcE2c1dc4AF925Be745050c7939688d91e75cc60D";
    protected const string AliceAddress = "0x3072E378eD0ccB8a4E330567c0FDfc36b006AC7f";
    protected const string BobAddress = "0x1f3810452383A8080744c7a3F48aB8B762d39a56";
    protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);
    /// <summary>Long enough for a window's 10 s poll to see its transaction.</summary>
    protected static readonly TimeSpan Poll = TimeSpan.FromSeconds(30);

    /// <summary>API methods (the route's last part) whose next call answers 500, once each.</summary>
    protected readonly FailOnce Failures = new();

    protected AppTestContext(ApiFactory api)
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        var configuration = new ConfigurationBuilder().AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).Build();
        Services.AddSingleton<IConfiguration>(configuration);
        Services.AddSingleton(api.CreateDefaultClient(Failures));
        Services.AddSingleton<IWebAssemblyHostEnvironment, TestHostEnvironment>();
        Services.AddAppServices(configuration);
    }

    protected IState<WalletState> Wallet => Services.GetRequiredService<IState<WalletState>>();

    /// <summary>
    /// The whole app (store, layouts, router) at that address; with a key, the stand-in wallet holding it is
    /// connected as the Connect button does, and the sign-in is awaited.
    /// </summary>
    protected IRenderedComponent<App> RenderApp(string url = "/", string? signInAs = null, AccessLevel expected = AccessLevel.Default)
    {
        if (signInAs != null)
            JSInterop.Setup<string?>("localStorage.getItem", "standin-wallet-key").SetResult(signInAs);
        Services.GetRequiredService<NavigationManager>().NavigateTo(url);
        var app = Render<App>();
        if (signInAs != null)
        {
            app.InvokeAsync(() => Services.GetRequiredService<IWeb3ModalInterop>().OpenModal());
            app.WaitForAssertion(() => Assert.True(Wallet.Value.AccessLevel.HasFlag(expected)), Wait);
        }
        return app;
    }

    /// <summary>Navigates the rendered app, as a link would.</summary>
    protected void Go(IRenderedComponent<App> app, string url)
        => app.InvokeAsync(() => Services.GetRequiredService<NavigationManager>().NavigateTo(url));

    /// <summary>The last .btn button (not a wizard's or tab strip's step), within the element if given, whose text is exactly that.</summary>
    protected static IElement Button(IRenderedComponent<App> app, string text, IElement? within = null)
        => (within?.QuerySelectorAll("button.btn") ?? app.FindAll("button.btn")).Last(b => b.TextContent.Trim() == text);

    /// <summary>The last open window, or the last one whose text holds the title.</summary>
    protected static IElement Modal(IRenderedComponent<App> app, string title = "") => app.FindAll(".modal").Last(m => m.TextContent.Contains(title));

    /// <summary>The first table row that holds the text.</summary>
    protected static IElement Row(IRenderedComponent<App> app, string text) => app.FindAll("tbody tr").First(r => r.TextContent.Contains(text));

    protected static void Shows(IRenderedComponent<App> app, string text, TimeSpan? wait = null)
        => app.WaitForAssertion(() => Assert.Contains(text, app.Markup), wait ?? Wait);

    protected sealed class FailOnce : DelegatingHandler
    {
        private readonly HashSet<string> _methods = new();

        public void Add(string method) { lock (_methods) _methods.Add(method); }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            lock (_methods)
                if (_methods.Remove(request.RequestUri!.Segments.Last()))
                    return Task.FromResult(new HttpResponseMessage(HttpStatusCode.InternalServerError));
            return base.SendAsync(request, cancellationToken);
        }
    }

    private sealed class TestHostEnvironment : IWebAssemblyHostEnvironment
    {
        public string Environment => "Test";
        public string BaseAddress => "http://localhost/";
    }
}
