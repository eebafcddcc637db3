extern alias ApiServer;
using AngleSharp.Dom;
using ApiServer::ApiServer;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Nethereum.Hex.HexConvertors.Extensions;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Database;

namespace ZenmeLin.Tests;

/// <summary>Issue 12: a domain's allowlist at /manage/wrapped/whitelist/{label}, each test on a domain of its own.</summary>
public class AllowlistTests(ApiFactory api) : AppTestContext(api)
{
    private static readonly string AliceAddress = new Nethereum.Signer.EthECKey(TestWallets.Alice).GetPublicAddress();
    private static readonly string BobAddress = new Nethereum.Signer.EthECKey(TestWallets.Bob).GetPublicAddress();
    private static readonly TimeSpan SubmitWait = TimeSpan.FromSeconds(30);
    private static string Address(char c) => "0x" + new string(c, 40);

    private Store Store => api.Services.GetRequiredService<Store>();
    private IAuthenticatedApiClient Client => Services.GetRequiredService<IAuthenticatedApiClient>();

    /// <summary>A wrapped domain under the allowlist rules, owned by that address.</summary>
    private DomainRow NewDomain(string owner, WhitelistType type = WhitelistType.Undefined)
    {
        lock (Store.Sync)
        {
            var id = Store.NextId(Store.Domains);
            var domain = new DomainRow { Id = id, Label = $"allow{id}", TokenId = Store.LabelHash($"allow{id}"), Owner = owner, WhitelistType = type,
                RegistrationRules = api.Services.GetRequiredService<Chain>().Config.WhitelistRegistrationRules };
            Store.Domains.Add(domain);
            return domain;
        }
    }

    private IRenderedComponent<App> Open(DomainRow domain, string key)
    {
        var app = RenderApp($"/manage/wrapped/whitelist/{domain.Label}", key);
        app.WaitForAssertion(() => Assert.Contains($"{domain.Label}.eth Whitelist", app.Markup), Wait);
        return app;
    }

    private static IElement Button(IRenderedComponent<App> app, string text, IElement? within = null)
        => (within?.QuerySelectorAll("button") ?? app.FindAll("button")).Last(b => b.TextContent.Contains(text));

    private static void WaitFor(IRenderedComponent<App> app, string text, TimeSpan? wait = null)
        => app.WaitForAssertion(() => Assert.Contains(text, app.Markup), wait ?? Wait);

    private static bool Enabled(IElement button) => !button.HasAttribute("disabled");

    private static IElement Modal(IRenderedComponent<App> app, string title)
    {
        IElement? modal = null;
        app.WaitForAssertion(() => Assert.NotNull(modal = app.FindAll(".modal").LastOrDefault(m => m.TextContent.Contains(title))), Wait);
        return modal!;
    }

