/*
 * Runs a modal that extends a domain's registration in steps. It loads the minimum renewal length,
 * lets the user pick a duration in days or years, and quotes the price from the authenticated API.
 * It then sends the renewal through the transaction handler and polls token info until the expiry
 * moves forward. The flags Loading, MaxChecksExhausted and TransactionHash, then the form's Cost,
 * pick the view BuildGateContent renders, in that order of precedence. A parent calls Show to
 * reset state and open the window, and buttons or the timer drive each later step until
 * ExtensionSuccess gets the new expiry and the window closes.
 */
using Blazor.Analytics;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Models;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Contract;
using ZenmeLin.Web3Lib;
using ZenmeLin.Web3Lib.Handlers;
using Fluxor;
using Majorsoft.Blazor.Components.Timer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Nethereum.Util;
using Nethereum.Web3;
using System.Linq.Expressions;
using System.Numerics;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Components;

/// <summary>
/// Markup is built by hand, and each builder's sequence numbers are fixed per source position as
/// Blazor's render diffing requires, so the branches below use distinct number ranges instead of
/// reusing them.
/// </summary>
public class RenewDomainWindow : ComponentBase
{
    [Inject] private ITransactionHandler _transactionHandler { get; set; }
    [Inject] private IEthChainConfig _ethChainConfig { get; set; }
    [Inject] private IAnalytics _analytics { get; set; }
    [Inject] private IDispatcher _dispatcher { get; set; }
    [Inject] private IAuthenticatedApiClient _authenticatedApiClient { get; set; }
    [Inject] private IApiClient _apiClient { get; set; }
    /// <summary>
    /// Domain, Id and Expiry are read; this Expiry is the baseline that a polled expiry must exceed
    /// to count as a finished renewal.
    /// </summary>
    [Parameter] [EditorRequired] public TokenInfoExt TokenInfo { get; set; }
    /// <summary>
    /// Receives the new expiry read back from the API once the renewal is seen on chain data.
    /// </summary>
    [Parameter] public EventCallback<BigInteger> ExtensionSuccess { get; set; }
    private bool Visible { get; set; }
    private bool Loading { get; set; }
    private bool CheckingPrice { get; set; }
    /// <summary>
    /// True while the wallet is asked to confirm the renewal; it disables Extend and Change
    /// Duration and hides the Close action.
    /// </summary>
    private bool TransactionWithUser { get; set; }
    /// <summary>
    /// Set when polling runs out without seeing a new expiry; it takes precedence over the pending
    /// view and brings the Close action back.
    /// </summary>
    private bool MaxChecksExhausted { get; set; }
    /// <summary>
    /// Hash of the sent renewal; while it is set the pending view shows and the polling timer is
    /// enabled.
    /// </summary>
    private string? TransactionHash { get; set; }
    /// <summary>
    /// Minimum renewal length in days from the API; it is the floor of the days input and the
    /// starting value of Duration.
    /// </summary>
    private int MinDays { get; set; }
    /// <summary>
    /// Rounds up to whole years, so the year minimum covers at least MinDays: 28 days gives 1 year,
    /// 365 gives 1, 366 gives 2 and 730 gives 2.
    /// </summary>
    private int MinYears { get { return ((MinDays - 1) / 365) + 1; } }
    /// <summary>
    /// Quoted price in wei; null means the user is still choosing a duration, while a value locks
    /// the duration fields and swaps in the Extend buttons.
    /// </summary>
    private BigInteger? Cost { get; set; }
    private RenewDomainModel RenewDomainModel { get; set; }
    /// <summary>
    /// Recreated together with the model on each Show, so validation messages from an earlier
    /// opening are dropped.
    /// </summary>
    private EditContext EditContext { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(0);
        builder.AddAttribute(1, "Centered", true);
        builder.AddAttribute(2, "Modal", true);
        builder.AddAttribute(3, "Draggable", false);
        builder.AddAttribute(4, "Width", "450px");
        builder.AddAttribute(5, "Resizable", false);
        builder.AddAttribute(6, "Visible", Visible);
        // Keeps Visible in step when the window closes itself, for example through its Close
        // action.
        builder.AddAttribute(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => Visible = value));
        builder.AddAttribute(8, "WindowTitle", (RenderFragment)(title =>
        {
            title.AddContent(0, "Extend ");
            title.AddContent(1, TokenInfo.Domain + ".eth");
        }));
        builder.AddAttribute(9, "WindowActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<WindowAction>(0);
            actions.AddAttribute(1, "Name", "Close");
            // Close is hidden while a wallet prompt is open or a transaction is pending, so the
            // flow isn't abandoned midway; with a hash set and polling not exhausted, !false &&
            // true gives hidden, and exhaustion shows it again.
            actions.AddAttribute(2, "Hidden", !MaxChecksExhausted && (TransactionWithUser || TransactionHash != null));
            actions.CloseComponent();
        }));
        builder.AddAttribute(10, "WindowContent", (RenderFragment)(windowContent =>
        {
            // Content renders only for an authenticated user on the configured chain; each other
            // fragment covers one way of falling short of that.
            windowContent.OpenComponent<AccessLevelGate>(0);
            windowContent.AddAttribute(1, "RequiredFlags", AccessLevel.Authenticated);
            windowContent.AddAttribute(2, "RequiresCorrectChain", true);
            windowContent.AddAttribute(3, "UnsignedContent", (RenderFragment)(unsigned =>
            {
                unsigned.AddMarkupContent(0, "<p>Sign the message in your wallet to complete wallet connection.</p>");
            }));
            windowContent.AddAttribute(4, "AwaitingAuthenticationContent", (RenderFragment)(awaiting =>
            {
                awaiting.AddMarkupContent(0, "<p>We are just authenticating you, it should only take a moment...</p>");
            }));
            windowContent.AddAttribute(5, "NotConnectedContent", (RenderFragment)(notConnected =>
            {
                notConnected.AddMarkupContent(0, "<p>You need to connect your wallet to proceed.</p>\n");
                notConnected.OpenComponent<ConnectButton>(1);
                notConnected.CloseComponent();
            }));
            windowContent.AddAttribute(6, "WrongChainContent", (RenderFragment)(wrongChain =>
            {
                wrongChain.OpenElement(0, "p");
                wrongChain.AddContent(1, "You need to be connected to the ");
                wrongChain.AddContent(2, _ethChainConfig.ChainName);
                wrongChain.AddContent(3, " network.");
                wrongChain.CloseElement();
                wrongChain.AddMarkupContent(4, "\n");
                wrongChain.OpenComponent<ConnectButton>(5);
                wrongChain.CloseComponent();
            }));
            windowContent.AddAttribute(7, "Content", (RenderFragment)BuildGateContent);
            windowContent.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildGateContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-grid");

        // Checked in this order, so loading hides everything else and an exhausted poll shows
        // Cancel even though TransactionHash is still set at that point.
        if (Loading)
        {
            builder.OpenComponent<ContentSkeleton>(2);
            builder.AddAttribute(3, "Key", "RenewTldLoading");
            builder.AddAttribute(4, "Quantity", 3);
            builder.CloseComponent();

            builder.OpenComponent<TelerikLoader>(5);
            builder.AddAttribute(6, "Size", "lg");
            builder.AddAttribute(7, "ThemeColor", "primary");
            builder.AddAttribute(8, "Type", LoaderType.ConvergingSpinner);
            builder.AddAttribute(9, "Class", "mx-auto mb-3");
            builder.CloseComponent();
        }
        else if (MaxChecksExhausted)
        {
            builder.OpenComponent<ContentSkeleton>(10);
            builder.AddAttribute(11, "Key", "RenewTldMaxChecksExhausted");
            builder.AddAttribute(12, "Quantity", 3);
            builder.CloseComponent();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "ms-auto");
            builder.OpenComponent<TelerikButton>(15);
            builder.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(17, "Icon", "fa-solid fa-square-xmark");
            builder.AddAttribute(18, "ThemeColor", "error");
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Cancel")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (TransactionHash != null)
        {
            builder.OpenComponent<ContentSkeleton>(20);
            builder.AddAttribute(21, "Key", "RenewTldTransactionPending");
            builder.AddAttribute(22, "Quantity", 3);
            builder.CloseComponent();

            builder.OpenComponent<TelerikLoader>(23);
            builder.AddAttribute(24, "Size", "lg");
            builder.AddAttribute(25, "ThemeColor", "primary");
            builder.AddAttribute(26, "Type", LoaderType.ConvergingSpinner);
            builder.AddAttribute(27, "Class", "mx-auto mb-3");
            builder.CloseComponent();

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "mx-auto");
            builder.OpenElement(30, "a");
            builder.AddAttribute(31, "class", "btn btn-primary");
            builder.AddAttribute(32, "role", "button");
            builder.AddAttribute(33, "target", "_blank");
            // Link is the explorer base URL, then "tx/", then the hash, opened in a new tab.
            builder.AddAttribute(34, "href", _ethChainConfig.EtherscanBaseUrl + "tx/" + TransactionHash);
            builder.AddMarkupContent(35, "<i class=\"fa-duotone fa-arrow-up-right-from-square me-2\"></i>\nView Transaction\n");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // Overlays the form with a spinner while a price quote is being fetched.
            builder.OpenComponent<TelerikLoaderContainer>(36);
            builder.AddAttribute(37, "Size", "lg");
            builder.AddAttribute(38, "ThemeColor", "primary");
            builder.AddAttribute(39, "LoaderType", LoaderType.ConvergingSpinner);
            builder.AddAttribute(40, "LoaderPosition", LoaderPosition.Top);
            builder.AddAttribute(41, "Visible", CheckingPrice);
            builder.AddAttribute(42, "Text", "Checking price...");
            builder.CloseComponent();

            builder.OpenComponent<TelerikForm>(43);
            builder.AddAttribute(44, "EditContext", EditContext);
            // Submit runs only after DataAnnotationsValidator accepts the model, so no price is
            // requested for an invalid duration.
            builder.AddAttribute(45, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
            builder.AddAttribute(46, "Class", "mx-auto");
            builder.AddAttribute(47, "FormValidation", (RenderFragment)(validation =>
            {
                validation.OpenComponent<DataAnnotationsValidator>(0);
                validation.CloseComponent();
            }));
            builder.AddAttribute(48, "FormItems", (RenderFragment)BuildFormItems);
            builder.AddAttribute(49, "FormButtons", (RenderFragment)BuildFormButtons);
            builder.CloseComponent();
        }

        builder.CloseElement();

        // Ticks every 10,000 ms at most 100 times, about 16 minutes 40 seconds in all; IsEnabled
        // follows TransactionHash, so polling is active only while a renewal is pending, and 100
        // matches the cut-off in CheckForUpdatedDuration.
        builder.OpenComponent<AdvancedTimer>(50);
        builder.AddAttribute(51, "OnIntervalElapsed", EventCallback.Factory.Create<ulong>(this, CheckForUpdatedDuration));
        builder.AddAttribute(52, "IntervalInMilisec", 10000d);
        builder.AddAttribute(53, "Occurring", Times.Exactly(100));
        builder.AddAttribute(54, "AutoStart", false);
        builder.AddAttribute(55, "IsEnabled", TransactionHash != null);
        builder.CloseComponent();
    }

    private void BuildFormItems(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FormItem>(0);
        builder.AddAttribute(1, "Field", "DurationType");
        builder.AddAttribute(2, "Class", "d-flex flex-column");
        // Both duration fields are read-only once a price is quoted, so the Cost sent with the
        // renewal always matches the chosen duration; Change Duration clears Cost to unlock them.
        builder.AddAttribute(3, "Enabled", !Cost.HasValue);
        builder.AddAttribute(4, "Template", (RenderFragment)(template =>
        {
            template.OpenComponent<TelerikFloatingLabel>(0);
            template.AddAttribute(1, "Text", "Duration Type");
            template.AddAttribute(2, "Class", "mx-auto");
            template.AddAttribute(3, "ChildContent", (RenderFragment)(label =>
            {
                label.OpenComponent<TelerikRadioGroup<RenewDomainDurationType, RenewDomainDurationType>>(0);
                label.AddAttribute(1, "Data", RenewDomainModel.DurationTypes);
                // Switching units resets Duration through OnRadioChange, after ValueChanged has
                // stored the new type.
                label.AddAttribute(2, "OnChange", EventCallback.Factory.Create<object>(this, OnRadioChange));
                label.AddAttribute(3, "Value", RenewDomainModel.DurationType);
                label.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<RenewDomainDurationType>(this, value => RenewDomainModel.DurationType = value));
                label.AddAttribute(5, "ValueExpression", (Expression<Func<RenewDomainDurationType>>)(() => RenewDomainModel.DurationType));
                label.CloseComponent();
            }));
            template.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FormItem>(5);
        builder.AddAttribute(6, "Field", "Duration");
        builder.AddAttribute(7, "Class", "d-flex flex-column");
        builder.AddAttribute(8, "Enabled", !Cost.HasValue);
        builder.AddAttribute(9, "Template", (RenderFragment)(template =>
        {
            template.OpenComponent<TelerikFloatingLabel>(0);
            template.AddAttribute(1, "Text", "Duration");
            template.AddAttribute(2, "Class", "mx-auto d-flex");
            template.AddAttribute(3, "ChildContent", (RenderFragment)(label =>
            {
                bool isDays = RenewDomainModel.DurationType == RenewDomainDurationType.Days;

                label.OpenComponent<TelerikNumericTextBox<int>>(0);
                label.AddAttribute(1, "Step", 1);
                label.AddAttribute(2, "Class", "mx-auto");
                // 18250 days is 50 × 365, the same span as the 50-year cap.
                label.AddAttribute(3, "Max", isDays ? 18250 : 50);
                // Years use MinYears, the rounded-up form of MinDays, so a whole-year choice never
                // falls below the day minimum.
                label.AddAttribute(4, "Min", isDays ? MinDays : MinYears);
                label.AddAttribute(5, "Value", RenewDomainModel.Duration);
                label.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<int>(this, value => RenewDomainModel.Duration = value));
                label.AddAttribute(7, "ValueExpression", (Expression<Func<int>>)(() => RenewDomainModel.Duration));
                label.CloseComponent();
            }));
            template.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildFormButtons(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ms-auto");

        // Without a quote, the buttons request one; with a quote, they show the fee and offer
        // Extend or a return to editing.
        if (!Cost.HasValue)
        {
            builder.OpenComponent<TelerikButton>(2);
            builder.AddAttribute(3, "ButtonType", ButtonType.Submit);
            builder.AddAttribute(4, "Icon", "fa-duotone fa-tags");
            builder.AddAttribute(5, "ThemeColor", "success");
            builder.AddAttribute(6, "Enabled", !CheckingPrice);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Check Price")));
            builder.CloseComponent();

            builder.OpenComponent<TelerikButton>(8);
            builder.AddAttribute(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(10, "ButtonType", ButtonType.Button);
            builder.AddAttribute(11, "Icon", "fa-solid fa-square-xmark");
            builder.AddAttribute(12, "Enabled", !CheckingPrice);
            builder.AddAttribute(13, "ThemeColor", "error");
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Cancel")));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "text-center mb-2");
            builder.AddMarkupContent(17, "<label class=\"fw-bold\">\nExtension Fee:\n</label>\nΞ ");
            // FromWei converts wei to ether, shown with five decimals, so 1234500000000000 wei
            // appears as 0.00123.
            builder.AddContent(18, Web3.Convert.FromWei(Cost.Value, UnitConversion.EthUnit.Ether).ToString("N5"));
            builder.CloseElement();

            builder.OpenComponent<TelerikButton>(19);
            builder.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitRental));
            builder.AddAttribute(21, "ButtonType", ButtonType.Button);
            builder.AddAttribute(22, "Icon", "fa-duotone fa-arrow-rotate-right");
            builder.AddAttribute(23, "ThemeColor", "success");
            builder.AddAttribute(24, "Enabled", !TransactionWithUser);
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(button =>
            {
                // The two branches use different sequence numbers because they render different
                // content at the same place.
                if (TransactionWithUser)
                {
                    button.AddMarkupContent(0, "<span>Confirm Transaction...</span>");
                }
                else
                {
                    button.AddMarkupContent(1, "<span>Extend</span>");
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<TelerikButton>(26);
            builder.AddAttribute(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelPrice));
            builder.AddAttribute(28, "ButtonType", ButtonType.Button);
            builder.AddAttribute(29, "Icon", "fa-solid fa-square-xmark");
            builder.AddAttribute(30, "Enabled", !TransactionWithUser);
            builder.AddAttribute(31, "ThemeColor", "error");
            builder.AddAttribute(32, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Change Duration")));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Resets every flag, the price and the model before opening, so a reopened window always
    /// starts again from the minimum-duration lookup.
    /// </summary>
    public void Show()
    {
        Loading = true;
        TransactionWithUser = false;
        MaxChecksExhausted = false;
        TransactionHash = null;
        Cost = null;
        RenewDomainModel = new RenewDomainModel();
        EditContext = new EditContext(RenewDomainModel);

        // Get min duration
        GetMinDuration();

        // GetMinDuration is started without awaiting it, so the window opens at once on the
        // loading view and the request re-renders by itself when it finishes.
        Visible = true;
    }

    /// <summary>
    /// Fetches the minimum renewal days; on success it fills MinDays, starts Duration there and
    /// leaves the loading view, and on failure it notifies and hides the window.
    /// </summary>
    private async Task GetMinDuration()
    {
        ApiResult<int> getMinDurationResult = await _apiClient.GetEthTLSMinDurationInDays();

        if (getMinDurationResult.Success)
        {
            MinDays = getMinDurationResult.Result;
            RenewDomainModel.Duration = MinDays;

            Loading = false;
            StateHasChanged();
        }
        else
        {
            _dispatcher.Dispatch(new Notify(ThemeColor: "warning", Text: $"There was an error getting domain renewal details: {getMinDurationResult.ErrorMessage}"));

            // Loading stays true here, but that doesn't matter because the window is hidden and
            // the next Show resets it.
            Visible = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Puts Duration back at the minimum for the chosen unit, so a days value such as 28 never
    /// carries over as 28 years.
    /// </summary>
    private void OnRadioChange()
    {
        switch (RenewDomainModel.DurationType)
        {
            case RenewDomainDurationType.Days:
                RenewDomainModel.Duration = MinDays;
                break;
            case RenewDomainDurationType.Years:
                RenewDomainModel.Duration = MinYears;
                break;
            // Only Days and Years are handled; any other enum value throws.
            default:
                throw new Exception($"Unrecognised duration type.");
        }
    }

    /// <summary>
    /// Only hides the window; button clicks re-render through their event callback, and the success
    /// path in CheckForUpdatedDuration also uses it to close.
    /// </summary>
    private void Cancel()
    {
        Visible = false;
    }

    /// <summary>
    /// Asks the API for the renewal price of the model's TotalDays for this domain; CheckingPrice
    /// is raised and rendered first so the buttons are disabled during the request.
    /// </summary>
    private async Task Submit()
    {
        // Start checking price
        CheckingPrice = true;
        StateHasChanged();

        // Check price
        ApiResult<BigInteger> calculateResult = await _authenticatedApiClient.CalculateEnsRentPrice(TokenInfo.Domain, RenewDomainModel.TotalDays);

        // On success, storing Cost switches the buttons to the fee view on the render below.
        if (calculateResult.Success)
        {
            Cost = calculateResult.Result;

            _analytics.TrackEvent("CalculateEnsRentPrice", new { domain = TokenInfo.Domain, totalDays = RenewDomainModel.TotalDays, costWei = calculateResult.Result });
        }
        else
        {
            // Cost stays null, so the form stays editable and the user can ask again.
            _dispatcher.Dispatch(new Notify(ThemeColor: "warning", Text: $"Error checking for cost: {calculateResult.ErrorMessage}"));
        }

        // Mark complete
        CheckingPrice = false;
        StateHasChanged();
    }

    /// <summary>
    /// Drops the quote so the duration fields unlock and a new price must be checked before
    /// extending.
    /// </summary>
    private void CancelPrice()
    {
        Cost = null;
        StateHasChanged();
    }

    /// <summary>
    /// Sends the renewal with the quoted Cost; Extend, which triggers this, only renders while Cost
    /// has a value, and TransactionWithUser is rendered first to lock the buttons while the wallet
    /// prompt is open.
    /// </summary>
    private async Task SubmitRental()
    {
        // Mark transaction as starting
        TransactionWithUser = true;
        StateHasChanged();

        // Submit rental request
        Web3Result<string> renewResult = await _transactionHandler.RenewDomain(TokenInfo.Domain, RenewDomainModel.TotalDays, Cost!.Value);

        if (renewResult.Success)
        {
            // Transaction being processed, keep form open and indicate
            TransactionWithUser = false;
            // Storing the hash switches to the pending view and enables the timer that polls for
            // the new expiry.
            TransactionHash = renewResult.Result;
            StateHasChanged();
        }
        else
        {
            // Cost is kept, so the user can press Extend again without a new quote.
            _dispatcher.Dispatch(new Notify(ThemeColor: "warning", Text: $"There was an error renewing the domain: {renewResult.ErrorMessage}"));

            TransactionWithUser = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Called on each timer tick while a renewal is pending; it reads the token's current info and
    /// treats a later expiry as proof the renewal went through.
    /// </summary>
    private async Task CheckForUpdatedDuration(ulong occurence)
    {
        // At 100 ticks the wait is given up; no request is made and the exhausted view with Cancel
        // is shown.
        if (occurence >= 100)
        {
            MaxChecksExhausted = true;
            StateHasChanged();
            return;
        }

        ApiResult<List<ZenmeLin.Common.Models.Contract.TokenInfo>> getInfoResult = await _apiClient.GetTokenInfos(new List<BigInteger> { TokenInfo.Id });

        if (getInfoResult.Success)
        {
            // A successful but empty result changes nothing, so the next tick tries again.
            if (getInfoResult.Result != null && getInfoResult.Result.Count > 0)
            {
                // SingleOrDefault throws if the list holds more than one entry with this Id.
                ZenmeLin.Common.Models.Contract.TokenInfo? result = getInfoResult.Result.SingleOrDefault(x => x.Id == TokenInfo.Id);

                // Strictly greater: an equal expiry means the renewal hasn't landed yet, so
                // polling continues.
                if (result != null && result.Expiry > TokenInfo.Expiry)
                {
                    // We have a new expiry! Closing...
                    _dispatcher.Dispatch(new Notify(ThemeColor: "success", Text: $"The domain has been extended."));

                    // Mark transaction done.
                    TransactionWithUser = false;
                    MaxChecksExhausted = false;
                    // Clearing the hash turns the timer off on the next render.
                    TransactionHash = null;

                    _analytics.TrackEvent("DomainRenewed", new { domain = TokenInfo.Domain, totalDays = RenewDomainModel.TotalDays, costWei = Cost });

                    // Awaited so the parent sees the new expiry before the confetti and the close.
                    await ExtensionSuccess.InvokeAsync(result.Expiry);

                    // Confetti
                    _dispatcher.Dispatch(new Confetti());

                    Cancel();
                }
            }
        }
        else
        {
            _dispatcher.Dispatch(new Notify(ThemeColor: "error", Text: $"There was an error checking the status of your transaction: {getInfoResult.ErrorMessage}"));

            // The hash is kept, so the timer checks again on its next tick.
            StateHasChanged();
        }
    }
}
