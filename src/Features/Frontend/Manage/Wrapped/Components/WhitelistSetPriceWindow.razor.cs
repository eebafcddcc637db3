/*
 * Lets the user set a wrapped domain's whitelist mint price by sending a transaction, then
 * confirms it by reading the price back from the API. Open resets the state and loads the current
 * price, converted from wei to ether. Submit sends the entered amount in wei and stores the
 * returned hash. Check compares the API price with the entered amount; on a match it notifies,
 * updates DomainInfo, raises TransactionComplete and closes. Open must run before Submit or Check,
 * because DomainPriceModel is only created there.
 */
using Blazor.Analytics;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Models;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Web3Lib;
using Fluxor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Nethereum.Util;
using Nethereum.Web3;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Components
{
    public partial class WhitelistSetPriceWindow : ComponentBase
    {
        [Parameter]
        [EditorRequired]
        public TokenInfoExt DomainInfo { get; set; }
        [Parameter]
        public EventCallback TransactionComplete { get; set; }
        [Inject] private IEthChainConfig _ethChainConfig { get; set; }
        [Inject] private IAnalytics _analytics { get; set; }
        [Inject] private IAuthenticatedApiClient _authenticatedApiClient { get; set; }
        [Inject] private IDispatcher _dispatcher { get; set; }
        [Inject] private ITransactionHandler _transactionHandler { get; set; }
        
        private bool TransactionPending { get; set; }
        private bool MaxChecksExhausted { get; set; }
        private string TransactionHash { get; set; }
        
        private bool Visible { get; set; }

        private DomainPriceModel DomainPriceModel { get; set; }
        private EditContext EditContext { get; set; }

        public void Open()
        {
            TransactionPending = false;
            MaxChecksExhausted = false;
            TransactionHash = null;
            DomainPriceModel = new DomainPriceModel();
            // Only a positive stored price is copied into the form; zero leaves MintPrice at the
            // model's default.
            if (DomainInfo.WhitelistPrice > 0)
            {
                DomainPriceModel.MintPrice = Web3.Convert.FromWei(DomainInfo.WhitelistPrice);
            }
            // A new EditContext is built around the new model, so validation state from an earlier
            // opening is not carried over.
            EditContext = new EditContext(DomainPriceModel);
            Visible = true;
        }

        private void Close()
        {
            Visible = false;
        }
        
        private async Task Submit()
        {
            TransactionPending = true;
            // Rendering before the await shows the pending state while the transaction call is in
            // progress.
            StateHasChanged();
            
            // The entered ether amount is converted to wei, so 0.05 becomes 50000000000000000.
            var setPriceResult = await _transactionHandler.SetWhitelistMintPrice(DomainInfo.Id, Web3.Convert.ToWei(DomainPriceModel.MintPrice));
            if (setPriceResult.Success)
            {
                TransactionHash = setPriceResult.Result;
            }
            else
            {
                _dispatcher.Dispatch(new Notify(ThemeColor: "warning", Text: $"There was an issue submitting your transaction: {setPriceResult.ErrorMessage}"));
            }

            // Pending is cleared on both outcomes; after a success, the stored TransactionHash is
            // the state that remains.
            TransactionPending = false;
            StateHasChanged();
        }
        
        /// <summary>
        /// occurence is the number of checks the caller reports; at 100 or more, no request is made
        /// and MaxChecksExhausted is set instead.
        /// </summary>
        private async Task Check(ulong occurence)
        {
            // If we've exhausted our max checks, display the skeleton loader (example transaction progress) expecting the price change to come through soon
            if (occurence >= 100)
            {
                MaxChecksExhausted = true;
                StateHasChanged();
                return;
            }

            var getPriceResult = await _authenticatedApiClient.GetWhitelistDomainMintPrice(DomainInfo.Id);
            if (getPriceResult.Success)
            {
                // The match uses exact wei equality. A stale price does not match, so nothing
                // changes and a later check can try again.
                if (getPriceResult.Result == Web3.Convert.ToWei(DomainPriceModel.MintPrice))
                {
                    _dispatcher.Dispatch(new Notify(ThemeColor: "success", Text: $"The new price of Ξ {DomainPriceModel.MintPrice:0.00##} has been set."));
                    _dispatcher.Dispatch(new Confetti());
                    // Updating DomainInfo means a later Open loads the new price.
                    DomainInfo.WhitelistPrice = getPriceResult.Result;
                    TransactionPending = false;
                    MaxChecksExhausted = false;
                    TransactionHash = null;

                    _analytics.TrackEvent("SetPrice", new {DomainName = DomainInfo.Domain, Price = DomainPriceModel.MintPrice});
                    // The parent's callback is awaited before the window hides.
                    await TransactionComplete.InvokeAsync();
                    Close();
                }
            }
            else
            {
                _dispatcher.Dispatch(new Notify(ThemeColor: "error", Text: $"There was an issue checking your transaction status: {getPriceResult.ErrorMessage}"));
                // The hash is kept, so the timer checks again on its next tick.
                StateHasChanged();
            }                    
        }
    }
}
