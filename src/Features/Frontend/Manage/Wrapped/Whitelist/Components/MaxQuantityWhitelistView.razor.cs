/*
 * Shows a paged Telerik grid of max-quantity whitelist entries for one top-level domain, with
 * controls to create, edit, delete, bulk-delete and upload entries, upload a merkle root, and
 * revert unsubmitted changes. Each grid read fetches one page through the authenticated API client
 * and also starts a fetch of the current and proposed merkle roots without awaiting it, so every
 * reload refreshes them. Delete, delete-all and revert first ask for confirmation, set Loading and
 * re-render around the API call, report the outcome by dispatching Fluxor Notify actions, and
 * re-read the grid on success. Create, edit and upload open child windows held through component
 * references, which Blazor assigns only after the first render.
 */
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Whitelist.Components;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Database;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using PinguApps.BlazorComponents.Controls;
using PinguApps.BlazorComponents.Extensions;
using PinguApps.BlazorComponents.Stores;
using System.Text;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Whitelist.Components;


public partial class MaxQuantityWhitelistView : FluxorComponent
{
    /// <summary>
    /// Cascaded from an ancestor component and used for the confirmation prompts in the delete,
    /// delete-all and revert handlers.
    /// </summary>
    [CascadingParameter] public DialogFactory DialogFactory { get; set; } = default!;

    /// <summary>
    /// Every API call is scoped by Domain.Id, and RevertWhitelist uses FinalisedWhitelistType to
    /// choose its warning text.
    /// </summary>
    [Parameter, EditorRequired]
    public TopLevelDomain Domain { get; set; }

    [Parameter] public EventCallback SelectWhitelistType { get; set; }

    private TelerikGrid<MaxQuantityWhitelistEntry> GridRef { get; set; } = default!;

    private CreateMaxQuantityWhitelistEntryWindowHost CreateMaxQuantityWhitelistEntryWindowHostRef { get; set; } = default!;

    private EditMaxQuantityWhitelistEntryWindowHost EditMaxQuantityWhitelistEntryWindowHostRef { get; set; } = default!;

    private UploadMaxQuantityWhitelistEntryWindow UploadMaxQuantityWhitelistEntryWindowRef { get; set; } = default!;

    private UploadMaxQuantityWhitelistWindow UploadMaxQuantityWhitelistWindowRef { get; set; } = default!;

    /// <summary>
    /// Null while a fetch is in flight or after a failed fetch; MerkleRootsError tells those two
    /// cases apart.
    /// </summary>
    private CurrentAndProposedMerkleRootsResult? MerkleRoots { get; set; }

    private bool MerkleRootsError { get; set; }

    /// <summary>
    /// True only while a delete, delete-all or revert request is pending.
    /// </summary>
    private bool Loading { get; set; }

    [Inject]
    private IState<MediaQueryState> _mediaQueryState { get; set; } = default!;

    [Inject]
    private IDispatcher _dispatcher { get; set; } = default!;

    [Inject] private IAuthenticatedApiClient _authenticatedApiClient { get; set; } = default!;

    private int PageSize { get; set; } = 10;

    /// <summary>
    /// These are the page-size options; the default PageSize of 10 matches the first option.
    /// </summary>
    private List<int?> PageSizes { get; set; } = new()
    {
        10, 25, 50
    };

    private async Task GetEntries(GridReadEventArgs args)
    {
        // The discard starts the merkle-root fetch alongside the entries request without awaiting
        // it. That method calls StateHasChanged itself when it finishes.
        _ = GetCurrentAndProposedMerkleRoots();

        var entriesResult = await _authenticatedApiClient.GetPagedMaxQuantityWhitelistEntries(Domain.Id, args.Request);

        if (entriesResult.Success)
        {
            // On failure Data and Total are not assigned here, and only an error notification is
            // dispatched.
            args.Data = entriesResult.Result.Results;
            args.Total = entriesResult.Result.Count;
        }
        else
        {
            _dispatcher.Dispatch(new Notify(Colour.Error, $"Error getting entries: {entriesResult.ErrorMessage}"));
        }
    }

    private async Task GetCurrentAndProposedMerkleRoots()
    {
        // Clearing both fields and re-rendering before the await means the previous read's roots
        // and error flag are not shown while the new fetch runs.
        MerkleRoots = null;
        MerkleRootsError = false;
        StateHasChanged();

        var merkleRootResult = await _authenticatedApiClient.GetCurrentAndProposedMerkleRootForMaxQuantityWhitelistEntries(Domain.Id);

        if (merkleRootResult.Success)
        {
            MerkleRoots = merkleRootResult.Result;
        }
        else
        {
            MerkleRootsError = true;
            _dispatcher.Dispatch(new Notify(Colour.Error, $"Error checking current merkle root state: {merkleRootResult.ErrorMessage}"));
        }

        StateHasChanged();
    }

