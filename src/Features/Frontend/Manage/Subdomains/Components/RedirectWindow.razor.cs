/*
 * Drives a dialog that changes where a subdomain resolves through an on-chain transaction, then
 * confirms the change by resolving the name. Open resets all state and builds a fresh form model.
 * Submit sends the transaction and either stores its hash or raises a warning. Check takes a
 * growing count and resolves the full domain, until the result matches the expected target or the
 * count reaches 100. On a match it writes the new redirect names into the shared Subdomain object,
 * logs an analytics event, notifies the parent and hides the dialog.
 */
using Blazor.Analytics;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Models;
using ZenmeLin.BlazorWasm.Features.Frontend.Models;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.Common;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Web3Lib;
using Fluxor;
using Majorsoft.Blazor.Components.Timer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Nethereum.Web3;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Subdomains.Components;

public partial class RedirectWindow
{
    [Parameter]
    [EditorRequired]
    public SubdomainExt Subdomain { get; set; }
    [Parameter]
    public EventCallback TransactionComplete { get; set; }
    
    [Inject]
    private IEthChainConfig _ethChainConfig { get; set; }
    
    [Inject]
    private IAnalytics _analytics { get; set; }
    
    [Inject]
    private IAuthenticatedApiClient _authenticatedApiClient { get; set; }
    
    [Inject]
    private IDispatcher _dispatcher { get; set; }
    
    [Inject]
    private ITransactionHandler _transactionHandler { get; set; }

    /// <summary>
    /// A non-null TransactionHash marks a submitted transaction that is waiting for confirmation;
    /// Open and a confirmed match both clear it.
    /// </summary>
    private bool TransactionPending { get; set; }
    private bool MaxChecksExhausted { get; set; }
    private string TransactionHash { get; set; }
    
    private bool Visible { get; set; }
    private RedirectModel RedirectModel { get; set; }
    private EditContext EditContext { get; set; }

    /// <summary>
    /// Must run before Submit or Check, since both read RedirectModel, which stays null until then.
    /// </summary>
    public void Open()
    {
        TransactionPending = false;
        MaxChecksExhausted = false;
        TransactionHash = null;
        // Each opening gets a new model and an EditContext tied to it, so input from an earlier
        // attempt never carries over.
        RedirectModel = new RedirectModel();
        EditContext = new EditContext(RedirectModel);
        Visible = true;
    }

    private void Close()
    {
        Visible = false;
    }

    private async Task Submit()
    {
        // Rendering before the await shows the pending state while the transaction call runs.
        TransactionPending = true;
        StateHasChanged();
        
        // TokenId is nullable, so .Value throws if the subdomain has no token id.
        var redirectSubdomainResult = await _transactionHandler.RedirectSubdomain(Subdomain.TokenId.Value, 
            RedirectModel.ActualAddress);
        if (redirectSubdomainResult.Success)
        {
            TransactionHash = redirectSubdomainResult.Result;
        }
        else
        {
            _dispatcher.Dispatch(new Notify("warning", "There was an issue submitting your transaction: " +
                                                       redirectSubdomainResult.ErrorMessage));
        }

        TransactionPending = false;
        StateHasChanged();
    }
    
    private async Task Check(ulong occurence)
    {
        // Counts 0 to 99 each resolve once; a call with count 100 only flags exhaustion.
        if (occurence >= 100)
        {
            MaxChecksExhausted = true;
            StateHasChanged();
            return;
        }

        var checkTransaction = await _authenticatedApiClient.ResolveEns(Subdomain.FullDomain);
        // A successful resolution that matches neither target changes nothing, and the dialog
        // keeps waiting.
        if (checkTransaction.Success)
        {
            // A self-redirect expects the owner's address, any other the entered address; ignoring
            // case lets differently cased forms of one hex address compare equal.
            if ((RedirectModel.RedirectToSelf && string.Equals(checkTransaction.Result, Subdomain.Owner, StringComparison.OrdinalIgnoreCase)) ||
                !RedirectModel.RedirectToSelf && string.Equals(checkTransaction.Result, RedirectModel.ActualAddress, StringComparison.OrdinalIgnoreCase))
            {
                _dispatcher.Dispatch(new Notify("success", "The redirection has been applied."));
                _dispatcher.Dispatch(new Confetti());
                Subdomain.RedirectAddress = checkTransaction.Result;

                // With a redirect in place, the names are the resolved address and its pretty
                // form; otherwise they fall back to the owner's names.
                if (Subdomain.IsRedirected)
                {
                    Subdomain.RedirectCopyName = checkTransaction.Result;
                    Subdomain.RedirectPrettyName = checkTransaction.Result.ToPrettyName();
                }
                else
                {
                    Subdomain.RedirectCopyName = Subdomain.OwnerCopyName;
                    Subdomain.RedirectPrettyName = Subdomain.OwnerPrettyName;
                }
                
                TransactionPending = false;
                MaxChecksExhausted = false;
                TransactionHash = null;
                
                _analytics.TrackEvent("SubdomainRedirected", new {
                    Subdomain = Subdomain.FullDomain, 
                    RedirectAddress = RedirectModel.ActualAddress
                });
                        
                await TransactionComplete.InvokeAsync();
                Close();
            }
        }
        else
        {
            // The hash is kept, so the timer checks again on its next tick.
            _dispatcher.Dispatch(new Notify("error", "There was an issue checking your transaction status: " +
                                                     checkTransaction.ErrorMessage));
            
            StateHasChanged();
        }
    }
}
