/*
 * Tests the allowlist management page against the API server's shared Store, with each test
 * building its own wrapped domain so no test sees another's rows. A test creates the domain under
 * Store.Sync and renders the app at that domain's page, signed in as the owner. It then drives the
 * page through bUnit: buttons, modal forms and InputFile uploads. Each step waits for a message
 * before the next, and the test ends by asserting both the markup and the Store rows the server
 * wrote. NewDomain and Count take the same lock as the server-side lists they read or add to.
 */
extern alias ApiServer;
using AngleSharp.Dom;
using ApiServer::ApiServer;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using ZenmeLin.BlazorWasm;
using ZenmeLin.Common.Enums;

namespace ZenmeLin.Tests;

/// <summary>Issue 12: a domain's allowlist at /manage/wrapped/whitelist/{label}, each test on a domain of its own.</summary>
public class AllowlistTests(ApiFactory api) : AppTestContext(api)
{
    /// <summary>
    /// Repeats one character 40 times after "0x", giving a 42-character address-shaped string. For
    /// example, 'c' gives "0x" followed by forty 'c's, so each character yields a distinct,
    /// valid-looking address.
    /// </summary>
    private static string Address(char c) => "0x" + new string(c, 40);

    /// <summary>
    /// Resolved from the API server's container on every use, so the test reads and writes the same
    /// instance the server uses.
    /// </summary>
    private Store Store => api.Services.GetRequiredService<Store>();

    /// <summary>A wrapped domain under the allowlist rules, owned by that address.</summary>
    private DomainRow NewDomain(string owner, WhitelistType type = WhitelistType.Undefined)
    {
        // Adding under Store.Sync keeps NextId and the Add together, so two domains never get the
        // same id.
        lock (Store.Sync)
        {
            // The label is derived from the fresh id, such as "allow42", so every test gets its
            // own page URL. TokenId is hashed from that same label.
            var id = Store.NextId(Store.Domains);
            // Copying the chain config's allowlist rules address into RegistrationRules is what
            // puts the domain under the allowlist rules.
            var domain = new DomainRow { Id = id, Label = $"allow{id}", TokenId = Store.LabelHash($"allow{id}"), Owner = owner, WhitelistType = type,
                RegistrationRules = api.Services.GetRequiredService<Chain>().Config.WhitelistRegistrationRules };
            Store.Domains.Add(domain);
            return domain;
        }
    }

    /// <summary>
    /// Waits for the "{label}.eth Whitelist" heading. That heading proves the page has loaded this
    /// domain rather than still showing a previous one.
    /// </summary>
    private IRenderedComponent<App> Open(DomainRow domain, string key)
    {
        var app = RenderApp($"/manage/wrapped/whitelist/{domain.Label}", key);
        app.WaitForAssertion(() => Assert.Contains($"{domain.Label}.eth Whitelist", app.Markup), Wait);
        return app;
    }

    /// <summary>
    /// A button counts as enabled whenever it lacks the disabled attribute.
    /// </summary>
    private static bool Enabled(IElement button) => !button.HasAttribute("disabled");

    private static void Upload(IRenderedComponent<App> app, string csv)
    {
        // Waits until at least one InputFile exists. If several are rendered, the last one in the
        // markup receives the file.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindComponents<InputFile>()), Wait);
        app.FindComponents<InputFile>().Last().UploadFiles(InputFileContent.CreateFromText(csv, "list.csv"));
    }

    /// <summary>
    /// Fills the Create modal's inputs in document order. A labelled list passes a label then an
    /// address, while a max-quantity list passes just the address.
    /// </summary>
    private static void CreateEntry(IRenderedComponent<App> app, params string[] values)
    {
        Button(app, "Create").Click();
        app.WaitForAssertion(() => Modal(app, "Create Whitelist Entry"), Wait);
        var inputs = Modal(app, "Create Whitelist Entry").QuerySelectorAll("input");
        for (var i = 0; i < values.Length; i++) inputs[i].Input(values[i]);
        Button(app, "Submit", Modal(app, "Create Whitelist Entry")).Click();
    }

