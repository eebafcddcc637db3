/*
 * Backs the admin wallets grid page. The grid fetches each page of wallets from the admin API
 * through GetWallets, and its layout state is kept in browser local storage under one key.
 * OnGridInit restores that state before the first load, OnGridChanged saves it after each change,
 * and ResetState clears both storage and grid. Failed fetches raise a Fluxor notification.
 */
using Blazored.LocalStorage;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Admin.Users.Components;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Database;
using Fluxor;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Admin.Users;

[Route("/admin/users")]
public partial class Users
{
    [Inject] private IAdminUsersApiClient _adminUsersApiClient { get; set; }
    [Inject] private ILocalStorageService _localStorageService { get; set; }
    [Inject] private IDispatcher _dispatcher { get; set; }
    private TelerikGrid<Wallet> _gridRef { get; set; }
    private TelerikGrid<Wallet> GridRef { get => _gridRef; }
    private CreateWalletWindow _createWalletWindowRef { get; set; }
    private CreateWalletWindow CreateWalletWindowRef { get => _createWalletWindowRef; }
    private List<Wallet> LastOnReadResult { get; set; }

    private int PageSize { get; set; } = 10;
    /// <summary>
    /// Telerik shows the null entry as an option to display all rows.
    /// </summary>
    private List<int?> PageSizes { get; set; } = new List<int?>()
    {
        5,
        10,
        25,
        50,
        null
    };

    private async Task GetWallets(GridReadEventArgs args)
    {
        var apiReturn = await _adminUsersApiClient.GetPagedWallets(args.Request);

        if (apiReturn.Success)
        {
            // Holds the page most recently returned, replaced on every successful read.
            LastOnReadResult = apiReturn.Result.Results;

            args.Data = apiReturn.Result.Results;
            args.Total = apiReturn.Result.Count;
        }
        else
        {
            // On failure args.Data and args.Total stay unset, so the grid gets no new rows.
            _dispatcher.Dispatch(new Notify("error", $"Error getting wallets: {apiReturn.ErrorMessage}", null, true, true, 15000));
        }
    }

    private async Task OnGridInit(GridStateEventArgs<Wallet> args)
    {
        var savedState = await _localStorageService.GetItemAsync<GridState<Wallet>>("UserManagementGridState");
        // Leaving args.GridState untouched when nothing was saved keeps the grid's defaults.
        if (savedState is not null)
        {
            args.GridState = savedState;
        }
    }

    private async Task OnGridChanged(GridStateEventArgs<Wallet> args)
    {
        await _localStorageService.SetItemAsync("UserManagementGridState", args.GridState);
    }

    private void CreateUser()
    {
        CreateWalletWindowRef.ShowWindow();
    }

    private async Task RefreshGrid()
    {
        // Re-applying the unchanged state makes the grid read again, refetching the current page.
        await GridRef.SetStateAsync(GridRef.GetState());
    }

    private async Task ResetState()
    {
        await _localStorageService.RemoveItemAsync("UserManagementGridState");
        // A null state returns the grid to its default layout.
        await GridRef.SetStateAsync(null);
    }
}
