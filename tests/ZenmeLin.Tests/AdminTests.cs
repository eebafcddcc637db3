/*
 * Drives the app's admin pages end to end as TestWallets.Admin holding every access level, against
 * the API that ApiFactory hosts. Each test renders the whole App, navigates with Go, acts through
 * buttons, modals and grid rows, and checks the notifications and the pages that show what admins
 * change, such as the footer and the FAQ page. The API server's Store is shared by every test in
 * the class, so a test that changes a wallet creates its own through NewWallet and leaves the
 * seeded wallets as the other tests expect. One test checks the access-level validation model
 * directly, with no rendering. The extern alias is what lets the API server's Store type be named
 * here.
 */
extern alias ApiServer;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using AngleSharp.Dom;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Telerik.DataSource;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm;
using ZenmeLin.BlazorWasm.Features.Admin.Users.InspectUser.Models;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Database;

namespace ZenmeLin.Tests;

public class AdminTests(ApiFactory api) : AppTestContext(api)
{
    /// <summary>
    /// Flag combination used both as the signed-in admin's levels and as an operator holding every
    /// level in the rule test.
    /// </summary>
    private const AccessLevel AllLevels = AccessLevel.Default | AccessLevel.Admin | AccessLevel.SiteAdmin;

    /// <summary>
    /// Resolved from the API factory's own services rather than this test context's Services.
    /// </summary>
    private ApiServer::ApiServer.Store Store { get; } = api.Services.GetRequiredService<ApiServer::ApiServer.Store>();

    /// <summary>A wallet of its own for a test that changes one (stored with Default).</summary>
    private int NewWallet(string address) => Store.WalletFor(address).Id;

    /// <summary>
    /// Renders at the root as the all-levels admin, then moves to the page by in-app navigation.
    /// </summary>
    private IRenderedComponent<App> AdminAt(string url)
    {
        var app = RenderApp("/", TestWallets.Admin, AllLevels);
        Go(app, url);
        return app;
    }

    /// <summary>
    /// The whole lookup and click is retried until it succeeds or Wait runs out; within is a
    /// function so a modal that appears late is looked up again on each try.
    /// </summary>
    private static void Click(IRenderedComponent<App> app, string text, Func<IElement>? within = null)
        => app.WaitForAssertion(() => Button(app, text, within?.Invoke()).Click(), Wait);

    [Fact]
    public void DashboardIsAtAdmin()
    {
        var app = AdminAt("/admin");

        app.WaitForAssertion(() => Assert.Equal("Dashboard", app.Find("main h1").TextContent), Wait);
    }

    [Fact]
    public void UsersGridListsTheSeededWalletsAndSearchFindsOne()
    {
        var app = AdminAt("/admin/users");

        // The seeded wallets are told apart from any that other tests add by their seeded date,
        // which appears in exactly three rows.
        app.WaitForAssertion(() => Assert.Equal(3, app.FindAll("tbody tr").Count(r => r.TextContent.Contains("1/15/2025"))), Wait);
        // The grid shows addresses cut to their first six and last four characters, so rows are
        // found by that short form.
        Assert.Contains("Default, Admin, SiteAdmin", Row(app, "0xcE2c...c60D").TextContent);

        app.Find("input[type=search]").Input("1f38");

        // The second cell of the one remaining row holds the short address.
        app.WaitForAssertion(() => Assert.Equal("0x1f38...9a56", app.Find("tbody tr td:nth-child(2)").TextContent.Trim()), Wait);
        Assert.Single(app.FindAll("tbody tr"));
    }

    [Fact]
    public void HoveringAWalletsNotesMarkShowsItsNotes()
    {
        var app = AdminAt("/admin/users");
        app.WaitForAssertion(() => Assert.NotNull(Row(app, "0x1f38...9a56").QuerySelector(".fa-circle-check")), Wait);

        // The hover hands the tooltip the data- attributes of the mark under the pointer.
        var mark = Row(app, "0x1f38...9a56").QuerySelector(".fa-circle-check")!;
        // Stripping the five characters of "data-" gives the keys the tooltip context expects, so
        // an attribute data-x becomes key x.
        var data = mark.Attributes.Where(a => a.Name.StartsWith("data-")).ToDictionary(a => a.Name[5..], a => a.Value);
        // Show runs through InvokeAsync so the tooltip's state changes on the renderer's
        // dispatcher.
        app.InvokeAsync(() => app.FindComponent<Telerik.Blazor.Components.TelerikTooltip>().Instance.Show(data, 0, 0, 0));

        app.WaitForAssertion(() => Assert.Equal("Early allowlist member", app.Find(".tooltip").TextContent.Trim()), Wait);
    }

