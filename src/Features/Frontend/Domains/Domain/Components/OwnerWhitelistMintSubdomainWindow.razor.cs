/*
 * A modal window lets a token's owner mint a subdomain for free to an address, which starts as the
 * selected wallet account. Show stores the subdomain, resets the mint state and asks the API
 * whether the full name is still available. On the first Show it also subscribes to access-level
 * changes, so a wallet that connects later triggers the check. Submit sends the mint through the
 * transaction handler and keeps the returned hash. CheckComplete then queries availability with a
 * running count, treating a name that is no longer available as success and stopping at a count of
 * 100.
 */
using Telerik.Blazor.Components;

using Telerik.Blazor;

using ZenmeLin.Web3Lib;

using ZenmeLin.BlazorWasm.Features.Frontend.Components;

using ZenmeLin.Common.Enums;

using Fluxor.Blazor.Web.Components;

using Fluxor;

using ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Models;

using ZenmeLin.ApiClient;

using ZenmeLin.Web3Lib.Handlers;

using ZenmeLin.BlazorWasm.Features.Stores;

using Microsoft.AspNetCore.Components;

using ZenmeLin.BlazorWasm.Features.Stores.UIActions;

using System.Threading.Tasks;

using Blazor.Analytics;

using ZenmeLin.BlazorWasm.Features.Stores.WalletActions;

using ZenmeLin.BlazorWasm.Features.Components;

using Microsoft.AspNetCore.Components.Forms;

using ZenmeLin.BlazorWasm.Handlers;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Components;


public partial class OwnerWhitelistMintSubdomainWindow : FluxorComponent
{
    [Inject]
    private IAnalytics _analytics { get; set; } = default!;

    [Inject]
    private ITransactionHandler _transactionHandler { get; set; } = default!;
    
    [Inject]
    private IDispatcher _dispatcher { get; set; } = default!;

    [Inject]
    private IAuthenticatedApiClient _authenticatedApiClient { get; set; } = default!;

    [Inject]
    private IState<WalletState> _walletState { get; set; } = default!;

    [Inject]
    private IEthChainConfig _ethChainConfig { get; set; } = default!;

    /// <summary>
    /// Id is passed to the mint and Domain builds the full name checked for availability.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public TokenInfoExt TokenInfo { get; set; } = default!;

    /// <summary>
    /// Raised only after the name is seen as taken, before the window closes.
    /// </summary>
    [Parameter]
    public EventCallback RegistrationSuccess { get; set; } = default!;

    private string Subdomain { get; set; } = default!;
    private bool Visible { get; set; } = false;
        
    private bool Loading { get; set; } = false;
    
    /// <summary>
    /// True while the wallet is asked to sign; Submit clears it on success and on failure.
    /// </summary>
    private bool TransactionWithUser { get; set; }

    /// <summary>
    /// Set once CheckComplete reaches its limit; Show, Refresh and a confirmed registration clear
    /// it.
    /// </summary>
    private bool MaxChecksExhausted { get; set; }

    /// <summary>
    /// A non-null hash means a mint was sent and confirmation is still awaited.
    /// </summary>
    private string? TransactionHash { get; set; }
    
    private bool DomainAvailable { get; set; }

    private MintToModel MintToModel { get; set; } = default!;
    
    private EditContext EditContext { get; set; } = default!;

    /// <summary>
    /// Keeps repeated Show calls on the same instance from adding another SetAccessLevel handler
    /// each time.
    /// </summary>
    private bool HasSubscribed { get; set; } = false;

    public void Show(string subdomain)
    {

        Subdomain = subdomain;

        MintToModel = new ()
        {
            Address = _walletState.Value.SelectedAccount
        };

        // A fresh EditContext is bound to the new model, so the form edits this Show's address.
        EditContext = new EditContext(MintToModel);

        TransactionWithUser = false;
        MaxChecksExhausted = false;
        TransactionHash = null;
        
        Visible = true;

        Refresh();
        
        if(!HasSubscribed)
        {
            SubscribeToAction<SetAccessLevel>(action =>
            {
                // A mint with the wallet or pending is left to finish, since the reload would drop
                // its hash.
                if (!TransactionWithUser && TransactionHash == null)
                    Refresh();
            });

            HasSubscribed = true;
        }
        
        StateHasChanged();
    }
        
