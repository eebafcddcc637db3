/*
 * A modal window sends a transaction that sets a domain token's default image URI, then polls the
 * API until the new value shows up. Open resets the state and builds the form model. Submit sends
 * the transaction and stores the hash it gets back. Holding a hash switches the window to a
 * pending view and enables a timer whose ticks call Check. Check compares the API's image with the
 * submitted URI and, on a match, updates DomainInfo, raises TransactionComplete and closes. If the
 * tick counter reaches 100, Check shows a cancel-only view instead.
 */
using System.ComponentModel.DataAnnotations;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Models;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Models;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Util;
using ZenmeLin.Web3Lib;
using ZenmeLin.Web3Lib.Handlers;
using Fluxor;
using Majorsoft.Blazor.Components.Timer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using System.Numerics;
using Blazor.Analytics;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using Microsoft.JSInterop;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Components
{
    public class SetDefaultImageWindow : ComponentBase
    {
        [Inject] private IEthChainConfig _ethChainConfig { get; set; }
        [Inject] private IAnalytics _analytics { get; set; }
        [Inject] private IApiClient _apiClient { get; set; }
        [Inject] private IDispatcher _dispatcher { get; set; }
        [Inject] private ITransactionHandler _transactionHandler { get; set; }
        
        /// <summary>
        /// This object is shared with the parent: Open reads its Image to fill the form, and Check
        /// writes the confirmed image back into it.
        /// </summary>
        [Parameter, EditorRequired] public TokenInfoExt DomainInfo { get; set; }
        [Parameter] public EventCallback TransactionComplete { get; set; }
        
        private bool TransactionPending { get; set; }
        /// <summary>
        /// Set only by Check when the tick counter reaches 100, and cleared by Open or by a
        /// confirmed match. While it is set, the exhausted view wins over every other view.
        /// </summary>
        private bool MaxChecksExhausted { get; set; }
        /// <summary>
        /// Null means no transaction has been sent yet. A non-null value selects the pending view,
        /// builds the explorer link and enables the polling timer.
        /// </summary>
        private string TransactionHash { get; set; }
        private bool Visible { get; set; } = false;
        /// <summary>
        /// The form model and its EditContext are created only in Open, so Open must run before the
        /// form renders.
        /// </summary>
        private ImageUriModel ImageUriModel { get; set; }
        private EditContext EditContext { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikWindow>(0);
            builder.AddAttribute(1, "Centered", true);
            builder.AddAttribute(2, "Modal", true);
            builder.AddAttribute(3, "Draggable", false);
            builder.AddAttribute(4, "Width", "450px");
            builder.AddAttribute(5, "Visible", Visible);
            // Keeps Visible in step when the window closes itself, for example through the Close
            // action, so the next render does not reopen it.
            builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => Visible = value));
            builder.AddAttribute(7, "WindowTitle", (RenderFragment)(title =>
            {
                title.AddMarkupContent(8, "Set Default Image URI - ");
                title.AddContent(9, DomainInfo.Domain);
                title.AddMarkupContent(10, "<span>.eth</span>");
            }));
            builder.AddAttribute(11, "WindowActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<WindowAction>(12);
                actions.AddAttribute(13, "Name", "Close");
                // The Close action is hidden while a transaction is being confirmed or polled,
                // unless polling has given up. For example, after a successful submit the hash is
                // set, so Hidden = !false && (false || true) = true. Once MaxChecksExhausted is
                // true, Hidden is false and the action shows again.
                actions.AddAttribute(14, "Hidden", !MaxChecksExhausted && (TransactionPending || TransactionHash != null));
                actions.CloseComponent();
            }));
            builder.AddAttribute(15, "WindowContent", (RenderFragment)(content =>
            {
                content.OpenElement(16, "div");
                content.AddAttribute(17, "class", "d-grid");
                // The three views are checked in order: exhausted first, then a held hash, then
                // the form. After the counter reaches 100, the cancel-only view replaces the
                // pending spinner even though the hash is still set.
                if (MaxChecksExhausted)
                {
                    content.OpenComponent<ContentSkeleton>(18);
                    content.AddAttribute(19, "Key", "SetDefaultImageMaxChecksExhausted");
                    content.AddAttribute(20, "Quantity", 3);
                    content.AddAttribute(21, "Class", "mx-auto");
                    content.CloseComponent();

                    content.OpenElement(22, "div");
                    content.AddAttribute(23, "class", "ms-auto");
                    content.OpenComponent<TelerikButton>(24);
                    content.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                    content.AddAttribute(26, "Icon", "fa-solid fa-square-xmark");
                    content.AddAttribute(27, "ThemeColor", "error");
                    content.AddAttribute(28, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(29, "Cancel")));
                    content.CloseComponent();
                    content.CloseElement();
                }
                else if (TransactionHash != null)
                {
                    content.OpenComponent<ContentSkeleton>(30);
                    content.AddAttribute(31, "Key", "SetDefaultImageTransactionPending");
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
                    // The explorer link is the configured base URL, then "tx/", then the hash. The
                    // base URL therefore needs its own trailing separator.
                    content.AddAttribute(45, "href", _ethChainConfig.EtherscanBaseUrl + "tx/" + TransactionHash);
                    content.AddMarkupContent(46, "<i class=\"fa-duotone fa-arrow-up-right-from-square me-2\"></i>\n                        View Transaction\n                    ");
                    content.CloseElement();
                    content.CloseElement();
                }
                else
                {
                    content.OpenComponent<ContentSkeleton>(47);
                    content.AddAttribute(48, "Key", "SetDefaultImageInfo");
                    content.AddAttribute(49, "Quantity", 3);
                    content.AddAttribute(50, "Class", "mx-auto");
                    content.CloseComponent();

                    content.OpenComponent<TelerikForm>(51);
                    content.AddAttribute(52, "EditContext", EditContext);
                    // Submit runs only after the DataAnnotationsValidator below accepts
                    // ImageUriModel. Invalid input shows messages instead of sending a
                    // transaction.
                    content.AddAttribute(53, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
                    content.AddAttribute(54, "FormValidation", (RenderFragment)(validation =>
                    {
                        validation.OpenComponent<DataAnnotationsValidator>(55);
                        validation.CloseComponent();
                    }));
                    content.AddAttribute(56, "FormItems", (RenderFragment)(items =>
                    {
                        items.OpenComponent<FormItem>(57);
                        items.AddAttribute(58, "Field", "ImageUri");
                        items.AddAttribute(59, "Class", "d-flex flex-column");
                        items.AddAttribute(60, "Template", (RenderFragment)(template =>
                        {
                            template.AddMarkupContent(61, "<label for=\"default-image-uri-box\" class=\"k-label k-form-label m-auto fw-bold\">Default Image Uri</label>\n                                ");
                            template.OpenComponent<TelerikTextBox>(62);
                            template.AddAttribute(63, "Id", "default-image-uri-box");
                            template.AddAttribute(64, "Class", "mx-auto");
                            template.AddAttribute(65, "PlaceHolder", "https://ipfs.io/ipfs/");
                            template.AddAttribute(66, "Value", ImageUriModel.ImageUri);
                            // ValueChanged writes straight into the model that EditContext tracks,
                            // so validation and Submit both see the latest text.
                            template.AddAttribute(67, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ImageUriModel.ImageUri = value));
                            // ValueExpression identifies ImageUri as the bound field. Validation
                            // messages for that field can then attach to this box and to the
                            // message component below.
                            template.AddAttribute(68, "ValueExpression", (Expression<Func<string>>)(() => ImageUriModel.ImageUri));
                            template.CloseComponent();
                            template.AddMarkupContent(69, "\n                                ");
                            template.OpenComponent<TelerikValidationMessage<string>>(70);
                            template.AddAttribute(71, "For", (Expression<Func<string>>)(() => ImageUriModel.ImageUri));
                            template.AddAttribute(72, "Class", "m-auto");
                            template.CloseComponent();
                        }));
                        items.CloseComponent();
                    }));
                    content.AddAttribute(73, "FormButtons", (RenderFragment)(buttons =>
                    {
                        buttons.OpenElement(74, "div");
                        buttons.AddAttribute(75, "class", "ms-auto");

                        buttons.OpenComponent<TelerikButton>(76);
                        buttons.AddAttribute(77, "ButtonType", ButtonType.Submit);
                        buttons.AddAttribute(78, "Icon", "fa-duotone fa-file-image");
                        buttons.AddAttribute(79, "ThemeColor", "success");
                        // Disabling submit while TransactionPending is set means a second
                        // transaction cannot start while the first is still awaiting the handler.
                        buttons.AddAttribute(80, "Enabled", !TransactionPending);
                        buttons.AddAttribute(81, "ChildContent", (RenderFragment)(label =>
                        {
                            if (TransactionPending)
                                label.AddMarkupContent(82, "<span>Confirm Transaction...</span>");
                            else
                                label.AddMarkupContent(83, "<span>Set Default Image</span>");
                        }));
                        buttons.CloseComponent();

                        buttons.AddMarkupContent(84, "\n                            ");

                        buttons.OpenComponent<TelerikButton>(85);
                        buttons.AddAttribute(86, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                        buttons.AddAttribute(87, "ButtonType", ButtonType.Button);
                        buttons.AddAttribute(88, "Icon", "fa-solid fa-square-xmark");
                        // Cancel is disabled while the transaction is pending for the same reason,
                        // so the window cannot close in the middle of the handler call.
                        buttons.AddAttribute(89, "Enabled", !TransactionPending);
                        buttons.AddAttribute(90, "ThemeColor", "error");
                        buttons.AddAttribute(91, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(92, "Cancel")));
                        buttons.CloseComponent();

                        buttons.CloseElement();
                    }));
                    content.CloseComponent();
                }
                content.CloseElement();
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(93, "\n\n");

            builder.OpenComponent<AdvancedTimer>(94);
            builder.AddAttribute(95, "OnIntervalElapsed", EventCallback.Factory.Create<ulong>(this, Check));
            // Ticks come every 10,000 ms for up to 100 occurrences, about 1,000 seconds (roughly
            // 16.7 minutes) of polling in total.
            builder.AddAttribute(96, "IntervalInMilisec", 10000d);
            builder.AddAttribute(97, "Occurring", Times.Exactly(100));
            builder.AddAttribute(98, "AutoStart", false);
            // The timer is enabled only while a hash is held. Check clears the hash on a confirmed
            // match, which disables further polling.
            builder.AddAttribute(99, "IsEnabled", TransactionHash != null);
            builder.CloseComponent();
        }
        
        /// <summary>
        /// Resets every flag and the hash so a reopened window always starts at the form view, even
        /// after an earlier run ended exhausted or was cancelled.
        /// </summary>
        public void Open()
        {
            TransactionPending = false;
            MaxChecksExhausted = false;
            TransactionHash = null;
            Visible = true;

            // The form is pre-filled with the domain's current image, so an unchanged submit would
            // send the existing value again.
            ImageUriModel = new ImageUriModel
            {
                ImageUri = DomainInfo.Image
            };
            // A new EditContext on each Open drops validation messages left over from the previous
            // session.
            EditContext = new EditContext(ImageUriModel);
        }
        
        /// <summary>
        /// Only hides the window. The hash and flags stay as they are until the next Open resets
        /// them.
        /// </summary>
        private void Close() => Visible = false;

        private async Task Submit()
        {
            // Rendering before the await shows the disabled buttons and the "Confirm
            // Transaction..." label while the handler waits.
            TransactionPending = true;
            StateHasChanged();
            var transactionResult = await _transactionHandler.SetSubdomainDefaultImageUri(DomainInfo.Id, ImageUriModel.ImageUri);
            // On success the result is the transaction hash, which moves the view to pending. On
            // failure the hash stays null, so the form stays in place with the user's input for a
            // retry.
            if (transactionResult.Success)
                TransactionHash = transactionResult.Result;
            else
            {
                _dispatcher.Dispatch(new Notify("warning", $"There was an issue submitting your transaction: {transactionResult.ErrorMessage}"));
            }
            // Cleared on both paths, so the buttons become enabled again whether or not a hash was
            // obtained.
            TransactionPending = false;
            StateHasChanged();
        }

        private async Task Check(ulong occurence)
        {
            // When the counter reaches 100, this tick does not query the API. It marks polling as
            // exhausted so the cancel-only view and the Close action appear.
            if (occurence >= 100)
            {
                MaxChecksExhausted = true;
                StateHasChanged();
                return;
            }
            // Only this domain's id is requested, so at most one matching entry is expected back.
            var apiResult = await _apiClient.GetTokenInfos(new[] { DomainInfo.Id }.ToList());
            if (apiResult.Success)
            {
                // A null result, meaning the API has no entry for this id yet, is treated like a
                // mismatch, and polling waits for the next tick.
                var tokenInfo = apiResult.Result.SingleOrDefault(x => x.Id == DomainInfo.Id);
                if (tokenInfo is not null && string.Equals(tokenInfo.Image, ImageUriModel.ImageUri, StringComparison.OrdinalIgnoreCase))
                {
                    _dispatcher.Dispatch(new Notify("success", "The new default image URI has been set."));
                    _dispatcher.Dispatch(new Confetti());
                    // Writing the image into the shared DomainInfo means the parent and the next
                    // Open both see the confirmed URI.
                    DomainInfo.Image = tokenInfo.Image;
                    TransactionPending = false;
                    MaxChecksExhausted = false;
                    // Clearing the hash disables the timer and returns the view selection to the
                    // form for any later Open.
                    TransactionHash = null;
                    _analytics.TrackEvent("SetDefaultImage", new { Domain = DomainInfo.Domain, NewImageUri = tokenInfo.Image });
                    // The parent's callback is awaited before the window closes, so it can refresh
                    // its data first.
                    await TransactionComplete.InvokeAsync();
                    Close();
                }
            }
            else
            {
                // A failed API call only reports the error. It does not count against success, and
                // the counter still advances with each tick.
                _dispatcher.Dispatch(new Notify("error", $"There was an issue checking your transaction status: {apiResult.ErrorMessage}"));
                // The hash is kept, so the timer checks again on its next tick.
                StateHasChanged();
            }
        }
    }
}
