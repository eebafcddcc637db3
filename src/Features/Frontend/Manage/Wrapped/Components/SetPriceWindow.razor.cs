/*
 * Shows a modal window that sets or reopens the mint price of a domain token, sends the price as a
 * transaction and then polls until the new price can be read back. OpenForSale or OpenSetPrice
 * resets the state, seeds the form from the token's current price and shows the window. Submit
 * converts the price to wei and sends it through the transaction handler; a returned hash switches
 * the view to a pending spinner and enables a timer. Each timer tick runs Check, which reads the
 * token info and compares its price with the submitted one. A match notifies the user, writes the
 * price back, raises TransactionComplete and closes the window; after the last check a give-up
 * view is shown instead.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazor.Analytics;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Models;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.Web3Lib;
using Fluxor;
using Majorsoft.Blazor.Components.Timer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Nethereum.Web3;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Components;

public class SetPriceWindow : ComponentBase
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
    /// Check writes the confirmed price back into this object's Price; Domain, Id and Price are
    /// also read while rendering and submitting.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public TokenInfoExt DomainInfo { get; set; }

    /// <summary>
    /// Raised only after the polled price matches the submitted one, and before the window closes.
    /// </summary>
    [Parameter]
    public EventCallback TransactionComplete { get; set; }

    /// <summary>
    /// True only while Submit awaits the transaction handler; it disables the input and both form
    /// buttons and hides the Close action.
    /// </summary>
    private bool TransactionPending { get; set; }
    /// <summary>
    /// Set by Check at the final occurrence; it selects the give-up view and shows the Close action
    /// again.
    /// </summary>
    private bool MaxChecksExhausted { get; set; }

    /// <summary>
    /// Non-null means a transaction was sent and not yet confirmed; it selects the pending view and
    /// enables the polling timer.
    /// </summary>
    private string TransactionHash { get; set; }

    private bool Visible { get; set; }

    /// <summary>
    /// Changes only texts, icons, skeleton keys and the success message; both modes make the same
    /// SetSubdomainMintPrice call.
    /// </summary>
    private bool OpenSale { get; set; }

    /// <summary>
    /// Replaced on every Open, so values and validation messages from an earlier opening do not
    /// carry over.
    /// </summary>
    private DomainPriceModel DomainPriceModel { get; set; }

    private EditContext EditContext { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(0);
        builder.AddAttribute(1, "Centered", true);
        builder.AddAttribute(2, "Modal", true);
        builder.AddAttribute(3, "Draggable", false);
        builder.AddAttribute(4, "Width", "450px");
        builder.AddAttribute(5, "Visible", Visible);
        // Writing the value back lets the window's own Close action hide the component.
        builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => Visible = value));
        builder.AddAttribute(7, "WindowTitle", (RenderFragment)BuildTitle);
        builder.AddAttribute(8, "WindowActions", (RenderFragment)BuildActions);
        builder.AddAttribute(9, "WindowContent", (RenderFragment)BuildContent);
        builder.CloseComponent();

        // Ticks every 10000 ms for 100 occurrences, which is roughly 1000 seconds of polling at
        // most.
        builder.OpenComponent<AdvancedTimer>(10);
        builder.AddAttribute(11, "OnIntervalElapsed", EventCallback.Factory.Create<ulong>(this, Check));
        builder.AddAttribute(12, "IntervalInMilisec", 10000d);
        builder.AddAttribute(13, "Occurring", Times.Exactly(100));
        builder.AddAttribute(14, "AutoStart", false);
        // Enabled only while a hash is held, so clearing the hash after confirmation stops the
        // polling.
        builder.AddAttribute(15, "IsEnabled", TransactionHash != null);
        builder.CloseComponent();
    }

    private void BuildTitle(RenderTreeBuilder builder)
    {
        builder.AddContent(0, OpenSale ? "Open Sale" : "Set Price");
        builder.AddContent(1, " - ");
        builder.AddContent(2, DomainInfo.Domain);
        builder.AddMarkupContent(3, "<span>.eth</span>");
    }

    private void BuildActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<WindowAction>(0);
        builder.AddAttribute(1, "Name", "Close");
        // Close is hidden while a submit is awaited or polled, unless checks ran out. For example,
        // a held hash with exhausted false hides it; exhausted true shows it again.
        builder.AddAttribute(2, "Hidden", !MaxChecksExhausted && (TransactionPending || TransactionHash != null));
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-grid");

        // Three views in priority order: give-up, pending transaction, then the price form.
        if (MaxChecksExhausted)
        {
            BuildSkeleton(builder, 2, OpenSale ? "OpenSaleMaxChecksExhausted" : "SetPriceMaxChecksExhausted");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "ms-auto");
            builder.OpenComponent<TelerikButton>(12);
            builder.AddAttribute(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(14, "Icon", "fa-solid fa-square-xmark");
            builder.AddAttribute(15, "ThemeColor", "error");
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "Cancel")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (TransactionHash != null)
        {
            BuildSkeleton(builder, 20, OpenSale ? "OpenSaleTransactionPending" : "SetPriceTransactionPending");

            builder.OpenComponent<TelerikLoader>(30);
            builder.AddAttribute(31, "Size", "lg");
            builder.AddAttribute(32, "ThemeColor", "primary");
            builder.AddAttribute(33, "Type", LoaderType.ConvergingSpinner);
            builder.AddAttribute(34, "Class", "mx-auto mb-3");
            builder.CloseComponent();

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "mx-auto");
            builder.OpenElement(37, "a");
            builder.AddAttribute(38, "class", "btn btn-primary");
            builder.AddAttribute(39, "role", "button");
            builder.AddAttribute(40, "target", "_blank");
            // The link is the chain's explorer base URL followed by "tx/" and the hash.
            builder.AddAttribute(41, "href", _ethChainConfig.EtherscanBaseUrl + "tx/" + TransactionHash);
            builder.AddMarkupContent(42, "<i class=\"fa-duotone fa-arrow-up-right-from-square me-2\"></i>\n                        View Transaction\n                    ");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            BuildSkeleton(builder, 50, OpenSale ? "OpenSaleInfo" : "SetPriceInfo");

            builder.OpenComponent<TelerikForm>(60);
            builder.AddAttribute(61, "EditContext", EditContext);
            builder.AddAttribute(62, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
            builder.AddAttribute(63, "FormValidation", (RenderFragment)(validation =>
            {
                validation.OpenComponent<DataAnnotationsValidator>(0);
                validation.CloseComponent();
            }));
            builder.AddAttribute(64, "FormItems", (RenderFragment)BuildFormItems);
            builder.AddAttribute(65, "FormButtons", (RenderFragment)BuildFormButtons);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence through sequence + 3, so each caller reserves four numbers: 2–5, 20–23 and
    /// 50–53 stay clear of 10, 30 and 60.
    /// </summary>
    private static void BuildSkeleton(RenderTreeBuilder builder, int sequence, string key)
    {
        builder.OpenComponent<ContentSkeleton>(sequence);
        builder.AddAttribute(sequence + 1, "Key", key);
        builder.AddAttribute(sequence + 2, "Quantity", 3);
        builder.AddAttribute(sequence + 3, "Class", "mx-auto");
        builder.CloseComponent();
    }

    private void BuildFormItems(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FormItem>(0);
        builder.AddAttribute(1, "Field", "MintPrice");
        builder.AddAttribute(2, "Class", "d-flex flex-column");
        builder.AddAttribute(3, "Template", (RenderFragment)(item =>
        {
            item.AddMarkupContent(0, "<label for=\"mint-price-box\" class=\"k-label k-form-label m-auto fw-bold\">Mint Price</label>");

            // Step, two decimals and Min 0.01 keep the entered price at 0.01 or more in steps of
            // 0.01.
            item.OpenComponent<TelerikNumericTextBox<decimal>>(1);
            item.AddAttribute(2, "Id", "mint-price-box");
            item.AddAttribute(3, "Step", 0.01m);
            item.AddAttribute(4, "Decimals", 2);
            item.AddAttribute(5, "Format", "Ξ #,##0.00");
            item.AddAttribute(6, "Min", 0.01m);
            item.AddAttribute(7, "Class", "mx-auto");
            item.AddAttribute(8, "Width", "150px");
            item.AddAttribute(9, "Enabled", !TransactionPending);
            item.AddAttribute(10, "Value", DomainPriceModel.MintPrice);
            item.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => DomainPriceModel.MintPrice = value));
            // ValueExpression and For point at the same model property, which lets the EditContext
            // attach validation messages to this field.
            item.AddAttribute(12, "ValueExpression", (Expression<Func<decimal>>)(() => DomainPriceModel.MintPrice));
            item.CloseComponent();

            item.OpenComponent<TelerikValidationMessage<decimal>>(13);
            item.AddAttribute(14, "For", (Expression<Func<decimal>>)(() => DomainPriceModel.MintPrice));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildFormButtons(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ms-auto");

        builder.OpenComponent<TelerikButton>(2);
        builder.AddAttribute(3, "ButtonType", ButtonType.Submit);
        builder.AddAttribute(4, "Icon", OpenSale ? "fa-duotone fa-sign-hanging" : "fa-duotone fa-tags");
        builder.AddAttribute(5, "ThemeColor", "success");
        builder.AddAttribute(6, "Enabled", !TransactionPending);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
        {
            // While pending, the label asks the user to confirm instead of naming the action.
            if (TransactionPending)
            {
                content.AddMarkupContent(0, "<span>Confirm Transaction...</span>");
                return;
            }
            content.OpenElement(1, "span");
            content.AddContent(2, OpenSale ? "Open Sale" : "Set Price");
            content.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<TelerikButton>(8);
        builder.AddAttribute(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddAttribute(10, "ButtonType", ButtonType.Button);
        builder.AddAttribute(11, "Icon", "fa-solid fa-square-xmark");
        builder.AddAttribute(12, "Enabled", !TransactionPending);
        builder.AddAttribute(13, "ThemeColor", "error");
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "Cancel")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    public void OpenForSale()
    {
        OpenSale = true;
        Open();
    }

    public void OpenSetPrice()
    {
        OpenSale = false;
        Open();
    }

    private void Open()
    {
        TransactionPending = false;
        MaxChecksExhausted = false;
        TransactionHash = null;
        DomainPriceModel = new DomainPriceModel();
        // A price of 0 leaves the model's default. A positive price is converted from wei, so
        // 1500000000000000000 becomes 1.5.
        if (DomainInfo.Price > 0)
        {
            DomainPriceModel.MintPrice = Web3.Convert.FromWei(DomainInfo.Price);
        }
        // Built after the model is seeded, so the form starts with the current price.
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
        // Rendering before the await shows the disabled form while the transaction handler is
        // awaited.
        StateHasChanged();

        // The price goes out in wei, so 0.25 is sent as 250000000000000000.
        var response = await _transactionHandler.SetSubdomainMintPrice(DomainInfo.Id, Web3.Convert.ToWei(DomainPriceModel.MintPrice));

        if (response.Success)
        {
            // The next render switches to the pending view and enables the timer through the held
            // hash.
            TransactionHash = response.Result;
        }
        else
        {
            _dispatcher.Dispatch(new Notify("warning", $"There was an issue submitting your transaction: {response.ErrorMessage}"));
        }

        // Cleared in both outcomes; after a failure the form is usable again for another try.
        TransactionPending = false;
        StateHasChanged();
    }

    private async Task Check(ulong occurence)
    {
        // Once the timer's counter reaches 100, polling gives up instead of querying again.
        if (occurence >= 100)
        {
            MaxChecksExhausted = true;
            StateHasChanged();
            return;
        }

        // Asks for just this token by wrapping its Id in a one-element list.
        var response = await _apiClient.GetTokenInfos(new[] { DomainInfo.Id }.ToList());

        if (response.Success)
        {
            // More than one entry with this Id would make SingleOrDefault throw; a missing entry
            // gives null.
            var selectedInfo = response.Result.SingleOrDefault(x => x.Id == DomainInfo.Id);

            // Compares in wei. A missing entry or a different price ends the tick silently, and
            // the next tick asks again.
            if (selectedInfo is not null && selectedInfo.Price == Web3.Convert.ToWei(DomainPriceModel.MintPrice))
            {
                if (OpenSale)
                {
                    _dispatcher.Dispatch(new Notify("success", $"The domain {DomainInfo.Domain}.eth has been reopened for sale at Ξ {DomainPriceModel.MintPrice}."));
                }
                else
                {
                    _dispatcher.Dispatch(new Notify("success", $"The new price of Ξ {DomainPriceModel.MintPrice} has been set."));
                }
                _dispatcher.Dispatch(new Confetti());
                // Stores the confirmed on-chain value, not the form's decimal, in the shared token
                // info.
                DomainInfo.Price = selectedInfo.Price;
                TransactionPending = false;
                MaxChecksExhausted = false;
                // Clearing the hash disables the timer and resets the view for the next opening.
                TransactionHash = null;
                _analytics.TrackEvent("SetPrice", new { domain = DomainInfo.Domain, price = selectedInfo.Price });
                // Awaited before Close, so the parent is told about the new price before the
                // window hides.
                await TransactionComplete.InvokeAsync();
                Close();
            }
        }
        else
        {
            _dispatcher.Dispatch(new Notify("error", $"There was an issue checking your transaction status: {response.ErrorMessage}"));
            // The hash is kept, so the timer checks again on its next tick.
            StateHasChanged();
        }
    }
}
