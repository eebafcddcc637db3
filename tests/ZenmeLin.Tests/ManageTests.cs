/*
 * Tests the wallet's management pages for wrapped domains and owned subdomains, using the seeded
 * ownership in the class summary. Helpers find a card by the first word of its title, a row by the
 * start of its header, and that row's value cell or action button. Open, Confirm and Submit drive
 * the modal. Loaded waits until every card has its full row count and Refresh is enabled again, so
 * each test starts from fully loaded data. A change test opens a row's window, confirms or
 * submits, then waits with Poll until the row shows the new value.
 */
using AngleSharp.Dom;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Nethereum.Signer;
using ZenmeLin.BlazorWasm;

namespace ZenmeLin.Tests;

/// <summary>
/// /manage/wrapped and /manage/subdomains: alice owns vitalikfans (allowlist), metaverse (locked), alicestudio and
/// alicegarden, 1.5 ETH of sale funds, and the subdomains king.apes.eth and alice.vitalikfans.eth; bob owns
/// pixelpets (allowlist) and banana.apes.eth, satoshi.vitalikfans.eth. Each window waits for one 10 s poll.
/// </summary>
public class ManageTests(ApiFactory api) : AppTestContext(api)
{
    private static IElement Card(IRenderedComponent<App> app, string name)
        => app.FindAll(".card").Single(c => c.QuerySelector(".card-title")!.TextContent.Trim().Split()[0] == name);

    private static IElement Row(IRenderedComponent<App> app, string card, string header)
        => Card(app, card).QuerySelectorAll("tr").Single(r => r.QuerySelector("th")!.TextContent.Trim().StartsWith(header));

    private static string Cell(IRenderedComponent<App> app, string card, string header) => Row(app, card, header).QuerySelector("td")!.TextContent.Trim();
    /// <summary>
    /// The action button sits in the row's right-aligned cell.
    /// </summary>
    private static IElement Button(IRenderedComponent<App> app, string card, string header) => Row(app, card, header).QuerySelector("td.text-end button")!;
    private static void Open(IRenderedComponent<App> app, string card, string header)
    {
        Button(app, card, header).Click();
        app.WaitForElement(".modal");
    }
    /// <summary>
    /// Presses the first modal-body button that is not Cancel, whatever its label.
    /// </summary>
    private static void Confirm(IRenderedComponent<App> app) => app.FindAll(".modal-body button").First(b => !b.TextContent.Contains("Cancel")).Click();
    private static void Submit(IRenderedComponent<App> app) => app.Find(".modal form").Submit();

    /// <summary>The page once loaded: every card with all its rows and the Refresh button enabled again.</summary>
    private IRenderedComponent<App> Loaded(string url, string key, int rows)
    {
        var app = RenderApp(url, key);
        app.WaitForAssertion(() =>
        {
            // Wrapped cards have 8 rows and subdomain cards have 3. Assert.All passes on an empty
            // list, so the next line also requires at least one card.
            Assert.All(app.FindAll(".card"), c => Assert.Equal(rows, c.QuerySelectorAll("tr").Length));
            Assert.NotEmpty(app.FindAll(".card"));
            // Refresh being enabled again shows the load has finished.
            Assert.False(app.FindAll("button").Single(b => b.TextContent.Trim() == "Refresh").HasAttribute("disabled"));
        }, Wait);
        return app;
    }

    private IRenderedComponent<App> Wrapped(string key = TestWallets.Alice) => Loaded("/manage/wrapped", key, 8);
    private IRenderedComponent<App> Subdomains(string key = TestWallets.Alice) => Loaded("/manage/subdomains", key, 3);

