/*
 * A modal window for bulk-adding addresses to a top-level domain's max-quantity whitelist. A
 * parent opens it with ShowWindow. Choosing a file reads and checks every row, sends all entries
 * in one authenticated API call, invokes Save, and reports the outcome through Notify actions.
 * Loading is true while a file is handled. It swaps the instructions entry for a parsing entry,
 * shows a spinner, and disables the file picker. The finally block always resets it.
 */
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Database;
using Fluxor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Nethereum.Util;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Whitelist.Components;

/// <summary>
/// Uploads a CSV of addresses to a max-quantity whitelist: a header row, then one address per row.
/// Any bad row refuses the whole file, as in the labelled upload.
/// </summary>
public class UploadMaxQuantityWhitelistEntryWindow : ComponentBase
{
    /// <summary>
    /// Invoked after any successful upload call, even one that added nothing, so the parent can
    /// reload its list.
    /// </summary>
    [Parameter] public EventCallback Save { get; set; }
    /// <summary>
    /// Set as TopLevelDomainId on every parsed entry and also passed to the bulk-add call.
    /// </summary>
    [Parameter, EditorRequired] public int TopLevelDomainId { get; set; }

    [Inject] private IAuthenticatedApiClient _authenticatedApiClient { get; set; }
    [Inject] private IDispatcher _dispatcher { get; set; }

    /// <summary>
    /// Bound both ways through VisibleChanged, so closing the window with its Close action also
    /// clears this flag.
    /// </summary>
    private bool Visible { get; set; }
    private bool Loading { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(0);
        builder.AddAttribute(1, "Width", "450px");
        builder.AddAttribute(2, "Centered", true);
        builder.AddAttribute(3, "Modal", true);
        builder.AddAttribute(4, "Draggable", false);
        builder.AddAttribute(5, "Resizable", false);
        builder.AddAttribute(6, "Visible", Visible);
        // Storing the new value matters. Without it, the next render would pass the old true back
        // and the window would reopen.
        builder.AddAttribute(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => Visible = value));
        builder.AddAttribute(8, "WindowTitle", (RenderFragment)(title => title.AddMarkupContent(9, "<h3>Upload CSV</h3>")));
        builder.AddAttribute(10, "WindowActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<WindowAction>(11);
            actions.AddAttribute(12, "Name", "Close");
            actions.CloseComponent();
        }));
        builder.AddAttribute(13, "WindowContent", (RenderFragment)(content =>
        {
            content.OpenElement(14, "div");
            content.AddAttribute(15, "class", "d-flex flex-column");
            content.OpenComponent<ContentSkeleton>(16);
            content.AddAttribute(17, "Key", Loading ? "ManageDomainWhitelistUploadParsing" : "ManageDomainWhitelistUploadCsvInstructions");
            content.AddAttribute(18, "Class", "mx-auto text-center");
            content.CloseComponent();
            if (Loading)
            {
                content.OpenComponent<TelerikLoader>(19);
                content.AddAttribute(20, "Size", "lg");
                content.AddAttribute(21, "ThemeColor", "primary");
                content.AddAttribute(22, "Type", LoaderType.ConvergingSpinner);
                content.AddAttribute(23, "Class", "mx-auto mb-3");
                content.CloseComponent();
            }
            content.OpenComponent<TelerikFileSelect>(24);
            content.AddAttribute(25, "AllowedExtensions", new List<string> { ".csv" });
            content.AddAttribute(26, "Multiple", false);
            content.AddAttribute(27, "OnSelect", EventCallback.Factory.Create<FileSelectEventArgs>(this, OnFileSelect));
            // Disabling the picker while Loading blocks a second file from starting a parallel
            // upload.
            content.AddAttribute(28, "Enabled", !Loading);
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Called by a parent, outside this component's own event handlers, so Blazor does not
    /// re-render it on its own. StateHasChanged is what makes the window appear. Resetting Loading
    /// first clears any leftover busy state.
    /// </summary>
    public void ShowWindow()
    {
        Loading = false;
        Visible = true;
        StateHasChanged();
    }

    private async Task OnFileSelect(FileSelectEventArgs args)
    {
        try
        {
            var file = args.Files.FirstOrDefault();
            // With no file or the wrong extension, the method returns quietly. The finally block
            // still runs and re-renders.
            if (file == null || file.InvalidExtension)
                return;

            Loading = true;
            // Rendering here, before the first await, lets the spinner and the disabled picker
            // show while the file is read.
            StateHasChanged();

            using StreamReader reader = new(file.Stream);
            // Blank lines are dropped and each line is trimmed. A trailing empty line or spaces
            // around an address therefore never become rows. Each whole line is taken as one
            // address, with no splitting on commas.
            string[] lines = (await reader.ReadToEndAsync()).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // A file with nothing in it, or with only a header, gives at most one line and is
            // refused here.
            if (lines.Length <= 1)
            {
                _dispatcher.Dispatch(new Notify("error", "We were unable to parse any rows from your CSV. Remember to include the header row.", null, true, true, 15000));
                return;
            }

            // Row 1 is the header, so data rows are numbered from 2.
            List<MaxQuantityWhitelistEntry> entries = lines.Skip(1).Select((address, index) => AddressExtensions.IsValidEthereumAddressHexFormat(address)
                ? new MaxQuantityWhitelistEntry { TopLevelDomainId = TopLevelDomainId, Address = address }
                : throw new Exception($"The address provided in row {index + 2:N0} is not a valid Ethereum address.")).ToList();

            // Result holds the number of entries the API actually added.
            ApiResult<int> result = await _authenticatedApiClient.AddBulkMaxQuantityWhitelistEntries(TopLevelDomainId, entries);
            if (!result.Success)
            {
                _dispatcher.Dispatch(new Notify("error", $"There was an error uploading your CSV: {result.ErrorMessage}.", null, true, true, 15000));
                return;
            }

            await Save.InvokeAsync();
            // For example, 10 parsed and 7 added gives skipped = 3, which leads to the warning. 10
            // added gives 0, which leads to the success message.
            int skipped = entries.Count - result.Result;
            // When nothing was added, the window stays open and the user sees an error, even
            // though the call itself succeeded.
            if (result.Result == 0)
            {
                _dispatcher.Dispatch(new Notify("error", $"A total of {entries.Count} entries were parsed from your csv, however every one of them appears to be a duplicate so no changes were made.", null, true, true, 20000));
                return;
            }
            // The window closes only when at least one entry was added. The render in the finally
            // block applies this.
            Visible = false;
            _dispatcher.Dispatch(skipped > 0
                ? new Notify("warning", $"Your whitelist was uploaded successfully, however of the total {entries.Count:N0} entries parsed from your CSV file, {skipped:N0} were duplicates and were not added a second time as duplicates are not allowed.", null, true, true, 30000)
                : new Notify("success", $"All of your {entries.Count:N0} whitelist entries were uploaded successfully!", null, true, true, 15000));
        }
        catch (Exception ex)
        {
            // Catches failures anywhere above: reading the stream, an invalid address row, or an
            // exception thrown by the API call.
            _dispatcher.Dispatch(new Notify("error", "There was an error parsing your csv file: " + ex.Message, null, true, true, 30000));
        }
        finally
        {
            // This runs on every path, including the early returns, so the picker is always
            // enabled again and the view refreshed.
            Loading = false;
            StateHasChanged();
        }
    }
}
