/*
 * Tests the public domains grid and single-domain pages against the seeded domains in the class
 * summary. It covers paging, sorting and search, the page shown for each domain state, minting on
 * open and allowlist domains, and renewal. DomainPage renders a name and waits for "Registered
 * Subdomains". Press and TypeLabel run the form, and SignInAgainWhilePending re-dispatches the
 * wallet's access level while a mint is pending. Each flow asserts the modal and page text, then
 * the Store rows and balances the server updated.
 */
extern alias ApiServer;
using AngleSharp.Dom;
using Bunit;
using Fluxor;
using Microsoft.Extensions.DependencyInjection;
using Nethereum.Signer;
using Nethereum.Web3;
using ZenmeLin.BlazorWasm;
using ZenmeLin.BlazorWasm.Features.Stores.WalletActions;
using ZenmeLin.Common.Enums;
using Store = ApiServer::ApiServer.Store;

namespace ZenmeLin.Tests;

/// <summary>
/// /domains and /domains/{name}: apes (admin's, open sale 0.05), quietclub (not for sale), oldnames (withdrawn),
/// vitalikfans (alice's, labelled allowlist: alice "alice" (minted), bob "bob", admin "founder"; price 0.02) and
/// pixelpets (bob's, max quantity 3: alice, admin (all 3 used); price 0.01). Each mint waits for one 10 s poll.
/// </summary>
public class DomainsTests(ApiFactory api) : AppTestContext(api)
{
    private Store Store => api.Services.GetRequiredService<Store>();

    private IRenderedComponent<App> DomainPage(string name, string? key = null)
    {
        var app = RenderApp("/domains/" + name, key);
        app.WaitForAssertion(() => Assert.Contains("Registered Subdomains", app.Markup), Wait);
        return app;
    }

    /// <summary>
    /// Reads the trimmed first cell of each body row in main; in the grid that cell is the
    /// "label.eth" name.
    /// </summary>
    private static List<string> Rows(IRenderedComponent<App> app) => app.FindAll("main tbody tr").Select(r => r.QuerySelector("td")!.TextContent.Trim()).ToList();

    /// <summary>Clicks the button with that text inside the scope; a submit button submits its form.</summary>
    private static void Press(IRenderedComponent<App> app, string scope, string text)
    {
        // The find and click run on the renderer's dispatcher. A bUnit click on a submit button
        // does not raise the form's submit event, so submit buttons submit their closest form
        // instead.
        app.InvokeAsync(() =>
        {
            // StartsWith lets "Register" match "Register shop.". The first matching button in
            // document order is the one pressed.
            var button = app.FindAll(scope + " button").First(b => b.TextContent.Trim().StartsWith(text));
            if (button.GetAttribute("type") == "submit") button.Closest("form")!.Submit(); else button.Click();
        });
    }

    /// <summary>Dispatches the access level again, as a new sign-in does, while the window shows its pending mint.</summary>
    private void SignInAgainWhilePending(IRenderedComponent<App> app)
    {
        // Waits until the modal shows "View Transaction", meaning the mint was sent, then
        // dispatches SetAccessLevel with the current value. The tests then expect the pending mint
        // to complete anyway.
        app.WaitForAssertion(() => Assert.Contains("View Transaction", app.Find(".modal").TextContent), Wait);
        app.InvokeAsync(() => Services.GetRequiredService<IDispatcher>().Dispatch(new SetAccessLevel(Wallet.Value.AccessLevel)));
    }

    private static void TypeLabel(IRenderedComponent<App> app, string label)
    {
        app.WaitForElement("main form input", Wait).Input(label);
        // The submit button's text "Register {label}." confirms the typed label was taken up
        // before the button is pressed.
        app.WaitForAssertion(() => Assert.Contains($"Register {label}.", app.Find("main form button[type=submit]").TextContent), Wait);
    }

