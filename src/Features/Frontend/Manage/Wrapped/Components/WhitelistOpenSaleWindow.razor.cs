/*
 * Code-behind for a modal window that sends a transaction to set a token's subdomain mint price to
 * 0.1 ether, then polls the API until the token reports a positive price. Open resets the shared
 * state and shows the window. Submit sends the transaction and keeps the returned hash. Check
 * takes an attempt count and queries the token once per call, stopping at 100. Once a price above
 * zero appears, it notifies the user, copies the price into DomainInfo, raises TransactionComplete
 * and closes.
 */
using Blazor.Analytics;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Models;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.Web3Lib;
using Fluxor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Nethereum.Web3;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Components;

public partial class WhitelistOpenSaleWindow
{
    [Parameter, EditorRequired]
    public TokenInfoExt DomainInfo { get; set; }

    [Parameter]
    public EventCallback TransactionComplete { get; set; }

    private bool TransactionPending { get; set; }

    private bool MaxChecksExhausted { get; set; }

    private string TransactionHash { get; set; }

    private bool Visible { get; set; }

    public void Open()
    {
        // Clears any earlier run so the window never reopens showing an old hash or the exhausted
        // flag.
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
        // Re-renders before the await, so the pending state is visible while the transaction is
        // sent.
        StateHasChanged();

        // ToWei turns 0.1 ether into 100000000000000000 wei.
        var result = await _transactionHandler.SetSubdomainMintPrice(DomainInfo.Id, Web3.Convert.ToWei(0.1));
        if (result.Success)
        {
            TransactionHash = result.Result;
        }
        else
        {
            _dispatcher.Dispatch(new Notify("warning", $"There was an issue submitting your transaction: {result.ErrorMessage}"));
        }

        TransactionPending = false;
        StateHasChanged();
    }

    private async Task Check(ulong occurence)
    {
        // Counts 0 through 99 query the API; any count of 100 or more only sets the flag.
        if (occurence >= 100)
        {
            MaxChecksExhausted = true;
            StateHasChanged();
            return;
        }

        var tokenInfoResult = await _apiClient.GetTokenInfos(new() { DomainInfo.Id });
        if (tokenInfoResult.Success)
        {
            var found = tokenInfoResult.Result.SingleOrDefault(x => x.Id == DomainInfo.Id);
            // A missing entry or a price of zero leaves every field as it was, so the next call
            // can check again.
            if (found != null)
            {
                if (found.Price > 0)
                {
                    _dispatcher.Dispatch(new Notify("success", $"The domain {DomainInfo.Domain}.eth has been reopened for sale."));
                    _dispatcher.Dispatch(new Confetti());

                    // Writes into the parent's DomainInfo object, so the parent sees the new
                    // price.
                    DomainInfo.Price = found.Price;

                    TransactionPending = false;
                    MaxChecksExhausted = false;
                    TransactionHash = null;

                    _analytics.TrackEvent("SaleOpened", new { domain = DomainInfo.Domain });
                    await TransactionComplete.InvokeAsync();
                    Close();
                }
            }
        }
        else
        {
            _dispatcher.Dispatch(new Notify("error", $"There was an issue checking your transaction status: {tokenInfoResult.ErrorMessage}"));
            // The hash is kept, so the timer checks again on its next tick.
            StateHasChanged();
        }
    }

    [Inject] private IEthChainConfig _ethChainConfig { get; set; }
    [Inject] private IAnalytics _analytics { get; set; }
    [Inject] private IApiClient _apiClient { get; set; }
    [Inject] private IDispatcher _dispatcher { get; set; }
    [Inject] private ITransactionHandler _transactionHandler { get; set; }
}
