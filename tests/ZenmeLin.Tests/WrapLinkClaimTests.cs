/*
 * Exercises, end to end against the in-process API server, the flows for wrapping a .eth domain,
 * linking a domain to NFT collections and claiming subdomains under a linked domain. Each test
 * renders the app at a route with a test wallet, then clicks and fills the pages' controls. It
 * then reads the server's Store to confirm what the flow wrote. The extern alias reaches the
 * server's Store type, so tests can read its records directly and, in one case, seed them. UI
 * steps run through Act on the renderer's thread and are wrapped in WaitForAssertion wherever the
 * control may not have rendered yet.
 */
extern alias ApiServer;
using System.Security.Cryptography;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using ZenmeLin.BlazorWasm;
using ZenmeLin.Web3Lib;
using Store = ApiServer::ApiServer.Store;

namespace ZenmeLin.Tests;

/// <summary>Wrapping a domain (/wrap), linking one to NFT collections (/linked/link-ens) and claiming subdomains (/linked/claim).</summary>
public class WrapLinkClaimTests(ApiFactory api) : AppTestContext(api)
{
    private const string Azuki = "0xED5AF388653567Af2F388E6224dC7C4b3241C544";
    private const string Doodles = "0x8a90CAb2b38dba80c64b7734e58Ee1dB38B8992e";

    /// <summary>
    /// Resolved from the API host's services, so assertions read the server's records rather than
    /// anything the client rendered.
    /// </summary>
    private Store Store => api.Services.GetRequiredService<Store>();
    /// <summary>
    /// Chain settings from the same host supply the contract address, mapper and registration rules
    /// that the assertions compare against.
    /// </summary>
    private EthChainConfig Config => api.Services.GetRequiredService<EthChainConfig>();

    /// <summary>Finds and triggers on the renderer's thread, so no render slips in between.</summary>
    private static void Act(IRenderedComponent<App> app, Action act) => app.InvokeAsync(act).GetAwaiter().GetResult();

    [Fact]
    public void WrapApprovesOnceThenWrapsForSaleAtTheTypedPrice()
    {
        var app = RenderApp("/wrap", TestWallets.Alice);

        // Wrapping Act in WaitForAssertion retries the lookup until the button has rendered; while
        // it is missing the lookup throws and the wait tries again.
        app.WaitForAssertion(() => Act(app, () => Button(app, "Approve ENS").Click()), Wait);
        app.WaitForAssertion(() => Act(app, () => Button(app, "alicewonder.eth").Click()), Wait);
        // Approval is recorded per wallet in the store, and the check goes through
        // Store.SameAddress rather than plain string equality.
        Assert.Contains(Store.EnsApprovals, a => Store.SameAddress(a, AliceAddress));
        app.WaitForAssertion(() => Assert.Contains("Wrapping: alicewonder.eth", app.Markup), Wait);
        // The price box starts at the default shown here; overwriting it with 0.25 lets the stored
        // MintPrice prove that the typed value was used, not the default.
        app.WaitForAssertion(() => Assert.Contains("Ξ 0.01", app.Markup), Wait);
        Act(app, () => app.Find("#mint-price-box").Change("0.25"));
        Act(app, () => app.Find("form").Submit());

        app.WaitForAssertion(() => Assert.Contains("alicewonder.eth is wrapped!", app.Markup), Wait);
        var domain = Store.Domains.Single(d => d.Label == "alicewonder");
        // Expected tuple: owner Alice, mint price 0.25 as typed, royalty 5, and not withdrawn.
        Assert.Equal((AliceAddress, 0.25m, 5, false), (domain.Owner, domain.MintPrice, domain.Royalty, domain.Withdrawn));
        Assert.Equal(Config.DefaultRegistrationRules, domain.RegistrationRules, StringComparer.OrdinalIgnoreCase);
        // Wrapping hands the ENS name to the wrapping contract, so the name's owner becomes the
        // configured contract address.
        Assert.Equal(Config.ContractAddress, Store.FindEnsName("alicewonder.eth")!.Owner, StringComparer.OrdinalIgnoreCase);
        Assert.Contains("href=\"domains/alicewonder\"", app.Markup);
    }

