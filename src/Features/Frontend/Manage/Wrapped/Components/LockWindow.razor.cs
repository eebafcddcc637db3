/*
 * A modal window that locks one domain token. It sends a lock transaction through the transaction
 * handler, then polls the API every ten seconds until that token reports as locked.
 * BuildRenderTree picks one of three content views from the state flags: the confirm view, a
 * waiting view with a transaction link once a hash is held, and a cancel-only view once polling
 * runs out. A parent shows the window by calling Open, which resets every flag. Submit stores the
 * hash, which enables the timer that drives Check. Check clears the hash, raises
 * TransactionComplete and closes the window once the lock is seen.
 */
using Blazor.Analytics;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Models;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Handlers;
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
    public class LockWindow : ComponentBase
    {
        [Inject] private IEthChainConfig _ethChainConfig { get; set; } = null!;
        [Inject] private IAnalytics _analytics { get; set; } = null!;
        [Inject] private IApiClient _apiClient { get; set; } = null!;
        [Inject] private IDispatcher _dispatcher { get; set; } = null!;
        [Inject] private ITransactionHandler _transactionHandler { get; set; } = null!;
        /// <summary>
        /// Only Id and Domain are read, and Check sets Locked on this same instance, so a parent
        /// holding the object sees the change.
        /// </summary>
        [Parameter, EditorRequired] public TokenInfoExt DomainInfo { get; set; } = null!;
        [Parameter] public EventCallback TransactionComplete { get; set; } = new();
        private bool TransactionPending { get; set; } = false;
        /// <summary>
        /// Set only by Check when the tick count reaches its limit, and cleared by Open or by a
        /// successful check.
        /// </summary>
        private bool MaxChecksExhausted { get; set; } = false;
        private string? TransactionHash { get; set; }
        private bool Visible { get; set; } = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikWindow>(0);
            builder.AddAttribute(1, "Centered", true);
            builder.AddAttribute(2, "Modal", true);
            builder.AddAttribute(3, "Draggable", false);
            builder.AddAttribute(4, "Width", "450px");
            builder.AddAttribute(5, "Visible", Visible);
            // Writes the window's own visibility changes back into Visible, so the next render
            // does not reopen a window the user closed.
            builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => Visible = value));
            builder.AddAttribute(7, "WindowTitle", (RenderFragment)(title =>
            {
                title.AddMarkupContent(8, "Lock Domain - ");
                title.AddContent(9, DomainInfo.Domain);
                title.AddMarkupContent(10, "<span>.eth</span>");
            }));
            builder.AddAttribute(11, "WindowActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<WindowAction>(12);
                actions.AddAttribute(13, "Name", "Close");
                // The Close action is hidden while a transaction is being confirmed or awaited.
                // Example: pending false, hash set and not exhausted gives true, so it is hidden.
                // Once checks are exhausted it shows again even though the hash is still set.
                actions.AddAttribute(14, "Hidden", !MaxChecksExhausted && (TransactionPending || TransactionHash != null));
                actions.CloseComponent();
            }));
            builder.AddAttribute(15, "WindowContent", (RenderFragment)(content =>
            {
                content.OpenElement(16, "div");
                content.AddAttribute(17, "class", "d-grid");
                // Exhaustion is tested before the hash because the hash stays set after the last
                // check, and the cancel-only view must win over the waiting view.
                if (MaxChecksExhausted)
                {
                    content.OpenComponent<ContentSkeleton>(18);
                    content.AddAttribute(19, "Key", "LockDomainMaxChecksExhausted");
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
                    content.AddAttribute(31, "Key", "LockDomainTransactionPending");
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
                    // The base URL is joined to "tx/" with no separator added, so the configured
                    // value must end with its own slash for the link to form.
                    content.AddAttribute(45, "href", _ethChainConfig.EtherscanBaseUrl + "tx/" + TransactionHash);
                    content.AddMarkupContent(46, "<i class=\"fa-duotone fa-arrow-up-right-from-square me-2\"></i>\n                        View Transaction\n                    ");
                    content.CloseElement();
                    content.CloseElement();
                }
                else
                {
                    content.OpenComponent<ContentSkeleton>(47);
                    content.AddAttribute(48, "Key", "LockDomainInfo");
                    content.AddAttribute(49, "Quantity", 3);
                    content.AddAttribute(50, "Class", "mx-auto");
                    content.CloseComponent();
                    content.OpenElement(51, "div");
                    content.AddAttribute(52, "class", "ms-auto");
                    content.OpenComponent<TelerikButton>(53);
                    content.AddAttribute(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                    content.AddAttribute(55, "Icon", "fa-duotone fa-lock");
                    content.AddAttribute(56, "ThemeColor", "success");
                    // Disabled while the wallet call is in flight, so a second click cannot submit
                    // a duplicate lock transaction.
                    content.AddAttribute(57, "Enabled", !TransactionPending);
                    content.AddAttribute(58, "ChildContent", (RenderFragment)(button =>
                    {
                        if (TransactionPending)
                        {
                            button.AddMarkupContent(59, "<span>Confirm Transaction...</span>");
                            return;
                        }
                        button.AddMarkupContent(60, "<span>Lock Domain</span>");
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
            // Ten-second ticks, and at most 100 of them, which gives roughly 1000 seconds of
            // waiting before giving up.
            builder.AddAttribute(72, "IntervalInMilisec", 10000d);
            builder.AddAttribute(73, "Occurring", Times.Exactly(100));
            // The timer stays idle until IsEnabled becomes true, which happens once Submit stores
            // a hash.
            builder.AddAttribute(74, "AutoStart", false);
            // Polling runs only while a transaction hash is held; clearing TransactionHash on
            // success disables the timer on the next render.
            builder.AddAttribute(75, "IsEnabled", TransactionHash != null);
            builder.CloseComponent();
        }

        /// <summary>
        /// Resetting all four flags makes a reopened window start at the confirm view, even after
        /// an earlier exhausted or completed attempt. No StateHasChanged is called here, so the
        /// caller's render must pick up the change.
        /// </summary>
        public void Open()
        {
            TransactionPending = false;
            MaxChecksExhausted = false;
            TransactionHash = null;
            Visible = true;
        }
        /// <summary>
        /// Only hides the window. The flags are left as they are until the next Open.
        /// </summary>
        private void Close()
        {
            Visible = false;
        }
        private async Task Submit()
        {
            TransactionPending = true;
            // Renders before the await so the button reads "Confirm Transaction..." and both
            // buttons are disabled while the handler waits on the wallet.
            StateHasChanged();

            var result = await _transactionHandler.LockDomain(DomainInfo.Id);
            if (result.Success)
            {
                // A stored hash switches the view to waiting and enables the polling timer on the
                // next render.
                TransactionHash = result.Result;
            }
            else
            {
                // On failure no hash is stored, so after the reset below the window returns to the
                // confirm view and the user can try again.
                _dispatcher.Dispatch(new Notify("warning", $"There was an issue submitting your transaction: {result.ErrorMessage}"));
            }

            // Cleared on both paths. Without this the buttons would stay disabled after a failed
            // submit.
            TransactionPending = false;
            StateHasChanged();
        }
        /// <summary>
        /// Runs on each timer tick with the tick count. A count of 100 or more flags exhaustion
        /// instead of querying, so the user gets the cancel-only view.
        /// </summary>
        private async Task Check(ulong occurence)
        {
            if (occurence >= 100)
            {
                MaxChecksExhausted = true;
                StateHasChanged();
                return;
            }

            // Asks the API for just this token's info, by its Id.
            var result = await _apiClient.GetTokenInfos(new List<BigInteger> { DomainInfo.Id });
            if (result.Success)
            {
                // A missing entry gives null and counts as not yet locked. SingleOrDefault throws
                // if the API returns more than one entry with this Id.
                var domain = result.Result.SingleOrDefault(x => x.Id == DomainInfo.Id);
                // If the token is not yet locked, nothing changes and the next tick queries again.
                if (domain is not null && domain.Locked)
                {
                    _dispatcher.Dispatch(new Notify("success", $"The domain {DomainInfo.Domain}.eth has been locked."));
                    _dispatcher.Dispatch(new Confetti());
                    // The flag is set on the shared parameter object so the parent sees it as
                    // locked without a reload.
                    DomainInfo.Locked = true;
                    TransactionPending = false;
                    MaxChecksExhausted = false;
                    TransactionHash = null;
                    _analytics.TrackEvent("DomainLocked", new { Domain = DomainInfo.Domain });
                    // Awaited before Close so the parent can finish its own refresh before the
                    // window hides. Because the timer callback is bound to this component, Blazor
                    // re-renders it after the handler returns.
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