    /// <summary>
    /// Counts, under the lock, the rows whose domain id, read through the given selector, equals
    /// this domain's Id.
    /// </summary>
    private int Count<T>(List<T> rows, Func<T, int> domain, DomainRow d) { lock (Store.Sync) return rows.Count(r => domain(r) == d.Id); }

    [Fact]
    public void OwnerChoosesLabelsAndSwitchesBackOnlyAfterConfirming()
    {
        // This domain starts as Undefined, so its page offers the type cards with "Get Started".
        var domain = NewDomain(AliceAddress);
        // Coming from another domain's allowlist page, which the page's component is reused for.
        var app = Open(NewDomain(AliceAddress, WhitelistType.Labelled), TestWallets.Alice);
        // The Labelled domain's text is seen first, so reaching "Get Started" after Go proves the
        // page dropped the previous domain's state.
        Shows(app, "Each entry gives one address the right to mint one chosen label.");
        Go(app, $"/manage/wrapped/whitelist/{domain.Label}");
        Shows(app, "Get Started");

        app.FindAll("button").First(b => b.TextContent.Contains("Get Started")).Click(); // the cards are Labels, then Max Quantity
        Shows(app, "Each entry gives one address the right to mint one chosen label.");
        // The choice is written straight onto this DomainRow instance, so the test sees it without
        // reloading from the Store.
        Assert.Equal(WhitelistType.Labelled, domain.WhitelistType);

        Button(app, "Change whitelist type").Click();
        Shows(app, "Switch whitelist type?");
        Button(app, "Cancel").Click();
        // Cancelling the confirmation leaves the type as it was.
        Assert.Equal(WhitelistType.Labelled, domain.WhitelistType);

        Button(app, "Change whitelist type").Click();
        Shows(app, "Switch whitelist type?");
        Button(app, "OK").Click();
        Shows(app, "Whitelist Type");
        // Confirming resets the type to Undefined, and the page returns to the type chooser.
        Assert.Equal(WhitelistType.Undefined, domain.WhitelistType);
    }