    [Fact]
    public void WrapUnderTheAllowlistRulesSkipsTheApprovalOfAnApprovedWallet()
    {
        var app = RenderApp("/wrap", TestWallets.Bob);

        // No Approve ENS step is taken for Bob; the domain button is clicked directly, as the test
        // name expects for an approved wallet.
        app.WaitForAssertion(() => Act(app, () => Button(app, "bobbuilds.eth").Click()), Wait);
        app.WaitForAssertion(() => Assert.Equal(["Open", "Closed"], app.FindAll("#registration-method-group label").Select(l => l.TextContent)), Wait);
        // Index 1 picks Closed from the two options asserted above; this switches to the allowlist
        // rules and removes the mint price box.
        Act(app, () => app.FindAll("#registration-method-group input")[1].Change("on"));
        app.WaitForAssertion(() => Assert.Contains("You can configure the addresses in your whitelist after wrapping the domain.", app.Markup), Wait);
        Assert.Empty(app.FindAll("#mint-price-box"));
        Act(app, () => app.Find("form").Submit());

        app.WaitForAssertion(() => Assert.Contains("bobbuilds.eth is wrapped!", app.Markup), Wait);
        var domain = Store.Domains.Single(d => d.Label == "bobbuilds");
        Assert.Equal(Config.WhitelistRegistrationRules, domain.RegistrationRules, StringComparer.OrdinalIgnoreCase);
        // Closed registration stores the price as WhitelistMintPrice, 0.1, rather than the
        // MintPrice set in the open case.
        Assert.Equal((BobAddress, 0.1m), (domain.Owner, domain.WhitelistMintPrice));
        // Its allowlist page offers the owner the type selection: no type chosen yet.
        Go(app, "/manage/wrapped/whitelist/bobbuilds");
        Shows(app, "Whitelist Type");
    }

    [Fact]
    public void AWalletWithoutDomainsIsAskedForApprovalThenFindsNoDomainToChoose()
    {
        // A random hex string gives a wallet that the store holds nothing for, so the test expects
        // it to need approval and to own no domain.
        var app = RenderApp("/wrap", "0x" + RandomNumberGenerator.GetHexString(64));

        app.WaitForAssertion(() => Assert.Contains("Approve the ZenmeLin contract once", app.Markup), Wait);
        Act(app, () => Button(app, "Approve ENS").Click());

        app.WaitForAssertion(() => Assert.Contains("This wallet holds no .eth domain that can be chosen here.", app.Markup), Wait);
    }

    [Fact]
    public void LinkSetsTheMapperAsControllerThenMapsTwoCollections()
    {
        var app = RenderApp("/linked/link-ens", TestWallets.Alice);

        app.WaitForAssertion(() => Act(app, () => Button(app, "aliceclub.eth").Click()), Wait);
        app.WaitForAssertion(() => Act(app, () => Button(app, "Set Controller").Click()), Wait);
        app.WaitForAssertion(() => Assert.Contains("Configuring: aliceclub.eth", app.Markup), Wait);
        // Setting the controller makes the configured generic mapper the ENS name's controller
        // before the collection form appears.
        Assert.Equal(Config.GenericMapper, Store.FindEnsName("aliceclub.eth")!.Controller, StringComparer.OrdinalIgnoreCase);
        Act(app, () => app.FindAll("input.contract-address-box")[0].Change(Azuki));
        Act(app, () => app.FindAll("input.contract-address-box")[1].Change(Doodles));
        Act(app, () => app.Find("form").Submit());

        app.WaitForAssertion(() => Assert.Contains("Your domain is linked.", app.Markup), Wait);
        var linked = Store.LinkedDomainOf("aliceclub.eth")!;
        // The two addresses come back as named collections in the order they were entered;
        // NumericOnly stays false because its switch was never turned on.
        Assert.Equal(["Azuki", "Doodles"], linked.Contracts.Select(c => c.Name));
        Assert.False(linked.NumericOnly);
        Assert.Contains("href=\"linked/claim/aliceclub\"", app.Markup);

        Act(app, () => Button(app, "Manage Linked Domains").Click());
        app.WaitForAssertion(() => Assert.Contains("aliceclub.eth", app.Find("ul.list-group").TextContent), Wait);
        // The button navigates to /manage/offered, whose list also offers azukis.eth for claiming.
        Assert.EndsWith("/manage/offered", Services.GetRequiredService<NavigationManager>().Uri);
        Assert.Contains("href=\"linked/claim/azukis\"", app.Find("ul.list-group").InnerHtml);
    }