    [Fact]
    public void CreatingAWalletByAddressAddsARowThatOpensItsPage()
    {
        var app = AdminAt("/admin/users");
        Click(app, "Create");
        // "0x12" is too short for an address, so Submit must show the validation message.
        app.WaitForAssertion(() => Modal(app).QuerySelector("input")!.Input("0x12"), Wait);
        Click(app, "Submit", () => Modal(app));
        Shows(app, "Please enter a valid Ethereum address.");

        // Forty hex digits, entered in lower case.
        Modal(app).QuerySelector("input")!.Input("0x00000000000000000000000000000000000000c1");
        Click(app, "Submit", () => Modal(app));

        Shows(app, "Wallet created.");
        // The lower-case c1 entered comes back as C1, both here and on the wallet page.
        app.WaitForAssertion(() => Row(app, "0x0000...00C1"), Wait);
        // The link's href has no leading slash, so one is added before navigating.
        var id = Row(app, "0x0000...00C1").QuerySelector("a")!.GetAttribute("href")!;
        Go(app, "/" + id);
        Shows(app, "0x00000000000000000000000000000000000000C1");
    }

    [Fact]
    public void InspectUserShowsEachLevelOnceAndEditsLevelsAndNotes()
    {
        // A fresh wallet starts with Default only, which is what the active-item check below
        // relies on.
        var app = AdminAt($"/admin/users/{NewWallet("0x00000000000000000000000000000000000000d2")}");
        app.WaitForAssertion(() => Assert.Equal(new[] { "Default", "Admin", "SiteAdmin" }, app.FindAll("li.list-group-item").Select(l => l.TextContent.Trim())), Wait);
        Assert.Equal("Default", app.Find("li.list-group-item.active").TextContent.Trim());

        // First picks the card with the Access Level edit button; the notes edit below takes the
        // last card mentioning Notes.
        Click(app, "Edit", () => app.FindAll(".card").First(c => c.TextContent.Contains("Access Level")));
        app.WaitForAssertion(() => Assert.Equal(3, Modal(app).QuerySelectorAll("input[type=checkbox]").Length), Wait);
        // Ticks Admin next to the already ticked Default, so Submit should leave exactly those two
        // active.
        Modal(app).QuerySelectorAll("label.form-check").First(l => l.TextContent.Trim() == "Admin").QuerySelector("input")!.Change(true);
        Click(app, "Submit", () => Modal(app));

        Shows(app, "Access levels modified.");
        app.WaitForAssertion(() => Assert.Equal(new[] { "Default", "Admin" }, app.FindAll("li.list-group-item.active").Select(l => l.TextContent.Trim())), Wait);

        Click(app, "Edit", () => app.FindAll(".card").Last(c => c.TextContent.Contains("Notes")));
        app.WaitForAssertion(() => app.Find("#notes-input").Change("Helps with allowlists"), Wait);
        Click(app, "Submit", () => Modal(app));

        Shows(app, "Notes modified.");
        // The saved notes come back rendered inside a paragraph.
        Shows(app, "<p>Helps with allowlists</p>");
    }

    [Fact]
    public void MockingAUserReportsSuccess()
    {
        var app = AdminAt("/admin/users/3");

        Click(app, "Mock User");

        Shows(app, "Mocking user complete.");
    }

