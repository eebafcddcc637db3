/*
 * Shows a modal window that unwraps one domain token and then polls until the unwrap shows up in
 * the API. A parent calls Open to reset the state and show the window. Submit sends the unwrap
 * through the transaction handler and, on success, stores the transaction hash, which switches the
 * content to a progress view with an Etherscan link and lets the timer start. On each timer tick
 * Check looks up the token, and once its holder is no longer the wrapper contract it notifies,
 * raises TransactionComplete and closes. The four flag properties are shared by all of these
 * methods and decide which of three views is drawn.
 */
using Blazor.Analytics;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Models;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.Common.Models.Contract;
using ZenmeLin.Web3Lib;
using Fluxor;
using Majorsoft.Blazor.Components.Timer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Numerics;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Components
{
    public class WithdrawWindow : ComponentBase
    {
        [Inject]
        private IEthChainConfig _ethChainConfig { get; set; }

        [Inject]
        private IAnalytics _analytics { get; set; }

        [Inject]
        private IApiClient _apiClient { get; set; }

        [Inject]
        private IDispatcher _dispatcher { get; set; }

        [Inject]
        private ITransactionHandler _transactionHandler { get; set; }

        /// <summary>
        /// The title, the unwrap request and every status check read this, so a null value throws
        /// on the first render.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public TokenInfoExt DomainInfo { get; set; }

        /// <summary>
        /// Raised once with DomainInfo after the unwrap is seen, and before the window closes.
        /// </summary>
        [Parameter]
        public EventCallback<TokenInfoExt> TransactionComplete { get; set; }


        /// <summary>
        /// True from the start of Submit until the handler returns. It disables both buttons and
        /// hides the close action.
        /// </summary>
        private bool TransactionPending { get; set; }

        /// <summary>
        /// Set once the poll count reaches 100. It outranks the other states in rendering and makes
        /// the close action show even while a hash is held.
        /// </summary>
        private bool MaxChecksExhausted { get; set; }

        /// <summary>
        /// Null until Submit succeeds. A non-null value selects the progress view, builds the
        /// Etherscan link and enables the timer.
        /// </summary>
        private string TransactionHash { get; set; }

        /// <summary>
        /// Bound two-way to the window, and the VisibleChanged handler keeps it in step when the
        /// window's own close action is used.
        /// </summary>
        private bool Visible { get; set; }

        /// <summary>
        /// Renders the polling timer as a sibling after the window rather than inside it, so the
        /// timer stays in the tree whichever view the window shows.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikWindow>(0);
            builder.AddAttribute(1, "Centered", true);
            builder.AddAttribute(2, "Modal", true);
            builder.AddAttribute(3, "Draggable", false);
            builder.AddAttribute(4, "Width", "450px");
            builder.AddAttribute(5, "Visible", Visible);
            builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { Visible = value; }));
            builder.AddAttribute(7, "WindowTitle", (RenderFragment)(title =>
            {
                title.AddMarkupContent(8, "Unwrap - ");
                title.AddContent(9, DomainInfo.Domain);
                title.AddMarkupContent(10, "<span>.eth</span>");
            }));
            builder.AddAttribute(11, "WindowActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<WindowAction>(12);
                actions.AddAttribute(13, "Name", "Close");
                // Worked case: pending with no hash hides the close action, and once a hash is
                // held it stays hidden unless checks run out. With neither pending nor a hash, it
                // shows.
                actions.AddAttribute(14, "Hidden", !MaxChecksExhausted && (TransactionPending || TransactionHash != null));
                actions.CloseComponent();
            }));
            builder.AddAttribute(15, "WindowContent", (RenderFragment)(content =>
            {
                content.OpenElement(16, "div");
                content.AddAttribute(17, "class", "d-grid");
                // Views are chosen in priority order: exhausted checks, then a held hash, then the
                // submit form.
                if (MaxChecksExhausted)
                {
                    content.OpenComponent<ContentSkeleton>(18);
                    content.AddAttribute(19, "Key", "WithdrawMaxChecksExhausted");
                    content.AddAttribute(20, "Quantity", 3);
                    content.AddAttribute(21, "Class", "mx-auto");
                    content.CloseComponent();
                    content.OpenElement(22, "div");
                    content.AddAttribute(23, "class", "ms-auto");
                    content.OpenComponent<TelerikButton>(24);
                    content.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                    content.AddAttribute(26, "Icon", "fa-solid fa-square-xmark");
                    content.AddAttribute(27, "ThemeColor", "error");
                    content.AddAttribute(28, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(29, "Cancel");
                    }));
                    content.CloseComponent();
                    content.CloseElement();
                }
                else if (TransactionHash != null)
                {
                    content.OpenComponent<ContentSkeleton>(30);
                    content.AddAttribute(31, "Key", "WithdrawTransactionPending");
                    content.AddAttribute(32, "Quantity", 3);
                    content.AddAttribute(33, "Class", "mx-auto");
                    content.CloseComponent();
                    content.OpenComponent<TelerikLoader>(34);
                    content.AddAttribute(35, "Size", "lg");
                    content.AddAttribute(36, "ThemeColor", "primary");
                    content.AddAttribute(37, "Type", LoaderType.ConvergingSpinner);
                    content.AddAttribute(38, "Class", "mx-auto mb-3");
                    content.CloseComponent();
                    content.OpenElement(39, "div");
                    content.AddAttribute(40, "class", "mx-auto");
                    content.OpenElement(41, "a");
                    content.AddAttribute(42, "class", "btn btn-primary");
                    content.AddAttribute(43, "role", "button");
                    content.AddAttribute(44, "target", "_blank");
                    // The configured base URL must end with a slash, since only "tx/" and the hash
                    // are appended to it.
                    content.AddAttribute(45, "href", _ethChainConfig.EtherscanBaseUrl + "tx/" + TransactionHash);
                    content.AddMarkupContent(46, "<i class=\"fa-duotone fa-arrow-up-right-from-square me-2\"></i>\n                        View Transaction\n                    ");
                    content.CloseElement();
                    content.CloseElement();
                }
                else
                {
                    content.OpenComponent<ContentSkeleton>(47);
                    content.AddAttribute(48, "Key", "WithdrawInfo");
                    content.AddAttribute(49, "Quantity", 3);
                    content.AddAttribute(50, "Class", "mx-auto");
                    content.CloseComponent();
                    content.OpenElement(51, "div");
                    content.AddAttribute(52, "class", "ms-auto");
                    content.OpenComponent<TelerikButton>(53);
                    content.AddAttribute(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                    content.AddAttribute(55, "Icon", "fa-duotone fa-gift");
                    content.AddAttribute(56, "ThemeColor", "success");
                    // Disabled while waiting on the handler, so the unwrap cannot be sent twice
                    // from this form.
                    content.AddAttribute(57, "Enabled", !TransactionPending);
                    content.AddAttribute(58, "ChildContent", (RenderFragment)(button =>
                    {
                        if (TransactionPending)
                        {
                            button.AddMarkupContent(59, "<span>Confirm Transaction...</span>");
                        }
                        else
                        {
                            button.AddMarkupContent(60, "<span>Unwrap</span>");
                        }
                    }));
                    content.CloseComponent();
                    content.AddMarkupContent(61, "\n                    ");
                    content.OpenComponent<TelerikButton>(62);
                    content.AddAttribute(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                    content.AddAttribute(64, "Icon", "fa-solid fa-square-xmark");
                    content.AddAttribute(65, "Enabled", !TransactionPending);
                    content.AddAttribute(66, "ThemeColor", "error");
                    content.AddAttribute(67, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(68, "Cancel");
                    }));
                    content.CloseComponent();
                    content.CloseElement();
                }
                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(69, "\n\n");
            builder.OpenComponent<AdvancedTimer>(70);
            builder.AddAttribute(71, "OnIntervalElapsed", EventCallback.Factory.Create<ulong>(this, Check));
            // 10000 ms between ticks and at most 100 occurrences, so polling covers about 100 × 10
            // s = 1000 s, just under 17 minutes.
            builder.AddAttribute(72, "IntervalInMilisec", 10000d);
            builder.AddAttribute(73, "Occurring", Times.Exactly(100));
            builder.AddAttribute(74, "AutoStart", false);
            // The timer runs only while there is a hash to watch. Clearing TransactionHash on
            // success stops further polling.
            builder.AddAttribute(75, "IsEnabled", TransactionHash != null);
            builder.CloseComponent();
        }

        /// <summary>
        /// This is the only place Visible becomes true. It clears any state left from an earlier
        /// unwrap, so the form view is drawn again.
        /// </summary>
        public void Open()
        {
            TransactionPending = false;
            MaxChecksExhausted = false;
            TransactionHash = null;
            Visible = true;
        }

        /// <summary>
        /// Only hides the window. The flags stay as they are until the next Open.
        /// </summary>
        private void Close()
        {
            Visible = false;
        }

        private async Task Submit()
        {
            TransactionPending = true;
            // Renders before the await, so the button shows the confirming text and both buttons
            // are disabled while the handler waits.
            StateHasChanged();

            var transactionResult = await _transactionHandler.UnwrapDomain(DomainInfo.Id);

            if (transactionResult.Success)
            {
                // Storing the hash switches the content to the progress view with its transaction
                // link.
                TransactionHash = transactionResult.Result;
            }
            else
            {
                // On failure no hash is kept, so the form comes back and the user can submit
                // again.
                _dispatcher.Dispatch(new Notify("warning", $"There was an issue submitting your transaction: {transactionResult.ErrorMessage}"));
            }

            // Cleared on both paths, so the form is usable again after a failure.
            TransactionPending = false;
            StateHasChanged();
        }

        /// <summary>
        /// Called on each timer tick with the occurrence count, making one API lookup per tick.
        /// </summary>
        private async Task Check(ulong occurence)
        {
            // From 100 on, the lookup is skipped and the exhausted view with only Cancel is shown.
            if (occurence >= 100)
            {
                MaxChecksExhausted = true;
                StateHasChanged();
                return;
            }

            var tokenInfoResult = await _apiClient.GetTokenInfos(new List<BigInteger> { DomainInfo.Id });

            if (tokenInfoResult.Success)
            {
                // SingleOrDefault throws if the result holds two entries with this Id. A missing
                // entry gives null, and the tick ends with no change, leaving the next tick to try
                // again.
                var tokenInfo = tokenInfoResult.Result.SingleOrDefault(x => x.Id == DomainInfo.Id);
                // Unwrapped means the token's current holder is no longer the wrapper contract.
                // The comparison ignores case, as checksummed and lowercase addresses differ.
                if(tokenInfo != null && !string.Equals(tokenInfo.CurrentAddress, _ethChainConfig.ContractAddress, StringComparison.OrdinalIgnoreCase))
                {
                    _dispatcher.Dispatch(new Notify("success", $"The domain {DomainInfo.Domain}.eth has been unwrapped."));
                    _dispatcher.Dispatch(new Confetti());

                    // Reset before the callback and the close, so a reopened window starts on the
                    // form.
                    TransactionPending = false;
                    MaxChecksExhausted = false;
                    TransactionHash = null;

                    // The full token info list from the lookup is sent along with the event.
                    _analytics.TrackEvent("UnwrapDomain", new {
                        Domain = DomainInfo.Domain,
                        Data = tokenInfoResult.Result
                    });

                    // Awaited before Close, so the window stays visible until the parent's handler
                    // finishes.
                    await TransactionComplete.InvokeAsync(DomainInfo);
                    Close();
                }
            }
            else
            {
                _dispatcher.Dispatch(new Notify("error", $"There was an issue checking your transaction status: {tokenInfoResult.ErrorMessage}"));
                // The hash is kept, so the timer checks again on its next tick.
                StateHasChanged();
            }
        }
    }
}