    [Fact]
    public void WrappedPageShowsTheWalletsWrappedDomainsWithTheirRulesAndFunds()
    {
        var app = Wrapped(TestWallets.Bob);

        // bob's pixelpets.eth and quietclub.eth are listed, his unwrapped oldnames.eth is not.
        Assert.Equal(new[] { "pixelpets.eth", "quietclub.eth" }, app.FindAll(".card .card-title a[href^='/domains/']").Select(a => a.TextContent));
        // Bob has no sale funds, so no withdraw button is rendered.
        Assert.Contains("Ξ 0.00", app.Find("#primary-funds").TextContent);
        Assert.Empty(app.FindAll("#primary-funds button"));
        Assert.Equal("Whitelist", Cell(app, "pixelpets.eth", "Registration Type"));
        Assert.Equal("Unlocked", Cell(app, "pixelpets.eth", "State"));
        // Addresses show their first six and last four characters around "...".
        Assert.Equal("0x1f38...9a56", Cell(app, "pixelpets.eth", "Address"));
        // An allowlist domain shows its allowlist price, read from the rules contract, not its open-flag price.
        Assert.Equal("Ξ 0.01", Cell(app, "pixelpets.eth", "Default Price"));
        Assert.Equal("5%", Cell(app, "pixelpets.eth", "Royalty"));
        // No default image is shown as "<unset>", and unwrapping this domain is shown as "Free".
        Assert.Equal("<unset>", Cell(app, "pixelpets.eth", "Default image"));
        Assert.Equal("Free", Cell(app, "pixelpets.eth", "Unwrap"));
    }

    [Fact]
    public void AWalletWithoutDomainsOrSubdomainsSeesTheNoResultsContent()
    {
        // Rendered directly rather than through Loaded, since a wallet with no cards never reaches
        // Loaded's row checks.
        var app = RenderApp("/manage/wrapped", EthECKey.GenerateKey().GetPrivateKey());

        app.WaitForAssertion(() => Assert.Contains("You have no wrapped domains yet.", app.Markup), Wait);
        app.WaitForAssertion(() => Assert.Contains("Ξ 0.00", app.Find("#primary-funds").TextContent), Wait);
        Go(app, "/manage/subdomains");
        app.WaitForAssertion(() => Assert.Contains("You own no subdomains yet.", app.Markup), Wait);
    }

    [Fact]
    public void WithdrawingTheSaleFundsBringsThemToZero()
    {
        var app = Wrapped();
        app.WaitForAssertion(() => Assert.Contains("Ξ 1.50", app.Find("#primary-funds").TextContent), Wait);

        app.Find("#primary-funds button").Click();

        // "View Transaction" shows the withdrawal was sent. The balance then reaches 0.00 after a
        // poll, and neither a button nor a link remains.
        app.WaitForAssertion(() => Assert.Contains("View Transaction", app.Find("#primary-funds").TextContent), Wait);
        app.WaitForAssertion(() => Assert.Contains("Ξ 0.00", app.Find("#primary-funds").TextContent), Poll);
        Assert.Empty(app.FindAll("#primary-funds button, #primary-funds a"));
    }

    [Fact]
    public void LockingADomainShowsItLockedAndDisablesUnwrap()
    {
        var app = Wrapped();

        Open(app, "vitalikfans.eth", "State");
        Confirm(app);

        // Once locked, both the State and Unwrap buttons are disabled.
        app.WaitForAssertion(() => Assert.Equal("Locked", Cell(app, "vitalikfans.eth", "State")), Poll);
        Assert.True(Button(app, "vitalikfans.eth", "State").HasAttribute("disabled"));
        Assert.True(Button(app, "vitalikfans.eth", "Unwrap").HasAttribute("disabled"));
    }

    [Fact]
    public void RedirectingADomainToAnotherAddressShowsItOnTheRow()
    {
        var app = Wrapped();

        Open(app, "alicestudio.eth", "Address");
        // Unchecking the box reveals the field for a different redirect address.
        app.WaitForElement(".modal input[type=checkbox]").Change(false);
        app.WaitForElement("#redirect-address-box").Change(BobAddress);
        Submit(app);

        app.WaitForAssertion(() => Assert.Equal("0x1f38...9a56", Cell(app, "alicestudio.eth", "Address")), Poll);
    }