    [Fact]
    public void LinkSkipsASetControllerAndRefusesABadAddressAndNumericOnlyWithTwoContracts()
    {
        var app = RenderApp("/linked/link-ens", TestWallets.Alice);

        // azukis.eth already has the mapper as its controller.
        app.WaitForAssertion(() => Act(app, () => Button(app, "azukis.eth").Click()), Wait);
        app.WaitForAssertion(() => Assert.Contains("Configuring: azukis.eth", app.Markup), Wait);
        // 0x1234 is far shorter than an address, so submitting shows the validation error and
        // nothing is stored.
        Act(app, () => app.FindAll("input.contract-address-box")[0].Change("0x1234"));
        Act(app, () => app.Find("form").Submit());
        app.WaitForAssertion(() => Assert.Contains("Every contract must be a valid Ethereum address.", app.Markup), Wait);

        Act(app, () => app.FindAll("input.contract-address-box")[0].Change(Azuki));
        Act(app, () => app.Find("#numeric-only-switch").Change(true));
        app.WaitForAssertion(() => Assert.True(app.Find("#numeric-only-switch").HasAttribute("checked")), Wait);
        // Filling a second contract unchecks numeric-only and disables the switch, so numeric-only
        // can only be chosen with a single contract.
        app.WaitForAssertion(() => Act(app, () => app.FindAll("input.contract-address-box")[1].Change(Doodles)), Wait);
        app.WaitForAssertion(() => Assert.False(app.Find("#numeric-only-switch").HasAttribute("checked")), Wait);
        Assert.True(app.Find("#numeric-only-switch").HasAttribute("disabled"));
        // No valid submit took place, so azukis.eth keeps its single Azuki contract.
        Assert.Equal(["Azuki"], Store.LinkedDomainOf("azukis.eth")!.Contracts.Select(c => c.Name));
    }

    [Fact]
    public void TheClaimSelectionFindsADomainBySearchAndAnUnknownOneShowsTheErrorContent()
    {
        // Rendered without a wallet: browsing and searching linked domains is expected to work
        // unconnected.
        var app = RenderApp("/linked/claim");

        app.WaitForAssertion(() => Assert.Contains("punks.eth", app.Markup), Wait);
        // Search filters the listed linked domains by text: "azu" leaves only azukis.eth, whose
        // link is relative to the base URI.
        Act(app, () => app.Find("input[placeholder='Search...']").Input("azu"));
        app.WaitForAssertion(() => Assert.Equal(["azukis.eth"], app.FindAll("h4 a").Select(a => a.TextContent)), Wait);
        Assert.Equal("linked/claim/azukis", app.Find("h4 a").GetAttribute("href"));
        Act(app, () => app.Find("input[placeholder='Search...']").Input("nothing-like-it"));
        app.WaitForAssertion(() => Assert.Contains("No linked domain matches your search.", app.Markup), Wait);

        // A name with no linked domain behind it shows the page's error content rather than the
        // 404 page.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/linked/claim/nosuchname");
        app.WaitForAssertion(() => Assert.Contains("This linked domain could not be loaded.", app.Markup), Wait);
    }