    [Fact]
    public void DomainsGridPagesSortsAndSearchesTheWrappedDomains()
    {
        // Non-withdrawn domains in Store order; the grid's first page is expected to show the
        // first 10 of them.
        var listed = Store.Domains.Where(d => !d.Withdrawn).ToList();
        var app = RenderApp("/domains");
        app.WaitForAssertion(() => Assert.Equal(listed.Take(10).Select(d => d.Label + ".eth"), Rows(app)), Wait);
        Assert.DoesNotContain("oldnames.eth", app.Markup);
        Assert.Contains("href=\"/domains/apes\"", app.Markup);

        app.Find("main select[aria-label='Page size']").Change("5");
        app.WaitForAssertion(() => Assert.Equal(5, Rows(app).Count), Wait);
        // With a page size of 5, page 2 holds the 6th to 10th listed domains.
        app.InvokeAsync(() => app.FindAll("main .page-link").First(b => b.TextContent == "2").Click());
        app.WaitForAssertion(() => Assert.Equal(listed.Skip(5).Take(5).Select(d => d.Label + ".eth"), Rows(app)), Wait);

        app.InvokeAsync(() => app.FindAll("main th").First(th => th.TextContent.Contains("Secondary Royalties")).Click());
        // Sorting by royalty keeps the grid on page 2. OrderBy is stable, so domains with equal
        // royalties keep their Store order in the expected sequence.
        app.WaitForAssertion(() => Assert.Equal(listed.OrderBy(d => d.Royalty).Skip(5).Take(5).Select(d => d.Label + ".eth"), Rows(app)), Wait);

        app.Find("main input[type=search]").Input("pet");
        // "pet" matches just pixelpets.
        app.WaitForAssertion(() => Assert.Equal(new[] { "pixelpets.eth" }, Rows(app)), Wait);
        Press(app, "main", "Reset Filters");
        // Reset Filters brings back the first 10 unsorted rows, so it also restores the page size
        // and first page.
        app.WaitForAssertion(() => Assert.Equal(listed.Take(10).Select(d => d.Label + ".eth"), Rows(app)), Wait);
    }

    [Fact]
    public void DomainPageShowsItsOwnerExpiryAndSubdomains()
    {
        var app = DomainPage("apes");

        app.WaitForAssertion(() => Assert.Contains("king.apes.eth", app.Markup), Wait);
        Assert.Contains("banana.apes.eth", app.Markup);
        // The owner's reverse record names them; the expiry is the ENS registration's.
        Assert.Contains("apes.eth", app.FindAll(".domain-card").Single(c => c.QuerySelector("h3")!.TextContent.Trim() == "Owner").TextContent);
        // The expiry is shown in dd-MMM-yyyy form.
        Assert.Contains("01-Jan-2028", app.Markup);
        Assert.Contains("Register Subdomain", app.Markup);

        // Another domain's page reuses the component.
        Go(app, "/domains/vitalikfans");
        Shows(app, "alice.vitalikfans.eth");
        Assert.DoesNotContain("king.apes.eth", app.Markup);
    }

    [Theory]
    [InlineData("no-such-name", "This domain could not be loaded.")]
    [InlineData("oldnames", "This domain has been unwrapped by its owner")]
    [InlineData("quietclub", "The subdomains of this domain are not for sale at the moment.")]
    public void DomainPageShowsTheContentOfItsState(string name, string content)
    {
        // Loaded without DomainPage, because these states may never render "Registered
        // Subdomains".
        var app = RenderApp("/domains/" + name);

        app.WaitForAssertion(() => Assert.Contains(content, app.Markup), Wait);
    }

