/*
 * Drives the whole app from its root with bUnit and checks the shared shell. It covers menu and
 * footer content fetched from the API, fetching content again after a failed fetch, the 404 page,
 * and wallet connect and disconnect with a stored access level. It also covers the access gate,
 * which steps an unconnected wallet through connecting and switching network before showing a
 * protected page. Each test renders through RenderApp from the AppTestContext base and polls with
 * WaitForAssertion, because content arrives asynchronously.
 */
using Bunit;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.Common.Enums;

namespace ZenmeLin.Tests;

public class ShellTests(ApiFactory api) : AppTestContext(api)
{
    [Fact]
    public void HomeShowsMenuAndFooterCopyrightFromTheApi()
    {
        var app = RenderApp();

        app.WaitForAssertion(() => Assert.Contains("All rights reserved", app.Markup), Wait);
        Assert.Contains("href=\"/domains\"", app.Find("nav").OuterHtml);
        Assert.Contains("Browse Domains", app.Markup);
    }

    [Fact]
    public void ContentWhoseFetchFailedIsFetchedWhenAskedForAgain()
    {
        var app = RenderApp();
        app.WaitForAssertion(() => Assert.Contains("All rights reserved", app.Markup), Wait);
        // From here on, the content fetch by keys is made to fail, so the skeleton rendered next
        // gets no text and the shell shows its notice about missing contents.
        Failures.Add("GetContentByKeys");

        var skeleton = Render<ContentSkeleton>(p => p.Add(s => s.Key, "DomainViewErrorLoading"));
        Shows(app, "There was an issue retrieving some contents for the page");
        Assert.DoesNotContain("This domain could not be loaded.", skeleton.Markup);

        // Rendering again asks for the same key once more; the assertion expects the text to
        // arrive this time, so the earlier failure does not leave the key permanently empty.
        skeleton.Render();
        skeleton.WaitForAssertion(() => Assert.Contains("This domain could not be loaded.", skeleton.Markup), Wait);
    }

    [Fact]
    public void UnknownRouteShowsThe404PageWithItsLinkHome()
    {
        var app = RenderApp("/no-such-page");

        Assert.Contains("Page not found", app.Markup);
        Assert.Contains("Go back to Homepage", app.Markup);
    }

    [Fact]
    public void ConnectSignsInWithTheStoredAccessLevelAndDisconnectClearsIt()
    {
        // The wallet starts connected with both Admin and SiteAdmin flags stored, so connecting
        // signs it in at that combined level.
        var app = RenderApp("/", TestWallets.Admin, AccessLevel.Admin | AccessLevel.SiteAdmin);

        app.WaitForAssertion(() => Assert.Contains("Wallet connected.", app.Markup), Wait);
        Assert.True(Wallet.Value.Signed);
        // The admin's reverse record names it in the header.
        app.WaitForAssertion(() => Assert.Contains("apes.eth", app.Find("nav").TextContent), Wait);

        app.FindAll("button").Single(b => b.TextContent.Contains("Disconnect")).Click();

        // Disconnecting turns the wallet off and resets its access level to None, which brings
        // back the header's connect button.
        app.WaitForAssertion(() => Assert.False(Wallet.Value.Enabled), Wait);
        Assert.Equal(AccessLevel.None, Wallet.Value.AccessLevel);
        Assert.Contains("Connect Wallet", app.Find("nav").TextContent);
    }

    [Fact]
    public void AccessLevelGateAsksToConnectThenToSwitchNetworkThenShowsItsContent()
    {
        // The stand-in wallet starts on another chain than the configured one.
        JSInterop.Setup<string?>("localStorage.getItem", "standin-wallet-chain").SetResult("1");
        var app = RenderApp("/manage/wrapped");
        // Before any wallet is connected, the gate shows its authentication prompt in place of the
        // wrapped-domains page.
        Assert.Contains("Authentication Required", app.Find("main").TextContent);

        app.FindAll("main button").First(b => b.TextContent.Contains("Connect Wallet")).Click();

        app.WaitForAssertion(() => Assert.Contains("Switch Network", app.Find("main").TextContent), Wait);
        app.FindAll("main button").First(b => b.TextContent.Contains("Switch to")).Click();

        app.WaitForAssertion(() => Assert.Contains("You have no wrapped domains yet.", app.Find("main").TextContent), Wait);
    }
}
