/*
 * A Blazor window that submits a transaction setting the connected wallet's reverse resolution to
 * the given subdomain, then confirms it by asking the API for the wallet's reverse name. Submit
 * stores the returned transaction hash, and each Check call compares the API result with the
 * subdomain, giving up once its attempt count reaches 100. On a match it notifies, confetti plays,
 * the wallet's display name is updated, TransactionComplete is raised and the window closes.
 */
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Frontend.Models;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Features.Stores.WalletActions;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.Web3Lib;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Subdomains.Components;

public partial class ReverseResolveWindow : FluxorComponent
{
    [Parameter]
    [EditorRequired]
    public SubdomainExt Subdomain { get; set; }

    [Parameter]
    public EventCallback<string> TransactionComplete { get; set; }

    private bool TransactionPending { get; set; }
    private bool MaxChecksExhausted { get; set; }
    /// <summary>
    /// Holds the hash from a successful submission; cleared by Open and by a confirmed Check.
    /// </summary>
    private string TransactionHash { get; set; }

    private bool Visible { get; set; }

    /// <summary>
    /// Resetting first means a reopened window shows no earlier hash or exhausted state.
    /// </summary>
    public void Open()
    {
        TransactionPending = false;
        MaxChecksExhausted = false;
        TransactionHash = null;
        
        Visible = true;
    }

    private void Close()
    {
        Visible = false;
    }

    private async Task Submit()
    {
        TransactionPending = true;
        // Rendering before the await lets the pending state show while the handler works.
        StateHasChanged();

        var transaction = await _transactionHandler.SetReverseResolver(Subdomain.FullDomain);
        if (transaction.Success)
        {
            TransactionHash = transaction.Result;
        }
        else
        {
            _dispatcher.Dispatch(new Notify("warning", $"There was an issue submitting your transaction: {transaction.ErrorMessage}"));
        }

        // Cleared on both paths; after a failure the hash stays null.
        TransactionPending = false;
        StateHasChanged();
    }

    private async Task Check(ulong occurence)
    {
        // Attempt 100 or later makes no API call, only sets the exhausted flag and rerenders.
        if (occurence >= 100UL)
        {
            MaxChecksExhausted = true;
            StateHasChanged();

            return;
        }

        var reverse = await _authenticatedApiClient.ReverseResolve(_walletState.Value.SelectedAccount);
        // A successful call returning a different name changes nothing and does not rerender, so a
        // later call retries.
        if (reverse.Success)
        {
            // Case is ignored, so "Foo.eth" matches "foo.eth".
            if (string.Equals(reverse.Result, Subdomain.FullDomain, StringComparison.OrdinalIgnoreCase))
            {
                _dispatcher.Dispatch(new Notify("success", $"The reverse resolution has been applied."));
                _dispatcher.Dispatch(new Confetti());
                _dispatcher.Dispatch(new SetSelectedAccountPrettyName(reverse.Result));

                TransactionPending = false;
                MaxChecksExhausted = false;
                TransactionHash = null;

                _analytics.TrackEvent("SubdomainReverseRecordSet", new { seltetecSubdomain = Subdomain.FullDomain });

                // Awaited before Close, so the parent handles completion while the window is still
                // visible.
                await TransactionComplete.InvokeAsync(reverse.Result);
                Close();
            }
        }
        else
        {
            _dispatcher.Dispatch(new Notify("error", $"There was an issue checking your transaction status: {reverse.ErrorMessage}"));
            // The hash is kept, so the timer checks again on its next tick.
            StateHasChanged();
        }
    }

    [Inject] private IEthChainConfig _ethChainConfig { get; set; }
    [Inject] private Blazor.Analytics.IAnalytics _analytics { get; set; }
    [Inject] private Fluxor.IState<WalletState> _walletState { get; set; }
    [Inject] private IAuthenticatedApiClient _authenticatedApiClient { get; set; }
    [Inject] private Fluxor.IDispatcher _dispatcher { get; set; }
    [Inject] private ITransactionHandler _transactionHandler { get; set; }
}