    [Fact]
    public void AVisitorMintsAFreeLabelAndTheSameLabelIsThenUnavailable()
    {
        // The admin's sale funds before the mint; FirstOrDefault yields the value type's default
        // when the admin has no entry.
        var funds = Store.OwnerFunds.FirstOrDefault(f => Store.SameAddress(f.Key, AdminAddress)).Value;
        var app = DomainPage("apes", TestWallets.Alice);
        // Register stays disabled for an invalid label.
        app.WaitForElement("main form input", Wait).Input("Not Valid");
        app.WaitForAssertion(() => Assert.Contains("Use lowercase letters", app.Markup), Wait);
        Assert.True(app.Find("main form button[type=submit]").HasAttribute("disabled"));

        TypeLabel(app, "shop");
        Press(app, "main form", "Register");
        app.WaitForAssertion(() => Assert.Contains("This subdomain is available.", app.Find(".modal").TextContent), Wait);
        // The open sale price of 0.05 is shown in the window.
        Assert.Contains("Ξ 0.05", app.Find(".modal").TextContent);
        Press(app, ".modal", "Register");

        app.WaitForAssertion(() => Assert.Contains("The subdomain has been registered.", app.Markup), Poll);
        var minted = Store.Subdomains.Single(s => s.FullDomain == "shop.apes.eth");
        Assert.Equal(AliceAddress, minted.Owner);
        // The admin's funds grow by exactly 0.05 ETH converted to wei.
        Assert.Equal(funds + Web3.Convert.ToWei(0.05m), Store.OwnerFunds.Single(f => Store.SameAddress(f.Key, AdminAddress)).Value);
        Press(app, "main", "Refresh Data");
        // The subdomain table shows the new name after Refresh Data.
        app.WaitForAssertion(() => Assert.Contains("shop.apes.eth", app.Find("main table").TextContent), Wait);

        TypeLabel(app, "shop");
        Press(app, "main form", "Register");
        // The label just minted is now reported as taken.
        app.WaitForAssertion(() => Assert.Contains("This subdomain is taken.", app.Find(".modal").TextContent), Wait);
    }

    [Fact]
    public void TheOwnerOfAnAllowlistDomainMintsFreeToAnotherAddress()
    {
        var app = DomainPage("vitalikfans", TestWallets.Alice);
        TypeLabel(app, "gift");
        Press(app, "main form", "Register");
        // Alice owns vitalikfans, so her own mint is priced at 0.00.
        app.WaitForAssertion(() => Assert.Contains("Ξ 0.00", app.Find(".modal").TextContent), Wait);
        app.Find(".modal input").Input(BobAddress);
        // Both Input and Change are fired, so the address reaches the field whichever event it is
        // bound to.
        app.Find(".modal input").Change(BobAddress);
        Press(app, ".modal", "Register");
        SignInAgainWhilePending(app);

        app.WaitForAssertion(() => Assert.Contains("The subdomain has been registered.", app.Markup), Poll);
        Assert.Equal(BobAddress, Store.Subdomains.Single(s => s.FullDomain == "gift.vitalikfans.eth").Owner);
    }

    [Fact]
    public void AnyoneRenewsADomainByTheMinimumAndTheExpiryMoves()
    {
        var ens = Store.EnsNames.Single(e => e.Name == "gamers.eth");
        var before = ens.Expiry;
        var app = DomainPage("gamers", TestWallets.Bob);
        Press(app, "main", "Renew");
        // The renewal window starts at 28 days, whose fee is checked as 0.00015.
        app.WaitForAssertion(() => Assert.Equal("28", app.Find(".modal input[type=number]").GetAttribute("value")), Wait);
        Press(app, ".modal", "Check Price");
        app.WaitForAssertion(() => Assert.Contains("Extension Fee:", app.Find(".modal").TextContent), Wait);
        Assert.Contains("Ξ 0.00015", app.Find(".modal").TextContent);
        Press(app, ".modal", "Extend");

        app.WaitForAssertion(() => Assert.Contains("The domain has been extended.", app.Markup), Poll);
        // The stored expiry moves by exactly 28 × 86400 = 2,419,200 seconds.
        Assert.Equal(before + 28 * 86400, ens.Expiry);
        // The page shows the new expiry date in the same dd-MMM-yyyy form.
        app.WaitForAssertion(() => Assert.Contains(DateTimeOffset.FromUnixTimeSeconds(ens.Expiry).ToString("dd-MMM-yyyy"), app.Markup), Wait);
    }

    [Fact]
    public void AListedWalletMintsItsReservedLabelWhichThenShowsConsumed()
    {
        var app = DomainPage("vitalikfans", TestWallets.Bob);
        // Bob's one labelled spot is "bob", priced at 0.02.
        app.WaitForAssertion(() => Assert.Contains("You have 1 spots remaining on the whitelist!", app.Markup), Wait);
        Press(app, "main", "Register bob.vitalikfans.eth");
        app.WaitForAssertion(() => Assert.Contains("Ξ 0.02", app.Find(".modal").TextContent), Wait);
        Press(app, ".modal", "Register");

        app.WaitForAssertion(() => Assert.Contains("All of your whitelist spots have been consumed.", app.Markup), Poll);
        Assert.Equal(BobAddress, Store.Subdomains.Single(s => s.FullDomain == "bob.vitalikfans.eth").Owner);
        // The used label's option in the select is disabled once it has been consumed.
        app.WaitForAssertion(() => Assert.True(app.Find("#domain-select option[value=bob]").HasAttribute("disabled")), Wait);
    }