    [Fact]
    public void TheAccessLevelRuleOnlyLetsTheOperatorChangeLevelsItHolds()
    {
        // Builds the model from the wallet's current levels and the operator's levels, validates
        // every property, and returns the result with the levels the model flagged.
        static (bool Valid, AccessLevel? Issues) Change(AccessLevel wallet, AccessLevel operatorLevel, params AccessLevel[] chosen)
        {
            var model = new ModifyAccessLevelsModel(wallet, operatorLevel) { AccessLevels = chosen.ToList() };
            return (Validator.TryValidateObject(model, new ValidationContext(model), null, true), model.LevelsWithIssues);
        }
        const AccessLevel admin = AccessLevel.Default | AccessLevel.Admin;

        // Traced cases: adding Admin, which the operator holds, passes; adding SiteAdmin, which it
        // lacks, fails on SiteAdmin.
        Assert.Equal((true, null), Change(AccessLevel.Default, admin, AccessLevel.Default, AccessLevel.Admin));
        Assert.Equal((false, AccessLevel.SiteAdmin), Change(AccessLevel.Default, admin, AccessLevel.Default, AccessLevel.SiteAdmin));
        // Dropping SiteAdmin from a wallet that has it also fails, since the operator does not
        // hold that level.
        Assert.Equal((false, AccessLevel.SiteAdmin), Change(AllLevels, admin, AccessLevel.Default, AccessLevel.Admin));
        // Keeping SiteAdmin unchanged passes even though the operator lacks it, because nothing
        // about that level changes.
        Assert.Equal((true, null), Change(AccessLevel.Default | AccessLevel.SiteAdmin, admin, AccessLevel.Default, AccessLevel.SiteAdmin));
        // Choosing no levels at all fails, even for an operator holding every level.
        Assert.False(Change(AccessLevel.Default, AllLevels).Valid);
        // Each level is preselected once, so unticking one removes it.
        Assert.Equal(new[] { AccessLevel.Default, AccessLevel.Admin }, new ModifyAccessLevelsModel(admin, admin).AccessLevels);
    }

    [Fact]
    public void AWalletWithoutAdminIsUnauthorisedOnThePages()
    {
        // No levels are passed for Alice, so she has none of Admin's rights.
        var app = RenderApp("/admin/users", TestWallets.Alice);
        Shows(app, "Unauthorised");
        // All pages are visited in the same rendered app, each checked through its heading.
        foreach (var url in new[] { "/admin/users/1", "/admin/content", "/admin/faq" })
        {
            Go(app, url);
            app.WaitForAssertion(() => Assert.Equal("Unauthorised", app.Find("main h1").TextContent), Wait);
        }
    }

    [Fact]
    public void ContentCreatedEditedAndDeletedAfterConfirmationShowsInTheFooter()
    {
        var app = AdminAt("/admin/content");
        // A function rather than a stored element, so every check finds the footer again after a
        // re-render.
        IElement Footer() => app.Find("[data-content-key=FooterCopyright]");
        app.WaitForAssertion(() => Assert.Contains("All rights reserved", Footer().TextContent), Wait);
        app.Find("input[type=search]").Input("FooterCopyright");
        app.WaitForAssertion(() => Assert.Single(app.FindAll("tbody tr")), Wait);

        // The first delete is cancelled and the row must survive, so the second, confirmed delete
        // is the one that removes it.
        Click(app, "Delete", () => Row(app, "FooterCopyright"));
        Click(app, "Cancel", () => Modal(app));
        Click(app, "Delete", () => Row(app, "FooterCopyright"));
        Click(app, "OK", () => Modal(app));
        Shows(app, "Content removed.");
        // The search still filters on the key, so removing its only row leaves the grid empty.
        Shows(app, "No records available.");

        Click(app, "Create");
        app.WaitForAssertion(() => Modal(app).QuerySelector("input")!.Input("FooterCopyright"), Wait);
        // The value is HTML, and the footer must render it as markup, not text.
        Modal(app).QuerySelector("textarea")!.Change("<b>Admins 2026</b>");
        Click(app, "Submit", () => Modal(app));
        Shows(app, "Content added.");
        app.WaitForAssertion(() => Assert.Equal("<b>Admins 2026</b>", Footer().QuerySelector("div div")!.InnerHtml), Wait);

        Click(app, "Edit", () => Row(app, "FooterCopyright"));
        app.WaitForAssertion(() => Modal(app).QuerySelector("textarea")!.Change("Edited 2026"), Wait);
        Click(app, "Submit", () => Modal(app));
        Shows(app, "Content modified.");
        app.WaitForAssertion(() => Assert.Equal("Edited 2026", Footer().TextContent.Trim()), Wait);
    }

