/*
 * A modal window lets the user choose a royalty percentage from 0 to 10 for a domain token, sends
 * it through the transaction handler, and then polls the API until the token reports the new
 * value. Open must run before the window is shown, because it resets the state and builds the
 * RoyaltyModel and EditContext that the form binds to. Submit stores the returned transaction
 * hash. A non-null hash switches the content to a pending view with an explorer link and enables a
 * ten-second timer whose ticks call Check. Check closes the window once the values match, or shows
 * a give-up view when the count reaches 100.
 */
using System.Linq.Expressions;
using System.Numerics;
using Blazor.Analytics;
using Fluxor;
using Majorsoft.Blazor.Components.Timer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Models;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.Web3Lib;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Components;

/// <summary>
/// The render tree is built in code. Each call site keeps a fixed sequence number so Blazor's
/// diffing can match frames across renders, so new frames need unused numbers rather than
/// renumbering existing ones.
/// </summary>
public class SetRoyaltyWindow : ComponentBase
{
    [Inject] private IEthChainConfig _ethChainConfig { get; set; } = null!;
    [Inject] private IAnalytics _analytics { get; set; } = null!;
    [Inject] private IApiClient _apiClient { get; set; } = null!;
    [Inject] private IDispatcher _dispatcher { get; set; } = null!;
    [Inject] private ITransactionHandler _transactionHandler { get; set; } = null!;

    /// <summary>
    /// Open reads this token's Royalty and Check writes the confirmed value back into the same
    /// instance, so the parent sees the change without reloading.
    /// </summary>
    [Parameter] [EditorRequired] public TokenInfoExt DomainInfo { get; set; } = null!;
    /// <summary>
    /// Invoked only from Check, after the API reports the requested royalty, and awaited before the
    /// window closes.
    /// </summary>
    [Parameter] public EventCallback TransactionComplete { get; set; }

    /// <summary>
    /// True only while Submit awaits the handler. It disables both form buttons and hides the
    /// title-bar Close action.
    /// </summary>
    private bool TransactionPending { get; set; }
    /// <summary>
    /// Set when the timer count reaches 100. It takes priority in BuildWindowContent because the
    /// hash is still held at that point.
    /// </summary>
    private bool MaxChecksExhausted { get; set; }
    /// <summary>
    /// Null means no transaction is being tracked. It selects the content branch and switches the
    /// polling timer on and off.
    /// </summary>
    private string TransactionHash { get; set; } = null!;

    private bool Visible { get; set; }
    private RoyaltyModel RoyaltyModel { get; set; } = null!;
    private EditContext EditContext { get; set; } = null!;