    [Fact]
    public void WhenTheLabelsCannotBeCheckedTheFirstIsStillSelectedToRegister()
    {
        // Adding "CheckEnsAvailableBulk" to Failures is how this test makes that availability
        // check fail.
        Failures.Add("CheckEnsAvailableBulk");
        var app = DomainPage("vitalikfans", TestWallets.Bob);

        Shows(app, "There was an issue checking the availability of your domains");
        // The warning is dispatched before the card leaves its loading state, so the button is awaited.
        app.WaitForAssertion(() => Assert.False(app.FindAll("main button").Single(b => b.TextContent.Contains("Register bob.vitalikfans.eth")).HasAttribute("disabled")), Wait);
    }

    [Fact]
    public void AMaxQuantityWalletMintsALabelOfItsChoiceAndItsCountDrops()
    {
        var app = DomainPage("pixelpets", TestWallets.Alice);
        // Alice starts with all 3 mints, and after one mint the count reads 2 of 3.
        app.WaitForAssertion(() => Assert.Contains("You have 3 remaining mints of 3 total.", app.Markup), Wait);
        TypeLabel(app, "mypet");
        Press(app, "main form", "Register");
        app.WaitForAssertion(() => Assert.Contains("Ξ 0.01", app.Find(".modal").TextContent), Wait);
        Press(app, ".modal", "Register");
        SignInAgainWhilePending(app);

        app.WaitForAssertion(() => Assert.Contains("The subdomain has been registered.", app.Markup), Poll);
        app.WaitForAssertion(() => Assert.Contains("You have 2 remaining mints of 3 total.", app.Markup), Poll);
        Assert.Equal(AliceAddress, Store.Subdomains.Single(s => s.FullDomain == "mypet.pixelpets.eth").Owner);
    }

    [Fact]
    public void AWalletNotOnTheListIsToldSo()
    {
        // A freshly generated key belongs to no allowlist.
        var app = DomainPage("vitalikfans", EthECKey.GenerateKey().GetPrivateKey());

        app.WaitForAssertion(() => Assert.Contains("Unfortunately, you aren't on the whitelist.", app.Markup), Wait);
        app.WaitForAssertion(() => Assert.Contains("Your wallet is not on this domain's allowlist.", app.Markup), Wait);
    }

    [Fact]
    public void AWalletWhoseMintsAreUsedUpIsToldSo()
    {
        // The admin's seeded allowance of 3 is already used.
        var app = DomainPage("pixelpets", TestWallets.Admin);
        app.WaitForAssertion(() => Assert.Contains("you have used up all 3 of your mints", app.Markup), Wait);
    }

    [Theory]
    [InlineData(WhitelistType.NotUploaded, "The owner has not uploaded this domain's allowlist yet.")]
    [InlineData(WhitelistType.Unknown, "This domain's allowlist was set outside this site")]
    public void AnAllowlistDomainWithoutAUsableListShowsWhy(WhitelistType type, string content)
    {
        var domain = Store.Domains.First(d => d.Label == "cryptoart");
        // Rules and finalised type are saved here and restored in finally, because the domain row
        // is shared with other tests.
        var (rules, finalised) = (domain.RegistrationRules, domain.FinalisedWhitelistType);
        (domain.RegistrationRules, domain.FinalisedWhitelistType) = ("0x1000000000000000000000000000000000000003", type);
        try
        {
            var app = DomainPage("cryptoart", TestWallets.Bob);
            app.WaitForAssertion(() => Assert.Contains(content, app.Markup), Wait);
        }
        finally { (domain.RegistrationRules, domain.FinalisedWhitelistType) = (rules, finalised); }
    }
}
