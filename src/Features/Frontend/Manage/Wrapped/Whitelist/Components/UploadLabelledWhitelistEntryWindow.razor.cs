/*
 * A modal window component that lets a user pick a single CSV file, turns its rows into label and
 * address pairs, and uploads them in one bulk call for the domain given by TopLevelDomainId. A
 * parent opens it through ShowWindow, and choosing a file runs OnFileSelect. That handler flips
 * Loading, so the render tree swaps the instruction skeleton for a spinner and disables the file
 * picker. Every row is validated before anything is sent, and the first bad row throws, which
 * cancels the whole upload and shows an error notification. After a successful call the Save
 * callback fires and a notification reports how many entries were added and how many were skipped
 * as duplicates.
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
using System.Text.RegularExpressions;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Whitelist.Components;

public class UploadLabelledWhitelistEntryWindow : ComponentBase
{
    [Parameter] public EventCallback Save { get; set; }
    /// <summary>
    /// Sent unchanged as the target domain in AddBulkLabelledWhitelistEntries.
    /// </summary>
    [Parameter, EditorRequired] public int TopLevelDomainId { get; set; }

    [Inject] private IAuthenticatedApiClient _authenticatedApiClient { get; set; }
    [Inject] private IDispatcher _dispatcher { get; set; }

    /// <summary>
    /// The window binds this both ways through VisibleChanged, so closing it with the Close action
    /// also resets this flag.
    /// </summary>
    private bool Visible { get; set; }
    private bool Loading { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals, as Blazor's diffing requires, so a new element needs
    /// its own unused number rather than a renumbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(0);
        builder.AddAttribute(1, "Width", "450px");
        builder.AddAttribute(2, "Centered", true);
        builder.AddAttribute(3, "Modal", true);
        builder.AddAttribute(4, "Draggable", false);
        builder.AddAttribute(5, "Resizable", false);
        builder.AddAttribute(6, "Visible", Visible);
        builder.AddAttribute(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => Visible = value));
        builder.AddAttribute(8, "WindowTitle", (RenderFragment)(title =>
        {
            title.AddMarkupContent(9, "<h3>Upload CSV</h3>");
        }));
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

            if (Loading)
            {
                content.OpenComponent<ContentSkeleton>(16);
                content.AddAttribute(17, "Key", "ManageDomainWhitelistUploadParsing");
                content.AddAttribute(18, "Class", "mx-auto text-center");
                content.CloseComponent();

                content.OpenComponent<TelerikLoader>(19);
                content.AddAttribute(20, "Size", "lg");
                content.AddAttribute(21, "ThemeColor", "primary");
                content.AddAttribute(22, "Type", LoaderType.ConvergingSpinner);
                content.AddAttribute(23, "Class", "mx-auto mb-3");
                content.CloseComponent();
            }
            else
            {
                content.OpenComponent<ContentSkeleton>(24);
                content.AddAttribute(25, "Key", "ManageDomainWhitelistUploadCsvInstructions");
                content.AddAttribute(26, "Quantity", 3);
                content.AddAttribute(27, "Class", "mx-auto text-center");
                content.CloseComponent();
            }

            content.OpenComponent<TelerikFileSelect>(28);
            content.AddAttribute(29, "AllowedExtensions", new List<string> { ".csv" });
            content.AddAttribute(30, "Multiple", false);
            content.AddAttribute(31, "OnSelect", EventCallback.Factory.Create<FileSelectEventArgs>(this, OnFileSelect));
            // Turning the picker off during parsing stops a second selection from starting another
            // parse and upload over the first.
            content.AddAttribute(32, "Enabled", !Loading);
            content.CloseComponent();

            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    public void ShowWindow()
    {
        // Clearing Loading here means a window reopened after an earlier upload starts in its idle
        // state.
        Loading = false;
        Visible = true;
        StateHasChanged();
    }

    private async Task OnFileSelect(FileSelectEventArgs args)
    {
        try
        {
            // The picker allows only one file, so only the first is read; with no file or a wrong
            // extension, nothing runs except the finally block.
            var file = args.Files.FirstOrDefault();
            List<LabelledWhitelistEntry> entries = new();
            if (file != null && !file.InvalidExtension)
            {
                Loading = true;
                // Re-rendering before the awaited read lets the spinner show while the file is
                // read.
                StateHasChanged();

                using StreamReader reader = new(file.Stream);
                string contents = await reader.ReadToEndAsync();
                // Blank lines are dropped and each line is trimmed; the first remaining line is
                // taken as a header and never validated.
                string[] lines = contents.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                if (lines.Count() > 1)
                {
                    // Starts at 2 because the header is row 1, but removed blank lines are not
                    // counted, so the number is the position among non-empty lines only.
                    int lineNumber = 2;

                    foreach (string line in lines.Skip(1))
                    {
                        // Quoted fields are not recognised, so a comma inside a value changes the
                        // column count and the row is rejected.
                        string[] columns = line.Split(',');

                        if (columns.Count() == 2)
                        {
                            // The label keeps column 0 with whitespace removed, while the
                            // sanitised form strips every non-alphanumeric run. For example, "ab
                            // c" gives "abc" both times and passes, but "a-b" gives "a-b" against
                            // "ab" and throws.
                            string label = new(columns[0].ToCharArray().Where(c => !char.IsWhiteSpace(c)).ToArray());
                            string sanitizedLabel = Regex.Replace(columns[0], @"[^a-zA-Z0-9]+", string.Empty, RegexOptions.Compiled);

                            if (!label.Equals(sanitizedLabel))
                                throw new Exception($"The label provided in row {lineNumber:N0} contains invalid characters. Labels must be alphanumeric only.");

                            // A label made only of spaces passes the comparison above, since both
                            // forms are empty, so this check is the one that catches it.
                            if (string.IsNullOrEmpty(sanitizedLabel))
                                throw new Exception($"The label provided in row {lineNumber:N0} is blank and cannot be blank.");

                            // Column 1 is checked and stored as it stands; only the ends of the
                            // whole line were trimmed.
                            if (!AddressExtensions.IsValidEthereumAddressHexFormat(columns[1]))
                                throw new Exception($"The address provided in row {lineNumber:N0} is not a valid Ethereum address.");

                            entries.Add(new()
                            {
                                Label = label,
                                Address = columns[1]
                            });
                        }
                        else
                        {
                            throw new Exception($"Row {lineNumber:N0} appears to contain {columns.Count():N0} columns, but 2 were expected.");
                        }

                        ++lineNumber;
                    }

                    if (entries.Count > 0)
                    {
                        ApiResult<int> result = await _authenticatedApiClient.AddBulkLabelledWhitelistEntries(TopLevelDomainId, entries);

                        if (result.Success)
                        {
                            // Raised after every successful call, even when zero entries were
                            // added, so the parent can refresh either way.
                            await Save.InvokeAsync();

                            // Every data row either became an entry or threw, so this equals the
                            // number of entries sent. For example, 10 rows with Result 7 gives 3
                            // skipped and a warning.
                            int processed = lines.Count() - 1;
                            int skipped = processed - result.Result;

                            // The window stays open here and on an API failure; only the two
                            // branches that added entries hide it.
                            if (result.Result == 0)
                            {
                                _dispatcher.Dispatch(new Notify("error", $"A total of {processed} entries were parsed from your csv, however every one of them appears to be a duplicate so no changes were made.", null, true, true, 20000));
                            }
                            else
                            {
                                if (skipped > 0)
                                {
                                    Visible = false;
                                    _dispatcher.Dispatch(new Notify("warning", $"Your whitelist was uploaded successfully, however of the total {processed:N0} entries parsed from your CSV file, {skipped:N0} were duplicates and were not added a second time as duplicates are not allowed.", null, true, true, 30000));
                                }
                                else
                                {
                                    Visible = false;
                                    _dispatcher.Dispatch(new Notify("success", $"All of your {processed:N0} whitelist entries were uploaded successfully!", null, true, true, 15000));
                                }
                            }
                        }
                        else
                        {
                            _dispatcher.Dispatch(new Notify("error", $"There was an error uploading your CSV: {result.ErrorMessage}.", null, true, true, 15000));
                        }
                    }
                    else
                    {
                        _dispatcher.Dispatch(new Notify("error", $"We were unable to parse any valid rows from your CSV.", null, true, true, 15000));
                    }
                }
                else
                {
                    _dispatcher.Dispatch(new Notify("error", $"We were unable to parse any rows from your CSV. Remember to include the header row.", null, true, true, 15000));
                }
            }
        }
        catch (Exception ex)
        {
            // Reaches validation errors, read failures and exceptions from the API call alike; no
            // request is sent when a row fails validation, because the upload comes after the
            // loop.
            _dispatcher.Dispatch(new Notify("error", $"There was an error parsing your csv file: " + ex.Message, null, true, true, 30000));
        }
        finally
        {
            // Runs on every path, including when no file was usable, so the picker is always
            // enabled again.
            Loading = false;
            StateHasChanged();
        }
    }
}
