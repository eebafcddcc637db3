/*
 * Admin page that loads one user's wallet by the route's UserId and shows it with its
 * reverse-resolved ENS name. Each time parameters are set, the wallet and name are cleared and
 * loading is shown. The wallet is then fetched, and the name is looked up only if that fetch
 * succeeds. Failed calls become error notifications dispatched through Fluxor instead of
 * exceptions. The page can also open windows for editing access levels and notes, and can ask the
 * server to mock the user.
 */
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Admin.Users.InspectUser.Components;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Database;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace ZenmeLin.BlazorWasm.Features.Admin.Users.InspectUser;

[Route("/admin/users/{UserId:int}")]
public partial class InspectUser : FluxorComponent
{
    #region Attributes

    [Parameter]
    public int UserId { get; set; }

    private ModifyAccessLevelsWindow? _modifyAccessLevelsWindowRef { get; set; }

    private ModifyAccessLevelsWindow? ModifyAccessLevelsWindowRef => _modifyAccessLevelsWindowRef;

    private ModifyNotesWindow? _modifyNotesWindowRef { get; set; }

    private ModifyNotesWindow? ModifyNotesWindowRef => _modifyNotesWindowRef;

    private Wallet? Wallet { get; set; }

    private string? EnsName { get; set; }

    #endregion

    #region Lifecycle Methods

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
        await RefreshWallet();
    }

    #endregion

    #region Refresh Methods

    /// <summary>
    /// Clearing Wallet and EnsName and rendering before the fetch keeps a previous user's data from
    /// showing while a new UserId loads. The final render shows the result.
    /// </summary>
    private async Task RefreshWallet()
    {
        Loading = true;
        Wallet = null;
        EnsName = null;
        StateHasChanged();

        await GetWallet();

        Loading = false;
        StateHasChanged();
    }

    #endregion

    #region Database Methods

    private async Task GetWallet()
    {
        var walletResult = await _adminUsersApiClient.GetWallet(UserId);
        if (walletResult.Success)
        {
            Wallet = walletResult.Result!;
            // The ENS lookup must follow the assignment, because GetEnsName dereferences
            // Wallet.Address.
            await GetEnsName();
        }
        else
            _dispatcher.Dispatch(new Notify("error", $"Error getting wallet: {walletResult.ErrorMessage}"));
    }

    #endregion

    #region ENS Methods

    private async Task GetEnsName()
    {
        var ensResult = await _authenticatedApiClient.ReverseResolve(Wallet!.Address);
        if (ensResult.Success)
        {
            // A result containing "..." is not kept, so EnsName stays null. Any other result
            // string becomes the displayed name.
            if (!ensResult.Result!.Contains("..."))
                EnsName = ensResult.Result;
        }
        else
            _dispatcher.Dispatch(new Notify("error", $"Error reverse resolving address: {ensResult.ErrorMessage}"));
    }

    #endregion

    #region Private Methods

    private string GetAccessLevelClass(AccessLevel level)
    {
        // HasFlag is true only when every bit of level is set in the wallet's levels. This needs a
        // loaded Wallet.
        return Wallet!.AccessLevel.HasFlag(level) ? "d-flex align-items-center list-group-item active" : "d-flex align-items-center list-group-item";
    }

    private void OpenEditAccessLevelsWindow()
    {
        ModifyAccessLevelsWindowRef!.ShowWindow();
    }

    private void OpenEditNotesWindow()
    {
        ModifyNotesWindowRef!.ShowWindow();
    }

    #endregion

    #region Mock User Methods

    /// <summary>
    /// A successful mock only posts a notification. The wallet shown on the page is not refreshed.
    /// </summary>
    private async Task MockUser()
    {
        var result = await _adminUsersApiClient.MockUser(UserId);
        if(result.Success)
            _dispatcher.Dispatch(new Notify("success", "Mocking user complete."));
        else
            _dispatcher.Dispatch(new Notify("error", $"There was an issue in mocking the user: {result.ErrorMessage}"));
    }

    #endregion

    #region Injected Services

    [Inject]
    private IJSRuntime _jsRuntime { get; set; } = default!;

    [Inject]
    private IDispatcher _dispatcher { get; set; } = default!;

    [Inject]
    private IAuthenticatedApiClient _authenticatedApiClient { get; set; } = default!;

    [Inject]
    private IAdminUsersApiClient _adminUsersApiClient { get; set; } = default!;

    #endregion

    /// <summary>
    /// Starts true so the first render shows loading before OnParametersSetAsync finishes.
    /// </summary>
    private bool Loading { get; set; } = true;
}