    [Fact]
    public void ClosingTheSaleAndOpeningItAgainAtAPrice()
    {
        var app = Wrapped();

        Open(app, "alicestudio.eth", "For Sale");
        Confirm(app);
        app.WaitForAssertion(() =>
        {
            Assert.Equal("Closed", Cell(app, "alicestudio.eth", "For Sale"));
            // While the sale is closed, the price button is disabled.
            Assert.True(Button(app, "alicestudio.eth", "Default Price").HasAttribute("disabled"));
        }, Poll);

        Open(app, "alicestudio.eth", "For Sale");
        // Reopening a normal domain's sale asks for a price, here 0.04, which then shows as its
        // default price.
        app.WaitForElement("#mint-price-box").Change("0.04");
        Submit(app);

        app.WaitForAssertion(() =>
        {
            Assert.Equal("Open", Cell(app, "alicestudio.eth", "For Sale"));
            Assert.Equal("Ξ 0.04", Cell(app, "alicestudio.eth", "Default Price"));
        }, Poll);
    }

    [Fact]
    public void OpeningAnAllowlistDomainsSaleSetsItsOpenFlagPrice()
    {
        var app = Wrapped(TestWallets.Bob);
        Open(app, "pixelpets.eth", "For Sale");
        Confirm(app);
        app.WaitForAssertion(() => Assert.Equal("Closed", Cell(app, "pixelpets.eth", "For Sale")), Poll);

        Open(app, "pixelpets.eth", "For Sale");
        // An allowlist domain's window is titled "Open Sale" and is confirmed without a price box.
        Assert.Contains("Open Sale", app.Find(".modal-title").TextContent);
        Confirm(app);

        app.WaitForAssertion(() => Assert.Equal("Open", Cell(app, "pixelpets.eth", "For Sale")), Poll);
    }

    [Fact]
    public void SettingTheAllowlistPriceStartsFromItAndRefusesZero()
    {
        var app = Wrapped();
        app.WaitForAssertion(() => Assert.Equal("Ξ 0.02", Cell(app, "vitalikfans.eth", "Default Price")), Wait);

        Open(app, "vitalikfans.eth", "Default Price");
        // The price box starts from the current allowlist price of 0.02.
        Assert.Equal("0.02", app.Find("#mint-price-box").GetAttribute("value"));
        app.WaitForElement("#mint-price-box").Change("0");
        Submit(app);
        // A zero price is refused with the 0.01 minimum message.
        app.WaitForAssertion(() => Assert.Contains("The mint price must be a minimum of 0.01 Ethereum.", app.Find(".modal").TextContent), Wait);

        app.WaitForElement("#mint-price-box").Change("0.03");
        Submit(app);

        app.WaitForAssertion(() => Assert.Equal("Ξ 0.03", Cell(app, "vitalikfans.eth", "Default Price")), Poll);
    }

    [Fact]
    public void SettingTheRoyaltyRefusesOverTenPercentAndShowsTheNewOne()
    {
        var app = Wrapped();

        Open(app, "alicestudio.eth", "Royalty");
        app.WaitForElement(".modal input[type=range]").Change("15");
        Submit(app);
        // 15 is refused as outside 0 to 10 percent.
        app.WaitForAssertion(() => Assert.Contains("The royalty must be a value between 0% and 10%", app.Find(".modal").TextContent), Wait);

        app.WaitForElement(".modal input[type=range]").Change("8");
        // The first status check fails; the window goes on checking.
        Failures.Add("GetTokenInfos");
        Submit(app);

        // Despite the failed check, the window keeps checking until the row shows 8%.
        Shows(app, "There was an issue checking your transaction status", Poll);
        app.WaitForAssertion(() => Assert.Equal("8%", Cell(app, "alicestudio.eth", "Royalty")), Poll);
    }

    [Fact]
    public void SettingTheDefaultImageShowsItShortenedWithItsLink()
    {
        var app = Wrapped();

        Open(app, "alicestudio.eth", "Default image");
        app.WaitForElement("#default-image-uri-box").Change("ipfs://QmStudioImage0123456789");
        Submit(app);

        // Image URIs show their first six and last six characters around "...".
        app.WaitForAssertion(() => Assert.Equal("ipfs:/...456789", Cell(app, "alicestudio.eth", "Default image")), Poll);
        Assert.Equal("https://ipfs.io/ipfs/QmStudioImage0123456789", Row(app, "alicestudio.eth", "Default image").QuerySelector("td a")!.GetAttribute("href"));
    }