    [Fact]
    public void LabelledListIsBuiltBySubmittedWithAPriceThenEditedAndReverted()
    {
        var domain = NewDomain(AliceAddress, WhitelistType.Labelled);
        var app = Open(domain, TestWallets.Alice);
        // "Already Submitted." appears here, after the submission and after the revert, so it
        // marks a working list with no pending changes.
        Shows(app, "Already Submitted.");

        CreateEntry(app, "carol", Address('c'));
        Shows(app, "Entry added.");
        CreateEntry(app, "bobby", BobAddress);
        Shows(app, "1 - 2 of 2 items");
        // Refused although the label differs in case and the address is lowercased, so duplicates
        // are matched ignoring case on both parts.
        CreateEntry(app, "BOBBY", BobAddress.ToLowerInvariant());
        Shows(app, "A whitelist entry with this label and address already exists.");
        // A refused entry leaves the modal open, so it is closed explicitly.
        Button(app, "Cancel", Modal(app, "Create Whitelist Entry")).Click();

        Button(app, "Upload .csv").Click();
        // Header plus five CRLF rows, aa,bb,dd,ee,ff, each with its own repeated-character
        // address. Added to the two entries already present, this gives the expected total of 7.
        Upload(app, "label,address\r\n" + string.Join("\r\n", "abdef".Select(c => $"{c}{c},{Address(c)}")) + "\r\n");
        Shows(app, "All of your 5 whitelist entries were uploaded successfully!");
        Shows(app, "1 - 7 of 7 items");
        // Both buttons turn on once the working list differs from what was submitted.
        app.WaitForAssertion(() => Assert.True(Enabled(Button(app, "Submit Whitelist.")) && Enabled(Button(app, "Revert data to blockchain."))), Wait);

        Button(app, "Submit Whitelist.").Click();
        app.WaitForAssertion(() => Modal(app, "Upload Whitelist"), Wait);
        // A labelled list's upload window asks just for a price. The single number input gets
        // 0.03, which is later read back as WhitelistMintPrice, with MaxMint fixed at 1.
        Modal(app, "Upload Whitelist").QuerySelector("input[type=number]")!.Change("0.03");
        Button(app, "Submit", Modal(app, "Upload Whitelist")).Click();
        // Poll is the longer wait, used wherever the outcome arrives only after the transaction
        // status is checked.
        Shows(app, "The whitelist has been successfully uploaded!", Poll);
        Shows(app, "Already Submitted.");
        Assert.Equal(0.03m, domain.WhitelistMintPrice);
        Assert.Equal(1, domain.MaxMint);
        Assert.Equal(WhitelistType.Labelled, domain.FinalisedWhitelistType);
        // All 7 working entries are copied into the final list for this domain.
        Assert.Equal(7, Count(Store.FinalLabelledWhitelist, e => e.TopLevelDomainId, domain));

        Button(app, "Edit", Row(app, "carol")).Click();
        app.WaitForAssertion(() => Modal(app, "Edit Whitelist Entry"), Wait);
        Modal(app, "Edit Whitelist Entry").QuerySelector("input")!.Input("caroline");
        Button(app, "Submit", Modal(app, "Edit Whitelist Entry")).Click();
        Shows(app, "Entry edited.");
        Shows(app, "Submit Whitelist.");
        // Editing makes the list differ again, so Submit reappears and Revert is enabled.
        Assert.True(Enabled(Button(app, "Revert data to blockchain.")));

        Button(app, "Revert data to blockchain.").Click();
        Shows(app, "The whitelist on the blockchain will be unaffected.");
        Button(app, "OK").Click();
        Shows(app, "Whitelist data reverted.");
        Shows(app, "Already Submitted.");
        // Reverting restores the submitted entries: "carol" is back in the working list and
        // "caroline" disappears from the page.
        Assert.Contains("carol", Store.LabelledWhitelist.Where(e => e.TopLevelDomainId == domain.Id).Select(e => e.Label));
        app.WaitForAssertion(() => Assert.DoesNotContain("caroline", app.Markup), Wait);
    }

    [Fact]
    public void MaxQuantityListFromCsvIsSubmittedWithItsMaximumPerAddress()
    {
        var domain = NewDomain(BobAddress, WhitelistType.MaxQuantity);
        var app = Open(domain, TestWallets.Bob);
        // Bob's own MaxQuantity domain, opened with his wallet.
        Shows(app, "Each address on the list can mint up to the set number");

        CreateEntry(app, AliceAddress);
        Shows(app, "1 - 1 of 1 items");
        Button(app, "Upload .csv").Click();
        // LF line endings this time. Alice's address in lowercase matches the entry just created,
        // so of 3 parsed rows 1 is a duplicate and the list grows from 1 to 3.
        Upload(app, $"address\n{Address('1')}\n{Address('2')}\n{AliceAddress.ToLowerInvariant()}\n");
        Shows(app, "of the total 3 entries parsed from your CSV file, 1 were duplicates");
        Shows(app, "1 - 3 of 3 items");
        // The Merkle roots are checked again after the rows show, so the button is awaited.
        app.WaitForAssertion(() => Assert.True(Enabled(Button(app, "Submit Whitelist."))), Wait);

        Button(app, "Submit Whitelist.").Click();
        app.WaitForAssertion(() => Modal(app, "Upload Whitelist"), Wait);
        var numbers = Modal(app, "Upload Whitelist").QuerySelectorAll("input[type=number]");
        // The first number input is the per-address maximum, read back as MaxMint 3. The second is
        // the price, 0.02.
        numbers[0].Change("3");
        Modal(app, "Upload Whitelist").QuerySelectorAll("input[type=number]")[1].Change("0.02");
        Button(app, "Submit", Modal(app, "Upload Whitelist")).Click();
        Shows(app, "The whitelist has been successfully uploaded!", Poll);
        Assert.Equal(3, domain.MaxMint);
        Assert.Equal(0.02m, domain.WhitelistMintPrice);
        Assert.Equal(WhitelistType.MaxQuantity, domain.FinalisedWhitelistType);
    }

