/*
 * Shows a modal window in which the owner of a .eth name chooses where the name should resolve,
 * and sends that change as a transaction. Open resets all state and shows the form. A valid submit
 * calls the transaction handler, and a returned hash switches the window to a pending view with a
 * transaction link. The hash also enables a timer that calls Check every 10 seconds. Check
 * resolves the name through the API client and, once the result matches the chosen target,
 * notifies, updates DomainInfo, raises TransactionComplete and closes. When the tick count reaches
 * 100, the window stops checking and shows an exhausted view with only a Cancel button.
 */
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Models;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Models;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Web3Lib;
using ZenmeLin.Web3Lib.Handlers;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Threading.Tasks;

using Fluxor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Telerik.Blazor;
using Telerik.Blazor.Components;

using Majorsoft.Blazor.Components.Timer;
using Blazor.Analytics;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Components
{
    /// <summary>
    /// The render tree is built by hand, so the markup and the handlers share the state properties
    /// below directly. Which content shows is decided only by MaxChecksExhausted, TransactionHash
    /// and TransactionPending.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules",
         "SA1124:Do not use regions",
         Justification = "Existing code.")]
    public class RedirectWindow : ComponentBase
    {

        [Inject] private IEthChainConfig _ethChainConfig { get; set; }
        [Inject] private IAnalytics _analytics { get; set; }
        [Inject] private IAuthenticatedApiClient _authenticatedApiClient { get; set; }
        [Inject] private IDispatcher _dispatcher { get; set; }
        [Inject] private ITransactionHandler _transactionHandler { get; set; }
        /// <summary>
        /// Domain, Owner and Id are read to build the request and the lookup. ResolvedAddress is
        /// written back on success, so the caller's own object is changed.
        /// </summary>
        [Parameter][EditorRequired] public TokenInfoExt DomainInfo { get; set; }
        /// <summary>
        /// Invoked only after Check sees the new resolution, before the window closes.
        /// </summary>
        [Parameter] public EventCallback TransactionComplete { get; set; }

        #region State

        /// <summary>
        /// True only while Submit awaits the transaction handler; it disables both form buttons and
        /// relabels the submit button.
        /// </summary>
        private bool TransactionPending { get; set; }
        /// <summary>
        /// Set when the tick count passed to Check reaches 100. The exhausted view takes priority
        /// over the pending view even while a hash is still held.
        /// </summary>
        private bool MaxChecksExhausted { get; set; }
        /// <summary>
        /// A non-null hash means a transaction was submitted but not yet seen applied. It selects
        /// the pending view and enables the polling timer.
        /// </summary>
        private string TransactionHash { get; set; }

        private bool Visible { get; set; }

        /// <summary>
        /// The model and EditContext are created only in Open. The form branch dereferences both,
        /// so Open must run before the window shows its content.
        /// </summary>
        private RedirectModel RedirectModel { get; set; }
        private EditContext EditContext { get; set; }
        #endregion

        #region Rendering

        /// <summary>
        /// The sequence numbers are fixed literals that Blazor uses to diff renders. Each one must
        /// stay unique and constant, and reusing or computing them would break how elements are
        /// matched between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikWindow>(0);
            builder.AddAttribute(1, "Centered", true);
            builder.AddAttribute(2, "Modal", true);
            builder.AddAttribute(3, "Draggable", false);
            builder.AddAttribute(4, "Width", "450px");
            builder.AddAttribute(5, "Visible", Visible);
            // Writes the window's own visibility changes back into Visible, so closing from the
            // window's title bar stays in sync with this component.
            builder.AddAttribute(6, "VisibleChanged",
                EventCallback.Factory.Create<bool>(this, value => Visible = value));
            builder.AddAttribute(7, "WindowTitle", (RenderFragment)(title =>
            {
                title.AddMarkupContent(8, "Redirect - ");
                title.AddContent(9, DomainInfo.Domain + ".eth");
            }));
            builder.AddAttribute(10, "WindowActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<WindowAction>(11);
                actions.AddAttribute(12, "Name", "Close");
                // Close is hidden while a transaction is in flight or being watched, and shown
                // again once checks are exhausted. For example, with a hash set and
                // MaxChecksExhausted false, the expression is true && (false || true), which is
                // true, so Close is hidden.
                actions.AddAttribute(13, "Hidden",
                    !MaxChecksExhausted && (TransactionPending || TransactionHash != null));
                actions.CloseComponent();
            }));
            builder.AddAttribute(14, "WindowContent", (RenderFragment)(content =>
            {
                content.OpenElement(15, "div");
                content.AddAttribute(16, "class", "d-grid");

                // The branch order matters: exhausted wins over pending, and the form shows only
                // when there is no hash.
                if (MaxChecksExhausted)
                {
                    content.OpenComponent<ContentSkeleton>(17);
                    content.AddAttribute(18, "Key", "RedirectDomainMaxChecksExhausted");
                    content.AddAttribute(19, "Quantity", 3);
                    content.AddAttribute(20, "Class", "mx-auto");
                    content.CloseComponent();

                    content.OpenElement(21, "div");
                    content.AddAttribute(22, "class", "ms-auto");
                    content.OpenComponent<TelerikButton>(23);
                    content.AddAttribute(24, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                    content.AddAttribute(25, "Icon", "fa-solid fa-square-xmark");
                    content.AddAttribute(26, "ThemeColor", "error");
                    content.AddAttribute(27, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(28, "Cancel");
                    }));
                    content.CloseComponent();
                    content.CloseElement();
                }
                else if (TransactionHash != null)
                {
                    content.OpenComponent<ContentSkeleton>(29);
                    content.AddAttribute(30, "Key", "RedirectDomainTransactionPending");
                    content.AddAttribute(31, "Quantity", 3);
                    content.AddAttribute(32, "Class", "mx-auto");
                    content.CloseComponent();

                    content.OpenComponent<TelerikLoader>(33);
                    content.AddAttribute(34, "Size", "lg");
                    content.AddAttribute(35, "ThemeColor", "primary");
                    content.AddAttribute(36, "Type", LoaderType.ConvergingSpinner);
                    content.AddAttribute(37, "Class", "mx-auto mb-3");
                    content.CloseComponent();

                    content.OpenElement(38, "div");
                    content.AddAttribute(39, "class", "mx-auto");
                    content.OpenElement(40, "a");
                    content.AddAttribute(41, "class", "btn btn-primary");
                    content.AddAttribute(42, "role", "button");
                    content.AddAttribute(43, "target", "_blank");
                    // The base URL is joined directly with "tx/", so it needs a trailing slash. A
                    // base of ".../" and a hash of "0xabc" give ".../tx/0xabc".
                    content.AddAttribute(44, "href", _ethChainConfig.EtherscanBaseUrl + "tx/" + TransactionHash);
                    content.AddMarkupContent(45,
                        "<i class=\"fa-duotone fa-arrow-up-right-from-square me-2\"></i>\nView Transaction\n");
                    content.CloseElement();
                    content.CloseElement();
                }
                else
                {
                    content.OpenComponent<ContentSkeleton>(46);
                    content.AddAttribute(47, "Key", "RedirectDomainInfo");
                    content.AddAttribute(48, "Quantity", 3);
                    content.AddAttribute(49, "Class", "mx-auto");
                    content.CloseComponent();

                    content.OpenComponent<TelerikForm>(50);
                    // The form uses the same EditContext that the validation messages below read,
                    // so both see one set of messages.
                    content.AddAttribute(51, "EditContext", EditContext);
                    // Submit runs only when DataAnnotations validation of RedirectModel passes.
                    content.AddAttribute(52, "OnValidSubmit",
                        EventCallback.Factory.Create<EditContext>(this, Submit));
                    content.AddAttribute(53, "FormValidation", (RenderFragment)(validation =>
                    {
                        validation.OpenComponent<DataAnnotationsValidator>(54);
                        validation.CloseComponent();
                    }));
                    content.AddAttribute(55, "FormItems", (RenderFragment)(items =>
                    {
                        items.OpenComponent<FormItem>(56);
                        // The Field strings must match RedirectModel property names for validation
                        // to map onto these items.
                        items.AddAttribute(57, "Field", "RedirectToSelf");
                        items.AddAttribute(58, "Class", "d-flex flex-column");
                        items.AddAttribute(59, "EditorType", FormEditorType.Switch);
                        items.AddAttribute(60, "Template", (RenderFragment)(item =>
                        {
                            item.OpenComponent<TelerikFloatingLabel>(61);
                            item.AddAttribute(62, "Text", "Redirect to owner");
                            item.AddAttribute(63, "ChildContent", (RenderFragment)(label =>
                            {
                                label.OpenComponent<TelerikSwitch<bool>>(64);
                                label.AddAttribute(65, "Class", "mx-auto");
                                label.AddAttribute(66, "Value", RedirectModel.RedirectToSelf);
                                label.AddAttribute(67, "ValueChanged",
                                    EventCallback.Factory.Create<bool>(this, value => RedirectModel.RedirectToSelf = value));
                                label.AddAttribute(68, "ValueExpression",
                                    (Expression<Func<bool>>)(() => RedirectModel.RedirectToSelf));
                                label.CloseComponent();
                            }));
                            item.CloseComponent();
                        }));
                        items.CloseComponent();

                        // The address field exists only when redirecting elsewhere. With the
                        // switch on, Submit uses DomainInfo.Owner instead.
                        if (!RedirectModel.RedirectToSelf)
                        {
                            items.OpenComponent<FormItem>(69);
                            items.AddAttribute(70, "Field", "RedirectAddress");
                            items.AddAttribute(71, "Class", "d-flex flex-column");
                            items.AddAttribute(72, "Template", (RenderFragment)(item =>
                            {
                                item.OpenComponent<TelerikFloatingLabel>(73);
                                item.AddAttribute(74, "Text", "Redirect Address");
                                item.AddAttribute(75, "ChildContent", (RenderFragment)(label =>
                                {
                                    label.OpenComponent<TelerikTextBox>(76);
                                    label.AddAttribute(77, "Id", "redirect-address-box");
                                    label.AddAttribute(78, "Class", "mx-auto");
                                    label.AddAttribute(79, "PlaceHolder", "0x...");
                                    label.AddAttribute(80, "Value", RedirectModel.RedirectAddress);
                                    label.AddAttribute(81, "ValueChanged",
                                        EventCallback.Factory.Create<string>(this, value => RedirectModel.RedirectAddress = value));
                                    label.AddAttribute(82, "ValueExpression",
                                        (Expression<Func<string>>)(() => RedirectModel.RedirectAddress));
                                    label.CloseComponent();
                                }));
                                item.CloseComponent();

                                // GetValidationMessages with no field returns every message in the
                                // context, not only those for RedirectAddress. All of them show
                                // under this field, and none show while the switch is on.
                                foreach (string message in EditContext.GetValidationMessages())
                                {
                                    item.OpenElement(83, "span");
                                    item.AddAttribute(84, "class", "k-form-error k-invalid-msg mx-auto");
                                    item.AddContent(85, message);
                                    item.CloseElement();
                                }
                            }));
                            items.CloseComponent();
                        }
                    }));
                    content.AddAttribute(86, "FormButtons", (RenderFragment)(buttons =>
                    {
                        buttons.OpenElement(87, "div");
                        buttons.AddAttribute(88, "class", "ms-auto");

                        buttons.OpenComponent<TelerikButton>(89);
                        buttons.AddAttribute(90, "ButtonType", ButtonType.Submit);
                        buttons.AddAttribute(91, "Icon", "fa-duotone fa-mailbox");
                        buttons.AddAttribute(92, "ThemeColor", "success");
                        // Blocks a second submit while the first one awaits the handler.
                        buttons.AddAttribute(93, "Enabled", !TransactionPending);
                        buttons.AddAttribute(94, "ChildContent", (RenderFragment)(button =>
                        {
                            // The early return keeps only one label in the button.
                            if (TransactionPending)
                            {
                                button.AddMarkupContent(95, "<span>Confirm Transaction...</span>");
                                return;
                            }
                            button.AddMarkupContent(96, "<span>Redirect</span>");
                        }));
                        buttons.CloseComponent();

                        buttons.AddMarkupContent(97, "\n");

                        buttons.OpenComponent<TelerikButton>(98);
                        buttons.AddAttribute(99, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                        buttons.AddAttribute(100, "ButtonType", ButtonType.Button);
                        buttons.AddAttribute(101, "Icon", "fa-solid fa-square-xmark");
                        // Cancel is disabled during submission, so the window cannot close while
                        // the handler call is outstanding.
                        buttons.AddAttribute(102, "Enabled", !TransactionPending);
                        buttons.AddAttribute(103, "ThemeColor", "error");
                        buttons.AddAttribute(104, "ChildContent", (RenderFragment)(button =>
                        {
                            button.AddMarkupContent(105, "Cancel");
                        }));
                        buttons.CloseComponent();

                        buttons.CloseElement();
                    }));
                    content.CloseComponent();
                }

                content.CloseElement();
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(106, "\n\n");

            // At 10000 ms per tick and up to 100 ticks, the timer polls for at most about 1000
            // seconds, roughly 16.7 minutes.
            builder.OpenComponent<AdvancedTimer>(107);
            builder.AddAttribute(108, "OnIntervalElapsed",
                EventCallback.Factory.Create<ulong>(this, Check));
            builder.AddAttribute(109, "IntervalInMilisec", 10000d);
            // The Check guard at 100 pairs with this limit of 100 occurrences.
            builder.AddAttribute(110, "Occurring", Times.Exactly(100));
            builder.AddAttribute(111, "AutoStart", false);
            // The timer is enabled only while a hash is held. Clearing the hash after success, or
            // never setting it after a failed submit, keeps Check from running.
            builder.AddAttribute(112, "IsEnabled", TransactionHash != null);
            builder.CloseComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Resets every state flag and creates a fresh model and EditContext, so values and
        /// validation messages from an earlier use do not carry over. It must be called before
        /// showing the window.
        /// </summary>
        public void Open()
        {
            TransactionPending = false;
            MaxChecksExhausted = false;
            TransactionHash = null;
            RedirectModel = new RedirectModel();
            EditContext = new EditContext(RedirectModel);
            Visible = true;
        }

        /// <summary>
        /// Only hides the window. The hash and model stay as they are until the next Open resets
        /// them.
        /// </summary>
        public void Close()
        {
            Visible = false;
        }

        #endregion

        #region Handlers
        /// <summary>
        /// Runs from OnValidSubmit. It sets the pending flag, sends the redirect transaction and
        /// stores the returned hash, which starts the pending view and the polling. On failure it
        /// shows a warning and returns the user to the form.
        /// </summary>
        private async Task Submit()
        {
            TransactionPending = true;
            // Re-renders before the await, so the disabled buttons and the "Confirm
            // Transaction..." label show while the handler runs.
            StateHasChanged();

            // Redirecting to self targets the owner's address from DomainInfo; otherwise the typed
            // address is sent unchanged.
            string account = RedirectModel.RedirectToSelf ?
                DomainInfo.Owner :
                RedirectModel.RedirectAddress;

            Web3Result<string> redirectResult = await _transactionHandler
                .RedirectDomain(DomainInfo.Id, account);

            // Only a successful result sets the hash. On failure the hash stays null, so the form
            // view stays and the timer stays disabled.
            if (redirectResult.Success)
            {
                TransactionHash = redirectResult.Result;
            }
            else
            {
                _dispatcher.Dispatch(new Notify("warning",
                    "There was an issue submitting your transaction: " +
                    redirectResult.ErrorMessage, null, true, true, 15000));
            }

            // Cleared on both paths, so the form buttons are enabled again if the user is returned
            // to the form.
            TransactionPending = false;
            StateHasChanged();
        }

        /// <summary>
        /// Called on each timer tick with the tick count. It resolves the name and compares the
        /// result with the expected target. A successful lookup that does not match yet does
        /// nothing, so the next tick tries again.
        /// </summary>
        private async Task Check(ulong occurence)
        {
            // At the 100th tick the window stops checking and shows the exhausted view without
            // resolving again. The hash stays set, so the Close action becomes visible.
            if (occurence >= 100)
            {
                MaxChecksExhausted = true;
                StateHasChanged();
                return;
            };
            
            // Uses the same name format as the window title, the domain plus ".eth".
            ApiResult<string> redirectCheck = await _authenticatedApiClient.ResolveEns(DomainInfo.Domain + ".eth");

            if (redirectCheck.Success)
            {
                // Case-insensitive, so differences in the case of hex letters still count as a
                // match. Self-redirect compares with the owner, and the other case compares with
                // RedirectModel.ActualAddress.
                if ((RedirectModel.RedirectToSelf && 
                    string.Equals(redirectCheck.Result, DomainInfo.Owner, StringComparison.OrdinalIgnoreCase)) ||
                    (!RedirectModel.RedirectToSelf && 
                    string.Equals(redirectCheck.Result, RedirectModel.ActualAddress, StringComparison.OrdinalIgnoreCase)))
                {
                    _dispatcher.Dispatch(new Notify("success",
                        "The redirection has been applied.", null, true, true, 15000));
                    _dispatcher.Dispatch(new Confetti());
                    // Updates the caller's object in place with the address that actually
                    // resolved.
                    DomainInfo.ResolvedAddress = redirectCheck.Result;
                    TransactionPending = false;
                    MaxChecksExhausted = false;
                    // Clearing the hash turns off the timer on the next render, so no further
                    // checks run.
                    TransactionHash = null;
                    _analytics.TrackEvent("DomainRedirected", new { DomainName = DomainInfo.Domain, RedirectedTo = redirectCheck.Result });
                    // The parent is notified before Close runs, so it can refresh while this
                    // window is still marked visible.
                    await TransactionComplete.InvokeAsync();
                    Close();
                }
            } else
            {
                _dispatcher.Dispatch(new Notify("error",
                    "There was an issue checking your transaction status: " +
                    redirectCheck.ErrorMessage, null, true, true, 15000));
                // The hash is kept, so the timer checks again on its next tick.
                StateHasChanged();
            }
           
        }


        #endregion
    }
}