    private async Task Refresh()
    {
            
        // Nothing is queried while the wallet is disconnected or the window is hidden; a later
        // SetAccessLevel runs this again.
        if (_walletState.Value.AccessLevel.HasFlag(AccessLevel.Connected) && Visible)
        {
            Loading = true;
                
            TransactionWithUser = false;
            MaxChecksExhausted = false;
            TransactionHash = null;
            
            StateHasChanged();
                
            await CheckAvailability();

            Loading = false;
                
            StateHasChanged();
        }
    }

    private async Task CheckAvailability()
    {
        
        //Get the current status of the subdomain
        var statusResult = await _authenticatedApiClient.CheckEnsAvailable(Subdomain + "." + TokenInfo.Domain + ".eth");
        if(statusResult.Success)
        {
            DomainAvailable = statusResult.Result;
        }
        else
        {
            // The window closes on a failed lookup instead of showing an availability it could not
            // confirm.
            _dispatcher.Dispatch(new Notify("error", "There was an error getting subdomain details: " + statusResult.ErrorMessage, CloseAfter: 15 * 1000));

            Visible = false;
            StateHasChanged();
        }
    }

    private void Cancel()
    {
        Visible = false;
        StateHasChanged();
    }

    private async Task Submit()
    {
            
        //Start transaction minting...
        TransactionWithUser = true;
        StateHasChanged();
        
        // The mint goes to the address in the form; its hash is only stored, and confirmation
        // comes from CheckComplete.
        var result = await _transactionHandler.MintWhitelistSubdomain(0, TokenInfo.Id, Subdomain, new(), MintToModel.Address);
        if(result.Success)
        {
            TransactionWithUser = false;
            TransactionHash = result.Result;
            StateHasChanged();
        }
        else
        {
            _dispatcher.Dispatch(new Notify("warning", "There was an error registering your subdomain: " + result.ErrorMessage, CloseAfter: 15 * 1000));
            TransactionWithUser = false;
            StateHasChanged();
        }

    }
    
        
    private async Task CheckComplete(ulong occurence)
    {

        // At a count of 100 or more no further query is made and MaxChecksExhausted is set.
        if(occurence >= 100)
        {
            MaxChecksExhausted = true;
            StateHasChanged();
            return;
        }
        
        //Get the current status of the subdomain
        var statusResult = await _authenticatedApiClient.CheckEnsAvailable(Subdomain + "." + TokenInfo.Domain + ".eth");
        if(statusResult.Success)
        {
            // A successful lookup that still reports the name available means the mint is not yet
            // seen, so nothing changes.
            if(statusResult.Result == false) //No longer available
            {
                _dispatcher.Dispatch(new Notify("success", "The subdomain has been registered.", CloseAfter: 15 * 1000));
            
                TransactionWithUser = false;
                MaxChecksExhausted = false;
                TransactionHash = null;
            
                _analytics.TrackEvent("SubdomainMinted", new
                {
                    Subdomain,
                    MintPrice = 0  //This is always going to be a free mint for an owner
                });
            
                await RegistrationSuccess.InvokeAsync();
                
                _dispatcher.Dispatch(new Confetti());

                // Cancel hides the window after the callback and confetti.
                Cancel();
            }
        }
        else
        {
            _dispatcher.Dispatch(new Notify("error", "There was an error checking the status of your transaction: " + statusResult.ErrorMessage, CloseAfter: 15 * 1000));
            // The hash is kept, so the timer checks again on its next tick.
            StateHasChanged();
        }
        
    }

}
