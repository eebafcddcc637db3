/*
 * Loads the connected wallet's whitelist entry for one domain and lets the user open a mint window
 * for a chosen subdomain prefix. On initialization it builds the form model and its edit context,
 * starts a whitelist fetch, and starts a new fetch whenever a SetAccessLevel action is dispatched.
 * A fetch runs only when the wallet is enabled, signed and carries the VerifiedEthereum access
 * flag. The result is stored for rendering and summarized as a notification. Mint opens the
 * referenced window with the entered prefix, but only when the wallet is on the configured chain.
 */
using ZenmeLin.ApiClient;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Common.Utility;
using ZenmeLin.Web3Lib;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Models;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Features.Stores.WalletActions;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System;
using System.Threading.Tasks;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Components;

public partial class MaxQuantityWhitelistMintCard : FluxorComponent
{
    /// <summary>
    /// The domain whose Id and TokenId key the whitelist query; it is read on every fetch.
    /// </summary>
    [Parameter,
     EditorRequired]
    public TopLevelDomain Domain { get; set; }

    [Inject]
    private IDispatcher _dispatcher { get; set; }

    [Inject]
    private IAuthenticatedApiClient _authenticatedApiClient { get; set; }

    [Inject]
    private IEthChainConfig _ethChainConfig { get; set; }

    [Inject]
    private IState<WalletState> _walletState { get; set; }
    
    /// <summary>
    /// True while a whitelist fetch is in flight; cleared once the result or error has been
    /// handled.
    /// </summary>
    private bool Loading { get; set; }

    /// <summary>
    /// Null until a successful fetch, and reset to null at the start of each fetch so earlier data
    /// isn't shown while loading.
    /// </summary>
    private MaxQuantityWhitelistEntryStateForAddressAndDomain WhitelistEntryState { get; set; }

    private EditContext EditContext { get; set; }

    /// <summary>
    /// Form model bound through EditContext; its Prefix is what Mint hands to the window.
    /// </summary>
    private RegisterSubdomainModel RegisterSubdomainModel { get; set; }

    private MaxQuantityWhitelistMintSubdomainWindow _maxQuantityWhitelistMintSubdomainWindowRef { get; set; }
    private MaxQuantityWhitelistMintSubdomainWindow MaxQuantityWhitelistMintSubdomainWindowRef => _maxQuantityWhitelistMintSubdomainWindowRef;

    protected override void OnInitialized()
    {
        base.OnInitialized();

        RegisterSubdomainModel = new RegisterSubdomainModel();
        EditContext = new EditContext(RegisterSubdomainModel);

        GetWhitelistSpots();

        // A change of access level can satisfy the fetch guard, so the whitelist is requested
        // again.
        SubscribeToAction<SetAccessLevel>(((action) =>
        {
            GetWhitelistSpots();
        }));
    }

    private async Task GetWhitelistSpots()
    {
        if (_walletState.Value.Enabled && _walletState.Value.Signed && _walletState.Value.AccessLevel.HasFlag(AccessLevel.VerifiedEthereum))
        {
            Loading = true;
            WhitelistEntryState = null;
            // Renders the loading state before awaiting the API call.
            StateHasChanged();

            var result = await _authenticatedApiClient.GetFinalMaxQuantityWhitelistEntriesForAddressAndDomain(Domain.Id, Domain.TokenId);
            if (result.Success)
            {
                WhitelistEntryState = result.Result;

                if (result.Result.IsWhitelisted)
                {
                    // Zero gets its own message; any other count is formatted with N0, so 1200
                    // shows as "1,200" in an English culture.
                    if (result.Result.MintsRemaining == 0)
                    {
                        _dispatcher.Dispatch(new Notify("info", $"You have no more mints remaining on the whitelist."));
                    }
                    else
                    {
                        _dispatcher.Dispatch(new Notify("info", $"You have {result.Result.MintsRemaining:N0} mints remaining on the whitelist."));
                    }
                }
                else
                {
                    _dispatcher.Dispatch(new Notify("info", $"Unforunately, you haven't been granted a spot on the whitelist."));
                }
            }
            else
            {
                _dispatcher.Dispatch(new Notify("error", $"There was an issue loading your whitelist status: " + result.ErrorMessage));
            }

            Loading = false;
            // The fetch is started from initialization and from an action callback without being
            // awaited, so the component re-renders itself here.
            StateHasChanged();
        }
    }

    private void Mint()
    {
        // Unlike the fetch, minting also requires the selected chain to match the configured chain
        // id; otherwise nothing happens.
        if (_walletState.Value.Enabled && _walletState.Value.Signed && _walletState.Value.SelectedChain == _ethChainConfig.ChainId)
        {
            MaxQuantityWhitelistMintSubdomainWindowRef.Show(RegisterSubdomainModel.Prefix);
        }
    }
}