    private async Task RefreshGrid()
    {
        // Re-applying the grid's current state makes it read again with the same page, sort and
        // filters. This re-runs GetEntries, which also refreshes the merkle roots.
        await GridRef.SetStateAsync(GridRef.GetState());
    }

    private async Task ResetState()
    {
        // Passing null sets the grid back to its default state instead of keeping the current
        // page, sort and filters.
        await GridRef.SetStateAsync(null);
    }

    private void CreateEntry()
    {
        // The new entry comes prefilled with this domain's Id, so the create window works on an
        // entry that belongs to the current domain.
        CreateMaxQuantityWhitelistEntryWindowHostRef.ShowWindow(new MaxQuantityWhitelistEntry { TopLevelDomainId = Domain.Id });
    }

    private void EditEntry(MaxQuantityWhitelistEntry? entry)
    {
        // A null row opens no window and only dispatches an error notification.
        if (entry is null)
        {
            _dispatcher.Dispatch(new Notify(Colour.Error, "Whitelist entry you want to edit cannot be null."));
            return;
        }

        EditMaxQuantityWhitelistEntryWindowHostRef.ShowWindow(entry);
    }

    private async Task DeleteEntry(MaxQuantityWhitelistEntry? entry)
    {
        if (entry is not null)
        {
            // If the user declines, nothing is called and Loading is never set.
            if (await DialogFactory.ConfirmAsync("Are you sure you want to delete this whitelist entry?", "Delete Entry?"))
            {
                Loading = true;
                StateHasChanged();

                var removeResult = await _authenticatedApiClient.RemoveMaxQuantityWhitelistEntry(entry.Id);

                if (removeResult.Success)
                {
                    _dispatcher.Dispatch(new Notify(Colour.Success, "Entry removed."));
                    await RefreshGrid();
                }
                else
                {
                    _dispatcher.Dispatch(new Notify(Colour.Error, $"Error removing entry: {removeResult.ErrorMessage}"));
                }

                // Loading is cleared and the view re-rendered on both the success and the failure
                // path.
                Loading = false;
                StateHasChanged();
            }
        }
        else
        {
            _dispatcher.Dispatch(new Notify(Colour.Error, "Whitelist entry you want to delete cannot be null."));
            return;
        }
    }

    private async Task DeleteAll()
    {
        // Removes every entry stored for Domain.Id in one call.
        if (await DialogFactory.ConfirmAsync("This will remove all whitelist entries you have saved. This operation cannot be undone. Are you sure you wish to continue?",
            "Delete all entries?"))
        {
            Loading = true;
            StateHasChanged();

            var removeResult = await _authenticatedApiClient.RemoveAllMaxQuantityWhitelistEntriesForTopLevelDomain(Domain.Id);

            if (removeResult.Success)
            {
                _dispatcher.Dispatch(new Notify(Colour.Success, "All entries removed."));
                await RefreshGrid();
            }
            else
            {
                _dispatcher.Dispatch(new Notify(Colour.Error, $"Error removing entries: {removeResult.ErrorMessage}"));
            }

            Loading = false;
            StateHasChanged();
        }
    }

    private void Upload()
    {
        UploadMaxQuantityWhitelistEntryWindowRef.ShowWindow();
    }

    private void UploadMerkleRoot()
    {
        UploadMaxQuantityWhitelistWindowRef.ShowWindow();
    }

    private async Task RevertWhitelist()
    {
        // The warning is built from parts. With no finalised whitelist it adds the all-data-lost
        // sentence. With a MaxQuantity whitelist it adds only the blockchain-unaffected sentence.
        // With any other type it adds both the different-type sentence and the
        // blockchain-unaffected sentence.
        StringBuilder sb = new();
        sb.Append("This operation will remove any changes you have made since you last submitted the whitelist.");
        if (Domain.FinalisedWhitelistType == Common.Enums.WhitelistType.None)
        {
            sb.Append(" As you haven't yet submitted a whitelist, you will lose all data stored here.");
        }
        else
        {
            if (Domain.FinalisedWhitelistType != Common.Enums.WhitelistType.MaxQuantity)
            {
                sb.Append(" As the last submitted whitelist was of a different type, you will lose all data stored here.");
            }

            sb.Append(" The whitelist on the blockchain will be unaffected.");
        }

        if (await DialogFactory.ConfirmAsync(sb.ToString(),
            "Revert Changes?"))
        {
            Loading = true;
            StateHasChanged();

            var revertResult = await _authenticatedApiClient.RevertMaxQuantityWhitelistData(Domain.Id);

            if (revertResult.Success)
            {
                _dispatcher.Dispatch(new Notify(Colour.Success, "Whitelist data reverted."));
                // Re-reading the grid shows the reverted entries and, through GetEntries,
                // refreshes the merkle roots.
                await RefreshGrid();
            }
            else
            {
                _dispatcher.Dispatch(new Notify(Colour.Error, $"Error reverting whitelist: {revertResult.ErrorMessage}"));
            }

            Loading = false;
            StateHasChanged();
        }
    }
}