    [Fact]
    public void CsvNeedsAHeaderAndEveryRowValidOrTheWholeFileIsRefused()
    {
        var domain = NewDomain(AliceAddress, WhitelistType.Labelled);
        var app = Open(domain, TestWallets.Alice);
        Shows(app, "Already Submitted.");
        Button(app, "Upload .csv").Click();

        // The first line is skipped whatever it holds, so a single row is only a header.
        Upload(app, $"aa,{Address('a')}\n");
        // One line is the header, with no rows after it, so the page asks for the header.
        Shows(app, "Remember to include the header row.");
        Upload(app, $"label,address\naa,{Address('a')}\nbb,0x1234\ncc,{Address('c')}\n");
        // Rows are counted from the header as row 1, so the third line, holding "0x1234", is
        // reported as row 3.
        Shows(app, "The address provided in row 3 is not a valid Ethereum address.");
        Upload(app, $"label,address\naa,{Address('a')},extra\n");
        // A third column refuses the row even though its first two fields are valid.
        Shows(app, "Row 2 appears to contain 3 columns, but 2 were expected.");
        Upload(app, $"label,address\naa,{Address('a')}\nb-b,{Address('b')}\n");
        // A hyphen in "b-b" counts as an invalid character.
        Shows(app, "The label provided in row 3 contains invalid characters.");
        Upload(app, $"label,address\n ,{Address('a')}\n");
        // A label of only whitespace counts as blank.
        Shows(app, "The label provided in row 2 is blank");
        // Every refusal above rejected the whole file, so even the valid rows before the bad one
        // were not stored.
        Assert.Equal(0, Count(Store.LabelledWhitelist, e => e.TopLevelDomainId, domain));

        // Whitespace inside a label is dropped; blank lines are not rows.
        Upload(app, $"label,address\n\nBob Smith,{Address('b')}\n");
        Shows(app, "All of your 1 whitelist entries were uploaded successfully!");
        // The label keeps its case, as "BobSmith", and only the space is removed.
        Assert.Equal("BobSmith", Store.LabelledWhitelist.Single(e => e.TopLevelDomainId == domain.Id).Label);
        Button(app, "Upload .csv").Click();
        Upload(app, $"label,address\nbobsmith,{Address('b')}\n");
        // "bobsmith" against the stored "BobSmith" with the same address is a case-insensitive
        // duplicate, so nothing changes.
        Shows(app, "every one of them appears to be a duplicate so no changes were made.");

        var quantity = NewDomain(AliceAddress, WhitelistType.MaxQuantity);
        var navigation = Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>();
        navigation.NavigateTo("/"); // a new page instance: the page loads its domain only once
        navigation.NavigateTo($"/manage/wrapped/whitelist/{quantity.Label}");
        Shows(app, "Each address on the list can mint up to the set number");
        Button(app, "Upload .csv").Click();
        // The ",x" makes the third line fail as an address rather than as a column count.
        Upload(app, $"address\n{Address('a')}\n{Address('b')},x\n");
        Shows(app, "The address provided in row 3 is not a valid Ethereum address.");
        Upload(app, $"{Address('a')}\n");
        // A file of one line is only a header, even when that line holds an address.
        Shows(app, "Remember to include the header row.");
        // No max-quantity rows were stored for the new domain.
        Assert.Equal(0, Count(Store.MaxQuantityWhitelist, e => e.TopLevelDomainId, quantity));
    }

}