    private static void Upload(IRenderedComponent<App> app, string csv)
    {
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindComponents<InputFile>()), Wait);
        app.FindComponents<InputFile>().Last().UploadFiles(InputFileContent.CreateFromText(csv, "list.csv"));
    }

    private static void CreateEntry(IRenderedComponent<App> app, params string[] values)
    {
        Button(app, "Create").Click();
        var inputs = Modal(app, "Create Whitelist Entry").QuerySelectorAll("input");
        for (var i = 0; i < values.Length; i++) inputs[i].Input(values[i]);
        Button(app, "Submit", Modal(app, "Create Whitelist Entry")).Click();
    }

    private int Count<T>(List<T> rows, Func<T, int> domain, DomainRow d) { lock (Store.Sync) return rows.Count(r => domain(r) == d.Id); }

    [Fact]
    public void OwnerChoosesLabelsAndSwitchesBackOnlyAfterConfirming()
    {
        var domain = NewDomain(AliceAddress);
        var app = Open(domain, TestWallets.Alice);
        WaitFor(app, "Whitelist Type");

        app.FindAll("button").First(b => b.TextContent.Contains("Get Started")).Click(); // the cards are Labels, then Max Quantity
        WaitFor(app, "Each entry gives one address the right to mint one chosen label.");
        Assert.Equal(WhitelistType.Labelled, domain.WhitelistType);

        Button(app, "Change whitelist type").Click();
        WaitFor(app, "Switch whitelist type?");
        Button(app, "Cancel").Click();
        Assert.Equal(WhitelistType.Labelled, domain.WhitelistType);

        Button(app, "Change whitelist type").Click();
        WaitFor(app, "Switch whitelist type?");
        Button(app, "OK").Click();
        WaitFor(app, "Whitelist Type");
        Assert.Equal(WhitelistType.Undefined, domain.WhitelistType);
    }

    [Fact]
    public void LabelledListIsBuiltBySubmittedWithAPriceThenEditedAndReverted()
    {
        var domain = NewDomain(AliceAddress, WhitelistType.Labelled);
        var app = Open(domain, TestWallets.Alice);
        WaitFor(app, "Already Submitted.");

        CreateEntry(app, "carol", Address('c'));
        WaitFor(app, "Entry added.");
        CreateEntry(app, "bobby", BobAddress);
        WaitFor(app, "1 - 2 of 2 items");
        CreateEntry(app, "BOBBY", BobAddress.ToLowerInvariant());
        WaitFor(app, "A whitelist entry with this label and address already exists.");
        Button(app, "Cancel", Modal(app, "Create Whitelist Entry")).Click();

        Button(app, "Upload .csv").Click();
        Upload(app, "label,address\r\n" + string.Join("\r\n", "abdef".Select(c => $"{c}{c},{Address(c)}")) + "\r\n");
        WaitFor(app, "All of your 5 whitelist entries were uploaded successfully!");
        WaitFor(app, "1 - 7 of 7 items");
        Assert.True(Enabled(Button(app, "Submit Whitelist.")) && Enabled(Button(app, "Revert data to blockchain.")));

        Button(app, "Submit Whitelist.").Click();
        Modal(app, "Upload Whitelist").QuerySelector("input[type=number]")!.Change("0.03");
        Button(app, "Submit", Modal(app, "Upload Whitelist")).Click();
        WaitFor(app, "The whitelist has been successfully uploaded!", SubmitWait);
        WaitFor(app, "Already Submitted.");
        Assert.Equal(0.03m, domain.WhitelistMintPrice);
        Assert.Equal(1, domain.MaxMint);
        Assert.Equal(WhitelistType.Labelled, domain.FinalisedWhitelistType);
        // What the allowlist mint checks: a listed wallet's (address, label) leaf proves against the root on chain.
        var final = Store.FinalLabelledWhitelist.Where(e => e.TopLevelDomainId == domain.Id).Select(e => Merkle.LabelledLeaf(e.Address, e.Label)).ToList();
        var bobby = Merkle.LabelledLeaf(BobAddress, "bobby");
        Assert.Equal(7, final.Count);
        Assert.True(Merkle.Verify(Merkle.Proof(final, bobby)!, domain.MerkleRoot.HexToByteArray(), bobby));

        Button(app, "Edit", app.FindAll("tr").Single(r => r.TextContent.Contains("carol"))).Click();
        Modal(app, "Edit Whitelist Entry").QuerySelector("input")!.Input("caroline");
        Button(app, "Submit", Modal(app, "Edit Whitelist Entry")).Click();
        WaitFor(app, "Entry edited.");
        WaitFor(app, "Submit Whitelist.");
        Assert.True(Enabled(Button(app, "Revert data to blockchain.")));

        Button(app, "Revert data to blockchain.").Click();
        WaitFor(app, "The whitelist on the blockchain will be unaffected.");
        Button(app, "OK").Click();
        WaitFor(app, "Whitelist data reverted.");
        WaitFor(app, "Already Submitted.");
        Assert.Contains("carol", Store.LabelledWhitelist.Where(e => e.TopLevelDomainId == domain.Id).Select(e => e.Label));
        app.WaitForAssertion(() => Assert.DoesNotContain("caroline", app.Markup), Wait);
    }

    [Fact]
    public void MaxQuantityListFromCsvIsSubmittedWithItsMaximumPerAddress()
    {
        var domain = NewDomain(BobAddress, WhitelistType.MaxQuantity);
        var app = Open(domain, TestWallets.Bob);
        WaitFor(app, "Each address on the list can mint up to the set number");

        CreateEntry(app, AliceAddress);
        WaitFor(app, "1 - 1 of 1 items");
        Button(app, "Upload .csv").Click();
        Upload(app, $"address\n{Address('1')}\n{Address('2')}\n{AliceAddress.ToLowerInvariant()}\n");
        WaitFor(app, "of the total 3 entries parsed from your CSV file, 1 were duplicates");
        WaitFor(app, "1 - 3 of 3 items");

        Button(app, "Submit Whitelist.").Click();
        var numbers = Modal(app, "Upload Whitelist").QuerySelectorAll("input[type=number]");
        numbers[0].Change("3");
        Modal(app, "Upload Whitelist").QuerySelectorAll("input[type=number]")[1].Change("0.02");
        Button(app, "Submit", Modal(app, "Upload Whitelist")).Click();
        WaitFor(app, "The whitelist has been successfully uploaded!", SubmitWait);
        Assert.Equal(3, domain.MaxMint);
        Assert.Equal(0.02m, domain.WhitelistMintPrice);
        Assert.Equal(WhitelistType.MaxQuantity, domain.FinalisedWhitelistType);
        var leaves = Store.FinalMaxQuantityWhitelist.Where(e => e.TopLevelDomainId == domain.Id).Select(e => Merkle.MaxQuantityLeaf(e.Address)).ToList();
        var alice = Merkle.MaxQuantityLeaf(AliceAddress);
        Assert.True(Merkle.Verify(Merkle.Proof(leaves, alice)!, domain.MerkleRoot.HexToByteArray(), alice));
    }

    [Fact]
    public void CsvNeedsAHeaderAndEveryRowValidOrTheWholeFileIsRefused()
    {
        var domain = NewDomain(AliceAddress, WhitelistType.Labelled);
        var app = Open(domain, TestWallets.Alice);
        WaitFor(app, "Already Submitted.");
        Button(app, "Upload .csv").Click();

        // The first line is skipped whatever it holds, so a single row is only a header.
        Upload(app, $"aa,{Address('a')}\n");
        WaitFor(app, "Remember to include the header row.");
        Upload(app, $"label,address\naa,{Address('a')}\nbb,0x1234\ncc,{Address('c')}\n");
        WaitFor(app, "The address provided in row 3 is not a valid Ethereum address.");
        Upload(app, $"label,address\naa,{Address('a')},extra\n");
        WaitFor(app, "Row 2 appears to contain 3 columns, but 2 were expected.");
        Upload(app, $"label,address\naa,{Address('a')}\nb-b,{Address('b')}\n");
        WaitFor(app, "The label provided in row 3 contains invalid characters.");
        Upload(app, $"label,address\n ,{Address('a')}\n");
        WaitFor(app, "The label provided in row 2 is blank");
        Assert.Equal(0, Count(Store.LabelledWhitelist, e => e.TopLevelDomainId, domain));

        // Whitespace inside a label is dropped; blank lines are not rows.
        Upload(app, $"label,address\n\nBob Smith,{Address('b')}\n");
        WaitFor(app, "All of your 1 whitelist entries were uploaded successfully!");
        Assert.Equal("BobSmith", Store.LabelledWhitelist.Single(e => e.TopLevelDomainId == domain.Id).Label);
        Button(app, "Upload .csv").Click();
        Upload(app, $"label,address\nbobsmith,{Address('b')}\n");
        WaitFor(app, "every one of them appears to be a duplicate so no changes were made.");

        var quantity = NewDomain(AliceAddress, WhitelistType.MaxQuantity);
        var navigation = Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>();
        navigation.NavigateTo("/"); // a new page instance: the page loads its domain only once
        navigation.NavigateTo($"/manage/wrapped/whitelist/{quantity.Label}");
        WaitFor(app, "Each address on the list can mint up to the set number");
        Button(app, "Upload .csv").Click();
        Upload(app, $"address\n{Address('a')}\n{Address('b')},x\n");
        WaitFor(app, "The address provided in row 3 is not a valid Ethereum address.");
        Upload(app, $"{Address('a')}\n");
        WaitFor(app, "Remember to include the header row.");
        Assert.Equal(0, Count(Store.MaxQuantityWhitelist, e => e.TopLevelDomainId, quantity));
    }

    [Fact]
    public async Task DuplicatesAreSkippedAndRootsAndRevertFollowTheStoredList()
    {
        var labelled = NewDomain(AliceAddress, WhitelistType.Labelled);
        var quantity = NewDomain(AliceAddress, WhitelistType.MaxQuantity);
        RenderApp("/", TestWallets.Alice);

        Assert.True((await Client.AddLabelledWhitelistEntry(new() { TopLevelDomainId = labelled.Id, Label = "bob", Address = BobAddress })).Result > 0);
        Assert.Equal(0, (await Client.AddLabelledWhitelistEntry(new() { TopLevelDomainId = labelled.Id, Label = "Bob", Address = BobAddress.ToLowerInvariant() })).Result);
        // Another label for the same address, or the same label for another address, is a new entry; so is a row the file repeats once.
        Assert.Equal(2, (await Client.AddBulkLabelledWhitelistEntries(labelled.Id, [new() { Label = "bob2", Address = BobAddress }, new() { Label = "bob", Address = AliceAddress },
            new() { Label = "bob2", Address = BobAddress }, new() { Label = "bob", Address = BobAddress }])).Result);
        Assert.False((await Client.AddLabelledWhitelistEntry(new() { TopLevelDomainId = labelled.Id, Label = "b-b", Address = BobAddress })).Success);
        var bob2 = Store.LabelledWhitelist.Single(e => e.TopLevelDomainId == labelled.Id && e.Label == "bob2");
        var edit = await Client.EditLabelledWhitelistEntry(new() { Id = bob2.Id, TopLevelDomainId = labelled.Id, Label = "bob", Address = BobAddress });
        Assert.Equal("This whitelist entry already exists", edit.ErrorMessage);

        Assert.True((await Client.AddMaxQuantityWhitelistEntry(new() { TopLevelDomainId = quantity.Id, Address = BobAddress })).Result > 0);
        Assert.Equal(0, (await Client.AddMaxQuantityWhitelistEntry(new() { TopLevelDomainId = quantity.Id, Address = BobAddress.ToUpperInvariant().Replace("0X", "0x") })).Result);
        Assert.Equal(1, (await Client.AddBulkMaxQuantityWhitelistEntries(quantity.Id, [new() { Address = BobAddress }, new() { Address = AliceAddress }])).Result);

        // Nothing submitted yet: the chain holds the zero root, the stored list proposes its own; reverting empties it.
        var roots = (await Client.GetCurrentAndProposedMerkleRootForLabelledWhitelistEntries(labelled.Id)).Result;
        Assert.Equal("0x" + new string('0', 64), roots.CurrentMerkleRoot);
        Assert.Equal((await Client.GetMerkleRootForLabelledWhitelistEntries(labelled.Id)).Result, roots.ProposedMerkleRoot);
        Assert.False(roots.AreIdentical);
        Assert.True((await Client.RevertLabelledWhitelistData(labelled.Id)).Success);
        Assert.True((await Client.GetCurrentAndProposedMerkleRootForLabelledWhitelistEntries(labelled.Id)).Result.AreIdentical);
        Assert.Equal(2, Count(Store.MaxQuantityWhitelist, e => e.TopLevelDomainId, quantity));
        Assert.True((await Client.RemoveAllMaxQuantityWhitelistEntriesForTopLevelDomain(quantity.Id)).Success);
        Assert.Equal(0, Count(Store.MaxQuantityWhitelist, e => e.TopLevelDomainId, quantity));

        // The owner may put any root on chain; one that is not the stored list's leaves the finalised list as it was.
        var other = new byte[32];
        other[31] = 1;
        Assert.True((await Services.GetRequiredService<ITransactionHandler>().UpdateMintPriceMaxMintAndMerkleRoot(labelled.TokenId, 0.5m, other, 4)).Success);
        Assert.Equal(other.ToHex(true), labelled.MerkleRoot);
        Assert.Equal((0.5m, 4, WhitelistType.None), (labelled.WhitelistMintPrice, labelled.MaxMint, labelled.FinalisedWhitelistType));
        Assert.False((await Client.GetCurrentAndProposedMerkleRootForLabelledWhitelistEntries(labelled.Id)).Result.AreIdentical);
    }

    [Fact]
    public async Task OnlyTheOwnerChangesTheListsAndTheRootOnChain()
    {
        var domain = NewDomain(AliceAddress, WhitelistType.Labelled);
        lock (Store.Sync) Store.LabelledWhitelist.Add(new LabelledWhitelistEntry { Id = 9001, TopLevelDomainId = domain.Id, Label = "kept", Address = AliceAddress });
        RenderApp("/", TestWallets.Bob);
        var notOwner = $"{BobAddress} does not own {domain.Label}.eth";

        Assert.Equal(notOwner, (await Client.SetTopLevelDomainWhitelistType(domain.Id, WhitelistType.MaxQuantity)).ErrorMessage);
        Assert.Equal(notOwner, (await Client.AddLabelledWhitelistEntry(new() { TopLevelDomainId = domain.Id, Label = "bob", Address = BobAddress })).ErrorMessage);
        Assert.Equal(notOwner, (await Client.RemoveLabelledWhitelistEntry(9001)).ErrorMessage);
        Assert.Equal(notOwner, (await Client.RevertLabelledWhitelistData(domain.Id)).ErrorMessage);
        Assert.Equal(WhitelistType.Labelled, domain.WhitelistType);
        Assert.Equal(1, Count(Store.LabelledWhitelist, e => e.TopLevelDomainId, domain));

        var transactions = Services.GetRequiredService<ITransactionHandler>();
        var root = (await Client.GetMerkleRootForLabelledWhitelistEntries(domain.Id)).Result.HexToByteArray();
        var refused = await transactions.UpdateMintPriceMaxMintAndMerkleRoot(domain.TokenId, 1m, root, 1);
        Assert.False(refused.Success);
        Assert.Contains("does not own", refused.ErrorMessage);
        Assert.Equal("0x" + new string('0', 64), domain.MerkleRoot);
    }
}