    [Fact]
    public void CopiedContentPastedBackEditedUpdatesTheEntry()
    {
        var app = AdminAt("/admin/content");
        // Waits until the search box is rendered before typing into it.
        app.WaitForAssertion(() => app.Find("input[type=search]").Input("HomeIntro"), Wait);
        app.WaitForAssertion(() => Assert.Single(app.FindAll("tbody tr")), Wait);

        Click(app, "Copy", () => Row(app, "HomeIntro"));
        Shows(app, "Copied content to clipboard.");
        // The last clipboard write recorded by bUnit holds the copied entry as JSON.
        var copied = JSInterop.Invocations.Last(i => i.Identifier == "navigator.clipboard.writeText").Arguments[0] as string;
        var entry = JsonSerializer.Deserialize<Content>(copied!)!;
        Assert.Equal("HomeIntro", entry.Key);

        entry.Value = "Pasted title";
        // The key is left unchanged, so pasting must update the existing entry rather than add
        // one.
        JSInterop.Setup<string>("navigator.clipboard.readText").SetResult(JsonSerializer.Serialize(entry));
        Click(app, "Paste");

        Shows(app, "Pasted content.");
        app.WaitForAssertion(() => Assert.Contains("Pasted title", Row(app, "HomeIntro").TextContent), Wait);
    }

    [Theory]
    [InlineData("[{\"Key\":\"HomeIntro\",\"Value\":\"From a list\"},{\"Key\":\"AdminListKey\",\"Value\":\"New\"}]", "Pasted contents.")]
    [InlineData("not content json", "Unable to parse Content(s).")]
    [InlineData("[]", "Unable to parse Content(s).")]
    [InlineData("{\"Value\":\"no key\"}", "Error pasting content: A content entry needs a key")]
    public async Task PasteAddsOrUpdatesByKeyAndWarnsOnAnythingElse(string clipboard, string message)
    {
        var app = AdminAt("/admin/content");
        JSInterop.Setup<string>("navigator.clipboard.readText").SetResult(clipboard);

        Click(app, "Paste");

        Shows(app, message);
        // Only the list case changes stored data, so only it is checked through the API client.
        if (message != "Pasted contents.") return;
        var contents = (await Services.GetRequiredService<IAdminContentApiClient>().GetPagedContents(new DataSourceRequest())).Result!.Results;
        Assert.Equal("From a list", contents.Single(c => c.Key == "HomeIntro").Value);
        Assert.Equal("New", contents.Single(c => c.Key == "AdminListKey").Value);
    }

    [Fact]
    public void FaqCreatedEditedAndDeletedHereShowsOnTheFaqPageInItsOrder()
    {
        var app = AdminAt("/admin/faq");
        // Questions are read in page order from their bold headings on /faq.
        List<string> Questions() => app.FindAll("strong").Select(s => s.TextContent).ToList();
        // The FAQ grid starts with four seeded entries.
        app.WaitForAssertion(() => Assert.Equal(4, app.FindAll("tbody tr").Count), Wait);

        Click(app, "Create");
        app.WaitForAssertion(() => Assert.Equal(new[] { "Question", "Answer" }, Modal(app).QuerySelectorAll("label").Select(l => l.TextContent)), Wait);
        Modal(app).QuerySelector("input")!.Input("Can I pay by card?");
        Modal(app).QuerySelector("textarea")!.Change("<p>Only in <b>ether</b>.</p>");
        Click(app, "Submit", () => Modal(app));
        Shows(app, "FAQ added.");
        Go(app, "/faq");
        app.WaitForAssertion(() => Assert.Equal("Can I pay by card?", Questions().Last()), Wait);

        Go(app, "/admin/faq");
        Click(app, "Edit", () => Row(app, "Can I pay by card?"));
        // The second input takes the entry's order; setting it to 0 moves the question to the
        // front of /faq, as checked below.
        app.WaitForAssertion(() => Modal(app).QuerySelectorAll("input")[1].Change("0"), Wait);
        Click(app, "Submit", () => Modal(app));
        Shows(app, "FAQ updated.");
        Go(app, "/faq");
        app.WaitForAssertion(() => Assert.Equal("Can I pay by card?", Questions().First()), Wait);

        Go(app, "/admin/faq");
        Click(app, "Delete", () => Row(app, "Can I pay by card?"));
        Click(app, "OK", () => Modal(app));
        Shows(app, "FAQ deleted.");
        Go(app, "/faq");
        app.WaitForAssertion(() => Assert.DoesNotContain("Can I pay by card?", Questions()), Wait);
    }

    [Fact]
    public void UiSamplePageShowsEverySampleWithItsTitle()
    {
        var app = RenderApp("/admin/ui/telerik");
        // Each sample sits in a card whose heading is a direct h2 child, and there are 23 of them.
        app.WaitForAssertion(() => Assert.Equal(23, app.FindAll("section.card > h2").Count), Wait);
    }
}