    [Fact]
    public void UnwrappingRemovesTheCard()
    {
        var app = Wrapped();

        Open(app, "alicegarden.eth", "Unwrap");
        Confirm(app);

        // The unwrapped domain's card is gone while her other domain's card stays.
        app.WaitForAssertion(() => Assert.DoesNotContain(app.FindAll(".card-title a"), a => a.TextContent == "alicegarden.eth"), Poll);
        Assert.Contains(app.FindAll(".card-title a"), a => a.TextContent == "alicestudio.eth");
    }

    [Fact]
    public void SubdomainsPageShowsTheWalletsSubdomainsWithNamesAndRecords()
    {
        var app = Subdomains(TestWallets.Bob);

        // Cards appear in this order, titled by the full subdomain name.
        Assert.Equal(new[] { "banana.apes.eth", "satoshi.vitalikfans.eth" }, app.FindAll(".card-title").Select(t => t.TextContent.Trim()));
        // One resolves to its owner through a redirect to itself, the other has no redirect.
        Assert.Equal("0x1f38...9a56", Cell(app, "banana.apes.eth", "Address"));
        Assert.Equal("0x1f38...9a56", Cell(app, "satoshi.vitalikfans.eth", "Address"));
        app.WaitForAssertion(() => Assert.Equal("Not Set", Cell(app, "satoshi.vitalikfans.eth", "Reverse Record")), Wait);
        // A subdomain without a primary name can be made one, so its button is enabled.
        Assert.False(Button(app, "satoshi.vitalikfans.eth", "Reverse Record").HasAttribute("disabled"));
        // Without an avatar or a default image of its domain, the default image.
        app.WaitForAssertion(() => Assert.Equal("https:...oQnr1D", Cell(app, "satoshi.vitalikfans.eth", "Image")), Wait);
    }

    [Fact]
    public void RedirectingASubdomainRefusesABadAddressThenShowsTheNewOne()
    {
        var app = Subdomains();

        Open(app, "king.apes.eth", "Address");
        app.WaitForElement(".modal input[type=checkbox]").Change(false);
        app.WaitForElement("#redirect-address-box").Change("0x12345");
        Submit(app);
        // "0x12345" is refused for being too short to be an address.
        app.WaitForAssertion(() => Assert.Contains("The address provided must be a valid Ethereum address (starting with 0x).", app.Find(".modal").TextContent), Wait);

        app.WaitForElement("#redirect-address-box").Change(BobAddress);
        Submit(app);

        app.WaitForAssertion(() => Assert.Equal("0x1f38...9a56", Cell(app, "king.apes.eth", "Address")), Poll);
        // Redirected elsewhere, it can no longer be the wallet's primary name.
        Assert.True(Button(app, "king.apes.eth", "Reverse Record").HasAttribute("disabled"));
    }

    [Fact]
    public void MakingASubdomainThePrimaryNameShowsItSetAndInTheHeader()
    {
        var app = Subdomains();
        // The header starts with the wallet's existing primary name.
        app.WaitForAssertion(() => Assert.Contains("alicewonder.eth", app.Find("nav").TextContent), Wait);

        Open(app, "alice.vitalikfans.eth", "Reverse Record");
        Confirm(app);

        app.WaitForAssertion(() => Assert.Equal("Set", Cell(app, "alice.vitalikfans.eth", "Reverse Record")), Poll);
        Assert.Contains("alice.vitalikfans.eth", app.Find("nav").TextContent);
        // Once set, the row shows "Set" and its Reverse Record button is disabled.
        Assert.True(Button(app, "alice.vitalikfans.eth", "Reverse Record").HasAttribute("disabled"));
    }

    [Fact]
    public void SettingASubdomainsImageShowsItOnTheRow()
    {
        var app = Subdomains();

        Open(app, "king.apes.eth", "Image");
        app.WaitForElement("#image-uri-box").Change("ipfs://QmKingAvatar0123456789");
        Submit(app);

        // The new image appears in the same shortened six-and-six form.
        app.WaitForAssertion(() => Assert.Equal("ipfs:/...456789", Cell(app, "king.apes.eth", "Image")), Poll);
    }
}
