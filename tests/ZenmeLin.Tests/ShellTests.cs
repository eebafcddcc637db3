using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using ZenmeLin.BlazorWasm;

namespace ZenmeLin.Tests;

public class ShellTests(ApiFactory api) : AppTestContext(api)
{
    [Fact]
    public void HomeShowsMenuAndFooterCopyrightFromTheApi()
    {
        var app = Render<App>();

        app.WaitForAssertion(() => Assert.Contains("All rights reserved", app.Markup), TimeSpan.FromSeconds(10));
        Assert.Contains("href=\"/domains\"", app.Find("nav").OuterHtml);
        Assert.Contains("Browse Domains", app.Markup);
    }

    [Fact]
    public void UnknownRouteShowsThe404PageWithItsLinkHome()
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo("/no-such-page");
        var app = Render<App>();

        Assert.Contains("Page not found", app.Markup);
        Assert.Contains("Go back to Homepage", app.Markup);
    }
}