    [Fact]
    public void ClaimingWithAnOwnedNftCreatesTheSubdomainForItsHolder()
    {
        var app = RenderApp("/linked/claim/azukis", TestWallets.Alice);
        // The count is read before claiming, so the later check confirms that exactly one
        // subdomain was added.
        var claimed = Store.LinkedDomainOf("azukis.eth")!.SubdomainCount;

        app.WaitForAssertion(() => Assert.Contains("Azuki #1", app.Markup), Wait);
        // Only NFTs that the wallet is expected to hold are offered: Azuki #1 is listed and #42 is
        // not.
        Assert.DoesNotContain("Azuki #42", app.Markup);
        Act(app, () => Button(app, "Select").Click());
        app.WaitForAssertion(() => Act(app, () => app.Find("input.form-control-lg").Input("wonderland")), Wait);
        app.WaitForAssertion(() => Assert.Contains("Claim wonderland.azukis.eth", app.Markup), Wait);
        // Submitting the form opens a confirmation, and its Claim button sends the claim.
        Act(app, () => app.Find("form").Submit());
        app.WaitForAssertion(() => Act(app, () => Button(app, "Claim").Click()), Wait);

        Shows(app, "wonderland.azukis.eth is yours!", Poll);
        var subdomain = Store.Subdomains.Single(s => s.FullDomain == "wonderland.azukis.eth");
        Assert.Equal(AliceAddress, subdomain.Owner);
        Assert.Equal(claimed + 1, Store.LinkedDomainOf("azukis.eth")!.SubdomainCount);

        // The claiming wallet's subdomains page lists it, with the default image.
        Go(app, "/manage/subdomains");
        // The new subdomain's card carries the default image string, matched exactly as it is
        // rendered.
        app.WaitForAssertion(() => Assert.Contains("https:...oQnr1D", app.FindAll(".card").Single(c => c.TextContent.Contains("wonderland.azukis.eth")).TextContent), Wait);
    }

    [Fact]
    public void ClaimingATakenLabelIsRefusedWithTheWindowsError()
    {
        // The seed is written under Store.Sync because the server's request handling uses the same
        // lists. The subdomain gets the next free id, and the name hash of its full name serves as
        // its token id.
        lock (Store.Sync) Store.Subdomains.Add(new() { Id = Store.NextId(Store.Subdomains), TokenId = Store.NameHash("taken.azukis.eth"), Label = "taken", FullDomain = "taken.azukis.eth", Owner = AliceAddress, TopLevelDomainId = 0 });
        var app = RenderApp("/linked/claim/azukis", TestWallets.Bob);

        app.WaitForAssertion(() => Act(app, () => Button(app, "Select").Click()), Wait);
        app.WaitForAssertion(() => Act(app, () => app.Find("input.form-control-lg").Input("taken")), Wait);
        app.WaitForAssertion(() => Assert.Contains("Claim taken.azukis.eth", app.Markup), Wait);
        Act(app, () => app.Find("form").Submit());
        app.WaitForAssertion(() => Act(app, () => Button(app, "Claim").Click()), Wait);

        // The server refuses the claim with its message, and ownership of the taken label stays
        // with Alice.
        app.WaitForAssertion(() => Assert.Contains("There was an error claiming your subdomain: taken.azukis.eth is taken", app.Markup), Wait);
        Assert.Equal(AliceAddress, Store.Subdomains.Single(s => s.FullDomain == "taken.azukis.eth").Owner);
    }

    [Fact]
    public void ANumericOnlyDomainTakesTheTokenIdAsLabel()
    {
        var app = RenderApp("/linked/claim/punks", TestWallets.Alice);

        app.WaitForAssertion(() => Act(app, () => Button(app, "Select").Click()), Wait);
        // On a numeric-only domain the label is the selected NFT's token id, 7804, so no label
        // input is rendered.
        app.WaitForAssertion(() => Assert.Contains("Claim 7804.punks.eth", app.Markup), Wait);
        Assert.Empty(app.FindAll("input.form-control-lg"));
        Act(app, () => app.Find("form").Submit());
        app.WaitForAssertion(() => Act(app, () => Button(app, "Claim").Click()), Wait);

        // Once the pending message shows, the store already holds 7804.punks.eth for Alice.
        app.WaitForAssertion(() => Assert.Contains("Your transaction is pending.", app.Markup), Wait);
        Assert.Equal(AliceAddress, Store.Subdomains.Single(s => s.FullDomain == "7804.punks.eth").Owner);
    }

    [Fact]
    public void AWalletHoldingNoEligibleNftSeesThePanesOwnState()
    {
        var app = RenderApp("/linked/claim/punks", TestWallets.Bob);

        // Bob holds none of the collections linked to punks.eth, so the claim pane shows its empty
        // state instead of an NFT list.
        app.WaitForAssertion(() => Assert.Contains("This wallet holds no NFT of the eligible collections.", app.Markup), Wait);
    }
}
