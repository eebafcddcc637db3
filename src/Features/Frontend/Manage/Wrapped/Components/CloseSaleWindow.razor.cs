/*
 * Shows a modal window that takes a domain off sale by sending a transaction that sets its
 * subdomain mint price to zero, then waits for the change to appear through the API. Open resets
 * the state and shows the window. Submit sends the transaction and stores the returned hash. A
 * non-null hash enables a timer that calls Check every 10 seconds. Check either finishes the sale
 * closure and closes the window, or, at the tick limit, switches the window to a cancel-only view.
 * The layout is built by hand with RenderTreeBuilder and branches on MaxChecksExhausted, then
 * TransactionHash, then the default form.
 */
using Blazor.Analytics;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Models;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Web3Lib;
using ZenmeLin.Web3Lib.Handlers;
using Fluxor;
using Majorsoft.Blazor.Components.Timer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Numerics;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Components
{
    public class CloseSaleWindow : ComponentBase
    {
        [Inject] private IEthChainConfig _ethChainConfig { get; set; } = null!;
        [Inject] private IAnalytics _analytics { get; set; } = null!;
        [Inject] private IApiClient _apiClient { get; set; } = null!;
        [Inject] private IDispatcher _dispatcher { get; set; } = null!;
        [Inject] private ITransactionHandler _transactionHandler { get; set; } = null!;

        /// <summary>
        /// The name and Id of this token are used for the title, the transaction and the polling.
        /// Check writes zero into its Price once the API reports the sale closed.
        /// </summary>
        [Parameter, EditorRequired]
        public TokenInfoExt DomainInfo { get; set; }

        [Parameter]
        public EventCallback TransactionComplete { get; set; }

        /// <summary>
        /// True only while Submit awaits the transaction handler. While it is set, both buttons are
        /// disabled and the window's Close action is hidden.
        /// </summary>
        private bool TransactionPending { get; set; }
        /// <summary>
        /// Set once the timer reaches its last tick without seeing price zero. It takes priority
        /// over TransactionHash in the content branch, because the hash is not cleared at that
        /// point.
        /// </summary>
        private bool MaxChecksExhausted { get; set; }
        /// <summary>
        /// A non-null value means the transaction was submitted and is awaiting confirmation. It
        /// drives the spinner view, the explorer link and the timer's IsEnabled flag.
        /// </summary>
        private string? TransactionHash { get; set; }
        private bool Visible { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals. The fragments below use the ranges 8–10, 12–14
            // and 16–68, and the timer uses 70–75, so none of them collide.
            builder.OpenComponent<TelerikWindow>(0);
            builder.AddAttribute(1, "Centered", true);
            builder.AddAttribute(2, "Modal", true);
            builder.AddAttribute(3, "Draggable", false);
            builder.AddAttribute(4, "Width", "450px");
            builder.AddAttribute(5, "Visible", Visible);
            // Keeps Visible in step when the window closes itself through its Close action.
            // Without it, the next render would pass the stale true back in and reopen the window.
            builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { Visible = value; }));
            builder.AddAttribute(7, "WindowTitle", (RenderFragment)RenderTitle);
            builder.AddAttribute(11, "WindowActions", (RenderFragment)RenderActions);
            builder.AddAttribute(15, "WindowContent", (RenderFragment)RenderContent);
            builder.CloseComponent();

            builder.OpenComponent<AdvancedTimer>(70);
            builder.AddAttribute(71, "OnIntervalElapsed", EventCallback.Factory.Create<ulong>(this, Check));
            builder.AddAttribute(72, "IntervalInMilisec", 10000d);
            // With a 10000 ms interval and 100 occurrences, polling lasts at most 100 × 10 s =
            // 1000 s, about 16.7 minutes. Check treats the tick where the counter reaches 100 as
            // the limit.
            builder.AddAttribute(73, "Occurring", Times.Exactly(100));
            builder.AddAttribute(74, "AutoStart", false);
            // The timer runs only while a transaction hash is held. Clearing TransactionHash on
            // success stops the polling.
            builder.AddAttribute(75, "IsEnabled", TransactionHash != null);
            builder.CloseComponent();
        }

        private void RenderTitle(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(8, "Close Sale - ");
            builder.AddContent(9, DomainInfo.Domain);
            builder.AddMarkupContent(10, "<span>.eth</span>");
        }

        private void RenderActions(RenderTreeBuilder builder)
        {
            // Example: right after a successful Submit, pending is false and the hash is set, so
            // the action is hidden. After the limit, MaxChecksExhausted is true and the action
            // shows again. Before any submit, both flags are false and the hash is null, so it
            // shows.
            var closeHidden = !MaxChecksExhausted && (TransactionPending || TransactionHash != null);

            builder.OpenComponent<WindowAction>(12);
            builder.AddAttribute(13, "Name", "Close");
            builder.AddAttribute(14, "Hidden", closeHidden);
            builder.CloseComponent();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "d-grid");

            if (MaxChecksExhausted)
            {
                AddSkeleton(builder, 18, "CloseSaleMaxChecksExhausted");

                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "ms-auto");
                builder.OpenComponent<TelerikButton>(24);
                builder.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                builder.AddAttribute(26, "Icon", "fa-solid fa-square-xmark");
                builder.AddAttribute(27, "ThemeColor", "error");
                builder.AddAttribute(28, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(29, "Cancel")));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (TransactionHash != null)
            {
                AddSkeleton(builder, 30, "CloseSaleTransactionPending");

                builder.OpenComponent<TelerikLoader>(34);
                builder.AddAttribute(35, "Size", "lg");
                builder.AddAttribute(36, "ThemeColor", "primary");
                builder.AddAttribute(37, "Type", LoaderType.ConvergingSpinner);
                builder.AddAttribute(38, "Class", "mx-auto mb-3");
                builder.CloseComponent();

                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "mx-auto");
                builder.OpenElement(41, "a");
                builder.AddAttribute(42, "class", "btn btn-primary");
                builder.AddAttribute(43, "role", "button");
                builder.AddAttribute(44, "target", "_blank");
                // The explorer link is the configured base URL with "tx/" and the hash appended.
                builder.AddAttribute(45, "href", _ethChainConfig.EtherscanBaseUrl + "tx/" + TransactionHash);
                builder.AddMarkupContent(46, "<i class=\"fa-duotone fa-arrow-up-right-from-square me-2\"></i>\n View Transaction\n");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                AddSkeleton(builder, 47, "CloseSaleInfo");

                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "ms-auto");

                builder.OpenComponent<TelerikButton>(53);
                builder.AddAttribute(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                builder.AddAttribute(55, "Icon", "fa-duotone fa-sign-hanging");
                builder.AddAttribute(56, "ThemeColor", "success");
                builder.AddAttribute(57, "Enabled", !TransactionPending);
                builder.AddAttribute(58, "ChildContent", (RenderFragment)(content =>
                {
                    if (TransactionPending)
                    {
                        content.AddMarkupContent(59, "<span>Confirm Transaction...</span>");
                    }
                    else
                    {
                        content.AddMarkupContent(60, "<span>Close Sale</span>");
                    }
                }));
                builder.CloseComponent();

                builder.AddMarkupContent(61, "\n");

                builder.OpenComponent<TelerikButton>(62);
                builder.AddAttribute(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                builder.AddAttribute(64, "Icon", "fa-solid fa-square-xmark");
                builder.AddAttribute(65, "Enabled", !TransactionPending);
                builder.AddAttribute(66, "ThemeColor", "error");
                builder.AddAttribute(67, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(68, "Cancel")));
                builder.CloseComponent();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Uses four sequence numbers, from sequence to sequence + 3. This is why the callers pass
        /// 18, 30 and 47 and continue at 22, 34 and 51.
        /// </summary>
        private static void AddSkeleton(RenderTreeBuilder builder, int sequence, string key)
        {
            builder.OpenComponent<ContentSkeleton>(sequence);
            builder.AddAttribute(sequence + 1, "Key", key);
            builder.AddAttribute(sequence + 2, "Quantity", 3);
            builder.AddAttribute(sequence + 3, "Class", "mx-auto");
            builder.CloseComponent();
        }

        /// <summary>
        /// Clears any state left from an earlier attempt, including an exhausted or finished poll,
        /// so each opening starts at the default form.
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

        /// <summary>
        /// The first StateHasChanged renders the disabled "Confirm Transaction..." button before
        /// the await. Without it, nothing would change on screen until the handler returned.
        /// </summary>
        private async Task Submit()
        {
            TransactionPending = true;
            StateHasChanged();

            // A mint price of zero is what this component treats as "closed for sale"; Check waits
            // for the same zero value.
            var result = await _transactionHandler.SetSubdomainMintPrice(DomainInfo.Id, BigInteger.Zero);
            if (result.Success)
            {
                TransactionHash = result.Result;
            }
            else
            {
                // On failure the hash stays null, so the default form returns and the user can try
                // again.
                _dispatcher.Dispatch(new Notify("warning", $"There was an issue submitting your transaction: {result.ErrorMessage}"));
            }

            // Pending is cleared on both outcomes. On success, the hash set above switches the
            // content to the spinner and enables the timer on this render.
            TransactionPending = false;
            StateHasChanged();
        }

        private async Task Check(ulong occurence)
        {
            // The limit tick does not query the API. It only flips the view to the cancel-only
            // message.
            if (occurence >= 100)
            {
                MaxChecksExhausted = true;
                StateHasChanged();
                return;
            }

            // The API is asked about this single Id. An entry that is missing or still priced
            // leaves everything unchanged, so polling continues on the next tick.
            var result = await _apiClient.GetTokenInfos(new List<BigInteger>() { DomainInfo.Id });
            if (result.Success)
            {
                // SingleOrDefault returns null when there is no matching entry and throws when two
                // entries share the Id.
                var data = result.Result.SingleOrDefault(x => x.Id == DomainInfo.Id);
                if (data != null && data.Price == 0)
                {
                    _dispatcher.Dispatch(new Notify("success", $"The domain {DomainInfo.Domain}.eth has been closed for sale."));
                    _dispatcher.Dispatch(new Confetti());

                    // Sets the local token info to match the confirmed on-chain state, so anything
                    // rendering DomainInfo shows no price.
                    DomainInfo.Price = BigInteger.Zero;
                    TransactionPending = false;
                    MaxChecksExhausted = false;
                    // Clearing the hash turns off the timer's IsEnabled on the next render, which
                    // stops further checks.
                    TransactionHash = null;

                    _analytics.TrackEvent("SaleClosed", new { DomainName = DomainInfo.Domain });
                    // The parent's callback is awaited before Close hides the window.
                    await TransactionComplete.InvokeAsync();
                    Close();
                }
            }
            else
            {
                _dispatcher.Dispatch(new Notify("error", $"There was an issue checking your transaction status: {result.ErrorMessage}"));
                // The hash is kept, so the timer checks again on its next tick.
                StateHasChanged();
            }
        }
    }
}