    public void Open()
    {
        TransactionPending = false;
        MaxChecksExhausted = false;
        TransactionHash = null!;

        // The cast matches the int type of the slider and the model, so the form starts at the
        // token's current royalty.
        RoyaltyModel = new RoyaltyModel { Royalty = (int)DomainInfo.Royalty };
        // A fresh EditContext on each Open drops validation messages and modified-field state from
        // any earlier opening.
        EditContext = new EditContext(RoyaltyModel);

        Visible = true;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(0);
        builder.AddAttribute(1, "Centered", true);
        builder.AddAttribute(2, "Modal", true);
        builder.AddAttribute(3, "Draggable", false);
        builder.AddAttribute(4, "Width", "450px");
        builder.AddAttribute(5, "Visible", Visible);
        // Keeps Visible in step when the window closes itself through its Close action, so the
        // next render does not reopen it.
        builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => Visible = value));
        builder.AddAttribute(7, "WindowTitle", (RenderFragment)(title =>
        {
            title.AddMarkupContent(8, "\n        Set Royalty - ");
            title.AddContent(9, DomainInfo.Domain);
            title.AddMarkupContent(10, "<span>.eth</span>");
        }));
        builder.AddAttribute(11, "WindowActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<WindowAction>(12);
            actions.AddAttribute(13, "Name", "Close");
            // Hidden while a submit is in flight or a hash is being polled. Exhaustion shows it
            // again: hash set and exhausted false gives hidden, and exhausted true gives shown.
            actions.AddAttribute(14, "Hidden", !MaxChecksExhausted && (TransactionPending || TransactionHash != null));
            actions.CloseComponent();
        }));
        builder.AddAttribute(15, "WindowContent", (RenderFragment)BuildWindowContent);
        builder.CloseComponent();

        builder.AddMarkupContent(100, "\n\n");

        builder.OpenComponent<AdvancedTimer>(101);
        builder.AddAttribute(102, "OnIntervalElapsed", EventCallback.Factory.Create<ulong>(this, Check));
        builder.AddAttribute(103, "IntervalInMilisec", 10000d);
        // 100 ticks at 10,000 ms each allow about 1,000 seconds, roughly 16.7 minutes, for the
        // change to show up before Check gives up.
        builder.AddAttribute(104, "Occurring", Times.Exactly(100));
        builder.AddAttribute(105, "AutoStart", false);
        // The timer runs only while a transaction hash is held. Clearing TransactionHash after
        // success or in Open stops the polling.
        builder.AddAttribute(106, "IsEnabled", TransactionHash != null);
        builder.CloseComponent();
    }

    private void BuildWindowContent(RenderTreeBuilder content)
    {
        content.OpenElement(16, "div");
        content.AddAttribute(17, "class", "d-grid");

        // Exhaustion is tested before the hash, since the hash is not cleared when the checks run
        // out.
        if (MaxChecksExhausted)
        {
            content.OpenComponent<ContentSkeleton>(18);
            content.AddAttribute(19, "Key", "SetRoyaltyMaxChecksExhausted");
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
                button.AddMarkupContent(29, "\n                        Cancel\n                    ")));
            content.CloseComponent();
            content.CloseElement();
        }
        else if (TransactionHash != null)
        {
            content.OpenComponent<ContentSkeleton>(30);
            content.AddAttribute(31, "Key", "SetRoyaltyTransactionPending");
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
            // The link is the chain config's explorer base URL followed by "tx/" and the hash, so
            // the base is expected to end with a slash.
            content.AddAttribute(45, "href", _ethChainConfig.EtherscanBaseUrl + "tx/" + TransactionHash);
            content.AddMarkupContent(46, "<i class=\"fa-duotone fa-arrow-up-right-from-square me-2\"></i>\n                        View Transaction\n                    ");
            content.CloseElement();
            content.CloseElement();
        }
        else
        {
            content.OpenComponent<ContentSkeleton>(47);
            content.AddAttribute(48, "Key", "SetRoyaltyInfo");
            content.AddAttribute(49, "Quantity", 3);
            content.AddAttribute(50, "Class", "mx-auto");
            content.CloseComponent();

            content.OpenComponent<TelerikForm>(51);
            content.AddAttribute(52, "EditContext", EditContext);
            // Submit runs only after the DataAnnotationsValidator passes for RoyaltyModel.
            content.AddAttribute(53, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
            content.AddAttribute(54, "FormValidation", (RenderFragment)(validation =>
            {
                validation.OpenComponent<DataAnnotationsValidator>(55);
                validation.CloseComponent();
            }));
            content.AddAttribute(56, "FormItems", (RenderFragment)BuildFormItems);
            // Sequence 80 follows the 57–79 range used inside BuildFormItems.
            content.AddAttribute(80, "FormButtons", (RenderFragment)BuildFormButtons);
            content.CloseComponent();
        }

        content.CloseElement();
    }

    private void BuildFormItems(RenderTreeBuilder items)
    {
        items.OpenComponent<FormItem>(57);
        items.AddAttribute(58, "Field", "Royalty");
        items.AddAttribute(59, "Class", "d-flex flex-column");
        items.AddAttribute(60, "Template", (RenderFragment)(template =>
        {
            template.AddMarkupContent(61, "<label class=\"k-label k-form-label m-auto fw-bold\">Royalty</label>\n                                ");

            // The slider limits input to whole numbers from 0 to 10, one step at a time, and the
            // label template shows each value with a percent sign.
            template.OpenComponent<TelerikSlider<int>>(62);
            template.AddAttribute(63, "Min", 0);
            template.AddAttribute(64, "Max", 10);
            template.AddAttribute(65, "SmallStep", 1);
            template.AddAttribute(66, "LargeStep", 1);
            template.AddAttribute(67, "Width", "320px");
            template.AddAttribute(68, "Class", "mx-auto mb-3");
            template.AddAttribute(69, "Value", RoyaltyModel.Royalty);
            template.AddAttribute(70, "ValueChanged", EventCallback.Factory.Create<int>(this, value => RoyaltyModel.Royalty = value));
            // ValueExpression identifies the bound field for the EditContext, which the validation
            // message below needs to find errors for Royalty.
            template.AddAttribute(71, "ValueExpression", (Expression<Func<int>>)(() => RoyaltyModel.Royalty));
            template.AddAttribute(72, "LabelTemplate", (RenderFragment<int>)(value => label =>
            {
                label.OpenElement(73, "span");
                label.AddAttribute(74, "class", "k-label");
                label.AddContent(75, value.ToString());
                label.AddMarkupContent(76, "%\n                                        ");
                label.CloseElement();
            }));
            template.CloseComponent();

            template.AddMarkupContent(77, "\n                                ");

            template.OpenComponent<TelerikValidationMessage<int>>(78);
            template.AddAttribute(79, "For", (Expression<Func<int>>)(() => RoyaltyModel.Royalty));
            template.CloseComponent();
        }));
        items.CloseComponent();
    }

    private void BuildFormButtons(RenderTreeBuilder buttons)
    {
        buttons.OpenElement(81, "div");
        buttons.AddAttribute(82, "class", "ms-auto");

        buttons.OpenComponent<TelerikButton>(83);
        buttons.AddAttribute(84, "ButtonType", ButtonType.Submit);
        buttons.AddAttribute(85, "Icon", "fa-duotone fa-crown");
        buttons.AddAttribute(86, "ThemeColor", "success");
        // Disabling during the handler call prevents a second submission while the first is
        // awaited.
        buttons.AddAttribute(87, "Enabled", !TransactionPending);
        buttons.AddAttribute(88, "ChildContent", (RenderFragment)(button =>
        {
            if (TransactionPending)
            {
                button.AddMarkupContent(89, "<span>Confirm Transaction...</span>");
                return;
            }

            button.AddMarkupContent(90, "<span>Set Royalty</span>");
        }));
        buttons.CloseComponent();

        buttons.AddMarkupContent(91, "\n                            ");

        buttons.OpenComponent<TelerikButton>(92);
        buttons.AddAttribute(93, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        buttons.AddAttribute(94, "ButtonType", ButtonType.Button);
        buttons.AddAttribute(95, "Icon", "fa-solid fa-square-xmark");
        buttons.AddAttribute(96, "Enabled", !TransactionPending);
        buttons.AddAttribute(97, "ThemeColor", "error");
        buttons.AddAttribute(98, "ChildContent", (RenderFragment)(button =>
            button.AddMarkupContent(99, "\n\n                                Cancel\n                            ")));
        buttons.CloseComponent();

        buttons.CloseElement();
    }

    /// <summary>
    /// Only hides the window. Hash, flags and model stay as they are until the next Open resets
    /// them.
    /// </summary>
    private void Close() => Visible = false;

    private async Task Submit()
    {
        TransactionPending = true;
        // Rendering before the await shows "Confirm Transaction..." and disables the buttons for
        // the whole handler call.
        StateHasChanged();

        var setRoyaltyResult = await _transactionHandler.SetSubdomainRoyaltyPercent(DomainInfo.Id, RoyaltyModel.Royalty);

        if (setRoyaltyResult.Success)
        {
            // Setting the hash switches the view to the pending branch and enables the timer on
            // the next render.
            TransactionHash = setRoyaltyResult.Result;
        }
        else
        {
            // On failure the hash stays null, so the form stays visible and the user can submit
            // again.
            _dispatcher.Dispatch(new Notify("warning", $"There was an issue submitting your transaction: {setRoyaltyResult.ErrorMessage}"));
        }

        // Cleared on both paths, so the buttons come back whether or not a hash was returned.
        TransactionPending = false;
        StateHasChanged();
    }

    private async Task Check(ulong occurence)
    {
        // Ends polling without querying, and leaves the hash set so the exhausted view and its
        // Cancel button are shown.
        if (occurence >= 100)
        {
            MaxChecksExhausted = true;
            StateHasChanged();
            return;
        }

        // The API takes a list of ids, so the single token id is wrapped in one.
        var infoResult = await _apiClient.GetTokenInfos(new List<BigInteger>() { DomainInfo.Id });

        if (infoResult.Success)
        {
            // SingleOrDefault throws if the result holds more than one entry with this id, and
            // gives null if there is none.
            var info = infoResult.Result.SingleOrDefault(x => x.Id == DomainInfo.Id);
            
            // A mismatch does nothing and the next tick checks again. With an old royalty of 5 and
            // a request of 7, a response still showing 5 just waits.
            if (info is not null && info.Royalty == RoyaltyModel.Royalty)
            {
                _dispatcher.Dispatch(new Notify("success", $"The new royalty of {RoyaltyModel.Royalty}% has been set."));
                _dispatcher.Dispatch(new Confetti());

                DomainInfo.Royalty = RoyaltyModel.Royalty;
                TransactionPending = false;
                MaxChecksExhausted = false;
                // Clearing the hash disables the timer on the next render and stops further Check
                // calls.
                TransactionHash = null!;

                _analytics.TrackEvent("SetRoyalty", new
                {
                    DomainInfo.Domain,
                    info.Royalty
                });

                await TransactionComplete.InvokeAsync();
                // Runs after the parent callback has finished, so the parent can refresh before
                // the window hides.
                Close();
            }
        }
        else
        {
            _dispatcher.Dispatch(new Notify("error", $"There was an issue checking your transaction status: {infoResult.ErrorMessage}"));
            // The hash is kept, so the timer checks again on its next tick.
            StateHasChanged();
        }
    }
}
