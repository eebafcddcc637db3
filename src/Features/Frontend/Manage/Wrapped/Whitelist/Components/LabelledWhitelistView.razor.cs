/*
 * Code-behind for a Blazor component that manages one top-level domain's labelled whitelist
 * entries in a Telerik grid, using an authenticated API client. The grid's read handler pages
 * entries from the server and, without awaiting, also refetches the current and proposed merkle
 * roots. Create, edit and upload actions open child windows through component references. Delete,
 * delete-all and revert first ask for confirmation through the cascaded DialogFactory, then set
 * Loading around the API call, report the outcome as Notify actions dispatched to Fluxor, and
 * reload the grid on success.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using ZenmeLin.ApiClient;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Database;
using Blazor.Web3Modal;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Components;
using ZenmeLin.Common.Models.Interfaces;
using ZenmeLin.Web3Lib;
using Fluxor;
using Majorsoft.Blazor.Components.Timer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Nethereum.Web3.Accounts;
using PinguApps.BlazorComponents.Components;
using PinguApps.BlazorComponents.ContentDialogService;
using PinguApps.BlazorComponents.Stores;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;
using PinguApps.BlazorComponents.Controls;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Whitelist.Components;

public partial class LabelledWhitelistView
{
    /// <summary>
    /// Supplied by an ancestor component; DeleteEntry, DeleteAll and RevertWhitelist cannot confirm
    /// without it.
    /// </summary>
    [CascadingParameter]
    public DialogFactory DialogFactory { get; set; }
    
    /// <summary>
    /// Its Id scopes every API call here, and RevertWhitelist reads its FinalisedWhitelistType to
    /// word the warning.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public TopLevelDomain Domain { get; set; }
    
    [Parameter]
    public EventCallback SelectWhitelistType { get; set; }

    [Inject]
    private IState<MediaQueryState> _mediaQueryState { get; set; }
    [Inject]
    private IDispatcher _dispatcher { get; set; }
    [Inject]
    private IAuthenticatedApiClient _authenticatedApiClient { get; set; }
    
    private TelerikGrid<LabelledWhitelistEntry> _gridRef { get; set; }
    private TelerikGrid<LabelledWhitelistEntry> GridRef => _gridRef;

    private CreateLabelledWhitelistEntryWindowHost _createLabelledWhitelistEntryWindowHostRef { get; set; }
    private CreateLabelledWhitelistEntryWindowHost CreateLabelledWhitelistEntryWindowHostRef => _createLabelledWhitelistEntryWindowHostRef;
    
    private EditLabelledWhitelistEntryWindowHost _editLabelledWhitelistEntryWindowHostRef { get; set; }
    private EditLabelledWhitelistEntryWindowHost EditLabelledWhitelistEntryWindowHostRef => _editLabelledWhitelistEntryWindowHostRef;

    private UploadLabelledWhitelistEntryWindow _uploadLabelledWhitelistEntryWindowRef { get; set; }
    private UploadLabelledWhitelistEntryWindow UploadLabelledWhitelistEntryWindowRef => _uploadLabelledWhitelistEntryWindowRef;
    
    private UploadLabelledWhitelistWindow _uploadLabelledWhitelistWindowRef { get; set; }
    private UploadLabelledWhitelistWindow UploadLabelledWhitelistWindowRef => _uploadLabelledWhitelistWindowRef;

    /// <summary>
    /// Null both while a fetch is in flight and after a failure; MerkleRootsError is what tells the
    /// two cases apart.
    /// </summary>
    private CurrentAndProposedMerkleRootsResult? MerkleRoots { get; set; }
    private bool MerkleRootsError { get; set; }
    
    /// <summary>
    /// The starting size of 10 matches the first option in PageSizes.
    /// </summary>
    private int PageSize { get; set; } = 10;
    private List<int?> PageSizes { get; set; } = new()
    {
        10,
        25,
        50
    };

    private bool Loading { get; set; } = false;
    
    /// <summary>
    /// Breakpoints are tested from largest to smallest and the first true flag wins. For example,
    /// IsXxl false and IsXl true gives 350px, and anything below Md falls through to 100px.
    /// AddressWidth follows the same order.
    /// </summary>
    private string LabelWidth => _mediaQueryState.Value.IsXxl ? "430px" : _mediaQueryState.Value.IsXl ? "350px" : _mediaQueryState.Value.IsLg ? "280px" : _mediaQueryState.Value.IsMd ? "190px" : "100px";
    private string AddressWidth => _mediaQueryState.Value.IsXxl ? "645px" : _mediaQueryState.Value.IsXl ? "525px" : _mediaQueryState.Value.IsLg ? "420px" : _mediaQueryState.Value.IsMd ? "285px" : "150px";

    private async Task GetEntries(GridReadEventArgs args)
    {
        // The discarded task runs alongside the entries request and calls StateHasChanged itself,
        // so the roots panel updates on its own timing.
        _ = GetCurrentAndProposedMerkleRoots();
        
        // args.Request carries the grid's paging, sorting and filtering to the server.
        var results = await _authenticatedApiClient.GetPagedLabelledWhitelistEntries(Domain.Id, args.Request);

        if (results.Success)
        {
            args.Data = results.Result.Results;
            args.Total = results.Result.Count;
        }
        else
        {
            // On failure args.Data and args.Total are left unset.
            _dispatcher.Dispatch(new Notify("error", $"Error getting entries: {results.ErrorMessage}"));
        }
    }
    
    private async Task GetCurrentAndProposedMerkleRoots()
    {
        // Clearing the values and rendering before the request makes the UI show a loading state
        // instead of stale roots.
        MerkleRoots = null;
        MerkleRootsError = false;
        StateHasChanged();
        
        // On success MerkleRoots is filled and the flag stays false; on failure MerkleRoots stays
        // null and the flag is set.
        var results = await _authenticatedApiClient.GetCurrentAndProposedMerkleRootForLabelledWhitelistEntries(Domain.Id);
        
        if (results.Success)
        {
            MerkleRoots = results.Result;
        }
        else
        {
            MerkleRootsError = true;
            _dispatcher.Dispatch(new Notify("error", $"Error checking current merkle root state: {results.ErrorMessage}"));
        }
        
        StateHasChanged();
    }
    
    private async Task RefreshGrid()
    {
        // Reapplying the grid's current state makes it rebind and read again with the same page,
        // sort and filter.
        await GridRef.SetStateAsync(GridRef.GetState());
    }
    
    private async Task ResetState()
    {
        // A null state returns the grid to its default paging, sorting and filtering.
        await GridRef.SetStateAsync(null);
    }

    private void CreateEntry()
    {
        // The new entry is already bound to this domain's Id before the window opens.
        CreateLabelledWhitelistEntryWindowHostRef.ShowWindow(new LabelledWhitelistEntry()
        {
            TopLevelDomainId = Domain.Id
        });
    }
    
    private void EditEntry(LabelledWhitelistEntry entry)
    {
        // A null entry produces an error notification and no window opens.
        if (entry == null)
        {
            _dispatcher.Dispatch(new Notify("error", $"Whitelist entry you want to edit cannot be null."));   
            return;
        }
        
        EditLabelledWhitelistEntryWindowHostRef.ShowWindow(entry);
    }
    
    private async Task DeleteEntry(LabelledWhitelistEntry entry)
    {
        if (entry != null)
        {
            // If the user declines, nothing is sent and Loading never changes.
            if (await DialogFactory.ConfirmAsync("Are you sure you want to delete this whitelist entry?", "Delete Entry?"))
            {
                // Loading is rendered before the request and cleared afterwards, whether the call
                // succeeded or failed.
                Loading = true;
                StateHasChanged();

                var results = await _authenticatedApiClient.RemoveLabelledWhitelistEntry(entry.Id);

                if (results.Success)
                {
                    _dispatcher.Dispatch(new Notify("success", $"Entry removed."));
                    // The grid reloads only on success, so after a failure the rows still shown
                    // may not match the server.
                    await RefreshGrid();
                }
                else
                {
                    _dispatcher.Dispatch(new Notify("error", $"Error removing entry: {results.ErrorMessage}"));
                }
            
                Loading = false;
                StateHasChanged();
            }
        }
        else
        {
            _dispatcher.Dispatch(new Notify("error", $"Whitelist entry you want to delete cannot be null."));   
        }
    }
    
    private async Task DeleteAll()
    {
        if (await DialogFactory.ConfirmAsync($"This will remove all whitelist entries you have saved. This operation cannot be undone. Are you sure you wish to continue?", "Delete all entries?"))
        {
            Loading = true;
            StateHasChanged();

            // Only this domain's Id is passed, so the request covers just this domain's entries.
            var results = await _authenticatedApiClient.RemoveAllLabelledWhitelistEntriesForTopLevelDomain(Domain.Id);

            if (results.Success)
            {
                _dispatcher.Dispatch(new Notify("success", $"All entries removed."));
                await RefreshGrid();
            }
            else
            {
                _dispatcher.Dispatch(new Notify("error", $"Error removing entries: {results.ErrorMessage}"));
            }
            
            Loading = false;
            StateHasChanged();
        }   
    }

    private void Upload()
    {
        UploadLabelledWhitelistEntryWindowRef.ShowWindow();
    }

    private void UploadMerkleRoot()
    {
        UploadLabelledWhitelistWindowRef.ShowWindow();
    }

    private async Task RevertWhitelist()
    {
        // The warning depends on FinalisedWhitelistType. None adds only the all-data-lost
        // sentence. Labelled adds only the blockchain-unaffected sentence. Any other type adds
        // both.
        StringBuilder sb = new StringBuilder();
        
        sb.Append($"This operation will remove any changes you have made since you last submitted the whitelist.");

        if (Domain.FinalisedWhitelistType == WhitelistType.None)
        {
            sb.Append($" As you haven't yet submitted a whitelist, you will lose all data stored here.");
        }
        else
        {
            if (Domain.FinalisedWhitelistType != WhitelistType.Labelled)
            {
                sb.Append($" As the last submitted whitelist was of a different type, you will lose all data stored here.");
            }
            
            
            sb.Append($" The whitelist on the blockchain will be unaffected.");
        }
        
        if (await DialogFactory.ConfirmAsync(sb.ToString(), "Revert Changes?"))
        {
            Loading = true;
            StateHasChanged();

            // Same Loading, notify and refresh pattern as DeleteEntry. The grid reloads only if
            // the revert succeeds.
            var results = await _authenticatedApiClient.RevertLabelledWhitelistData(Domain.Id);

            if (results.Success)
            {
                _dispatcher.Dispatch(new Notify("success", $"Whitelist data reverted."));
                await RefreshGrid();
            }
            else
            {
                _dispatcher.Dispatch(new Notify("error", $"Error reverting whitelist: {results.ErrorMessage}"));
            }
            
            Loading = false;
            StateHasChanged();
        }
    }
}
