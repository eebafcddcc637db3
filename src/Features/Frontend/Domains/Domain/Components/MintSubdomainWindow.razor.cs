/*
 * Runs a modal that mints a subdomain under the token's domain in three stages: a priced
 * availability check, a wallet transaction, and polling until the full name reads as taken. A
 * parent calls Show, which resets state and starts the price check. Each render picks one view by
 * checking Loading, MaxChecksExhausted, TransactionHash and DomainAvailable, in that order. Submit
 * sends the mint with the quoted Price and stores the returned hash, and that hash enables the
 * timer. Each tick runs RecheckAvailability, which on success notifies, raises RegistrationSuccess
 * and closes the window; once the tick count reaches 100 it leaves only a Cancel button.
 */
using System.Numerics;
using Blazor.Analytics;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Models;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.Common.Enums;
using ZenmeLin.Web3Lib;
using Fluxor;
using Majorsoft.Blazor.Components.Timer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Nethereum.Util;
using Nethereum.Web3;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Components;

public class MintSubdomainWindow : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public TokenInfoExt TokenInfo { get; set; } = null!;

    /// <summary>
    /// Invoked only from RecheckAvailability, after a poll finds the full name no longer available,
    /// and awaited before the confetti and the close.
    /// </summary>
    [Parameter]
    public EventCallback RegistrationSuccess { get; set; }

    /// <summary>
    /// Set only in Show and read by the title, the price request, the mint call and the poll;
    /// before Show it is null, which interpolates as empty text.
    /// </summary>
    private string Subdomain { get; set; } = null!;

    private bool Visible { get; set; }
    private bool Loading { get; set; }
    /// <summary>
    /// True from the start of Submit until the transaction handler returns. While it is true,
    /// Register and Cancel are disabled and the Close action is hidden.
    /// </summary>
    private bool TransactionWithUser { get; set; }
    /// <summary>
    /// Set once the timer's count reaches 100; it overrides the pending view and lets the Close
    /// action show again.
    /// </summary>
    private bool MaxChecksExhausted { get; set; }
    /// <summary>
    /// A non-null value means a mint was submitted and is pending. It selects the pending view,
    /// hides Close and enables the poll timer.
    /// </summary>
    private string? TransactionHash { get; set; }

    private bool DomainAvailable { get; set; }
    /// <summary>
    /// Fee in wei from the availability check; the same value is passed to the mint and shown
    /// converted to ether.
    /// </summary>
    private BigInteger Price { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(0);
        builder.AddAttribute(1, "Centered", true);
        builder.AddAttribute(2, "Modal", true);
        builder.AddAttribute(3, "Draggable", false);
        builder.AddAttribute(4, "Width", "450px");
        builder.AddAttribute(5, "Resizable", false);
        builder.AddAttribute(6, "Visible", Visible);
        // Keeps Visible in step when the window's own Close action hides it, so a later render
        // does not reopen it.
        builder.AddAttribute(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { Visible = value; }));
        builder.AddAttribute(8, "WindowTitle", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddContent(9, $"{Subdomain}.{TokenInfo.Domain}.eth");
        }));
        builder.AddAttribute(10, "WindowActions", (RenderFragment)(actionsBuilder =>
        {
            actionsBuilder.OpenComponent<WindowAction>(11);
            actionsBuilder.AddAttribute(12, "Name", "Close");
            // Examples: while the wallet prompt is open, or while a hash is pending, Close is
            // hidden; once MaxChecksExhausted is true it shows again whatever the other flags
            // hold.
            actionsBuilder.AddAttribute(13, "Hidden", !MaxChecksExhausted && (TransactionWithUser || TransactionHash != null));
            actionsBuilder.CloseComponent();
        }));
        builder.AddAttribute(14, "WindowContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenComponent<AccessLevelGate>(15);
            contentBuilder.AddAttribute(16, "RequiredFlags", AccessLevel.Basic);
            contentBuilder.AddAttribute(17, "Content", (RenderFragment)BuildWindowContent);
            contentBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(100, "\n\n");
        builder.OpenComponent<AdvancedTimer>(101);
        // Each tick passes a count to RecheckAvailability. With 10000 ms between ticks, 100 ticks
        // span about 1000 seconds, roughly 16.7 minutes of polling.
        builder.AddAttribute(102, "OnIntervalElapsed", EventCallback.Factory.Create<ulong>(this, RecheckAvailability));
        builder.AddAttribute(103, "IntervalInMilisec", 10000d);
        builder.AddAttribute(104, "Occurring", Times.Exactly(100));
        builder.AddAttribute(105, "AutoStart", false);
        // The poll timer is enabled only after a transaction hash exists. Success or a new Show
        // sets the hash to null, which stops it.
        builder.AddAttribute(106, "IsEnabled", TransactionHash != null);
        builder.CloseComponent();
    }

    /// <summary>
    /// Views are chosen by priority, so a pending hash wins over DomainAvailable, and
    /// MaxChecksExhausted wins over a pending hash. Sequence numbers are fixed per call site, as
    /// Blazor's diffing needs stable numbers to match frames between renders.
    /// </summary>
    private void BuildWindowContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "d-grid");
        // Show does not reset DomainAvailable or Price, so this branch must come first to hide
        // values left from an earlier subdomain until the new check finishes.
        if (Loading)
        {
            builder.OpenComponent<ContentSkeleton>(20);
            builder.AddAttribute(21, "Key", "MintSubdomainCheckingAvailablityAndPrice");
            builder.AddAttribute(22, "Quantity", 3);
            builder.CloseComponent();
            builder.OpenComponent<TelerikLoader>(23);
            builder.AddAttribute(24, "Size", "lg");
            builder.AddAttribute(25, "ThemeColor", "primary");
            builder.AddAttribute(26, "Type", LoaderType.ConvergingSpinner);
            builder.AddAttribute(27, "Class", "mx-auto mb-3");
            builder.CloseComponent();
        }
        else if (MaxChecksExhausted)
        {
            builder.OpenComponent<ContentSkeleton>(28);
            builder.AddAttribute(29, "Key", "MintSubdomainMaxChecksExhausted");
            builder.AddAttribute(30, "Quantity", 3);
            builder.CloseComponent();
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "ms-auto");
            builder.OpenComponent<TelerikButton>(33);
            builder.AddAttribute(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(35, "Icon", "fa-solid fa-square-xmark");
            builder.AddAttribute(36, "ThemeColor", "error");
            builder.AddAttribute(37, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddMarkupContent(38, "\n                                Cancel\n                            ");
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (TransactionHash != null)
        {
            builder.OpenComponent<ContentSkeleton>(39);
            builder.AddAttribute(40, "Key", "MintSubdomainTransactionPending");
            builder.AddAttribute(41, "Quantity", 3);
            builder.CloseComponent();
            builder.OpenComponent<TelerikLoader>(42);
            builder.AddAttribute(43, "Size", "lg");
            builder.AddAttribute(44, "ThemeColor", "primary");
            builder.AddAttribute(45, "Type", LoaderType.ConvergingSpinner);
            builder.AddAttribute(46, "Class", "mx-auto mb-3");
            builder.CloseComponent();
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "mx-auto");
            builder.OpenElement(49, "a");
            builder.AddAttribute(50, "class", "btn btn-primary");
            builder.AddAttribute(51, "role", "button");
            builder.AddAttribute(52, "target", "_blank");
            // Only "tx/" and the hash are appended, so the configured base URL has to end with a
            // slash for the link to resolve.
            builder.AddAttribute(53, "href", $"{_ethChainConfig.EtherscanBaseUrl}tx/{TransactionHash}");
            builder.AddMarkupContent(54, "<i class=\"fa-duotone fa-arrow-up-right-from-square me-2\"></i>\n                                View Transaction\n                            ");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (DomainAvailable)
        {
            builder.OpenComponent<ContentSkeleton>(55);
            builder.AddAttribute(56, "Key", "MintSubdomainAvailable");
            builder.AddAttribute(57, "Quantity", 3);
            builder.CloseComponent();
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "mx-auto mb-2 fs-5 text-center");
            builder.OpenElement(60, "label");
            builder.AddAttribute(61, "class", "fw-bold");
            builder.OpenComponent<ContentDialogButton>(62);
            builder.AddAttribute(63, "ContentKey", "SubdomainRegistrationFeeDialog");
            builder.AddAttribute(64, "Header", "Subdomain Registration Fee");
            builder.CloseComponent();
            builder.AddMarkupContent(65, "\n                                    Registration Fee:\n                                ");
            builder.CloseElement();
            builder.AddMarkupContent(66, "\n                                ");
            builder.OpenElement(67, "span");
            builder.AddMarkupContent(68, "\n                                    Ξ ");
            // Wei is divided by 10^18 and shown with two decimals: 1500000000000000000 wei shows
            // as "1.50", and any fee under 0.005 ether shows as "0.00".
            builder.AddContent(69, Web3.Convert.FromWei(Price, UnitConversion.EthUnit.Ether).ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "ms-auto");
            builder.OpenComponent<TelerikButton>(72);
            builder.AddAttribute(73, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            builder.AddAttribute(74, "Icon", "fa-duotone fa-cart-shopping");
            builder.AddAttribute(75, "ThemeColor", "success");
            // Disabled while the wallet prompt is open, so a second click cannot start a second
            // mint.
            builder.AddAttribute(76, "Enabled", !TransactionWithUser);
            builder.AddAttribute(77, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                if (TransactionWithUser)
                {
                    buttonBuilder.AddMarkupContent(78, "<span>Confirm Transaction...</span>");
                }
                else
                {
                    buttonBuilder.AddMarkupContent(79, "<span>Register</span>");
                }
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(80, "\n                                ");
            builder.OpenComponent<TelerikButton>(81);
            builder.AddAttribute(82, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(83, "Icon", "fa-solid fa-square-xmark");
            builder.AddAttribute(84, "Enabled", !TransactionWithUser);
            builder.AddAttribute(85, "ThemeColor", "error");
            builder.AddAttribute(86, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddMarkupContent(87, "\n\n                                    Cancel\n                                ");
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<ContentSkeleton>(88);
            builder.AddAttribute(89, "Key", "MintSubdomainUnavailable");
            builder.AddAttribute(90, "Quantity", 3);
            builder.CloseComponent();
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "ms-auto");
            builder.OpenComponent<TelerikButton>(93);
            builder.AddAttribute(94, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(95, "Icon", "fa-solid fa-square-xmark");
            builder.AddAttribute(96, "Enabled", !TransactionWithUser);
            builder.AddAttribute(97, "ThemeColor", "error");
            builder.AddAttribute(98, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddMarkupContent(99, "\n\n                                    Cancel\n                                ");
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Called by a parent holding a reference to this component. It clears every flag from a
    /// previous run, and clearing TransactionHash also turns off a timer that is still polling.
    /// </summary>
    public void Show(string subdomain)
    {
        Subdomain = subdomain;
        Loading = true;
        TransactionWithUser = false;
        MaxChecksExhausted = false;
        TransactionHash = null;
        // The check is started without awaiting, so Show returns at once. Loading is already true,
        // so the window opens on the spinner until the result arrives and calls StateHasChanged.
        _ = CheckAvailabilityAndPrice();
        Visible = true;
    }

    /// <summary>
    /// Sends the subdomain, parent domain and token id. On success it stores availability and price
    /// and ends Loading.
    /// </summary>
    private async Task CheckAvailabilityAndPrice()
    {
        var availableResult = await _authenticatedApiClient.CheckSubdomainAvailabilityAndPrice(
            new(Subdomain, TokenInfo.Domain, TokenInfo.Id));
        if (availableResult.Success)
        {
            DomainAvailable = availableResult.Result.Available;
            Price = availableResult.Result.Price;
            Loading = false;
            StateHasChanged();
        }
        else
        {
            // On failure the window closes and Loading stays true; the next Show resets it before
            // any content is drawn.
            _dispatcher.Dispatch(new Notify("error", $"There was an error getting subdomain details: {availableResult.ErrorMessage}"));
            Visible = false;
            StateHasChanged();
        }
    }

    private void Cancel()
    {
        Visible = false;
    }

    /// <summary>
    /// Moves the window through its transaction stage: the wallet prompt first, then either a
    /// pending hash or a return to the Register view.
    /// </summary>
    private async Task Submit()
    {
        TransactionWithUser = true;
        // Renders before the await so the button reads "Confirm Transaction..." and is disabled
        // while the user answers the wallet prompt.
        StateHasChanged();
        var mintResult = await _transactionHandler.MintSubdomain(TokenInfo.Id, Subdomain, Price);
        if (mintResult.Success)
        {
            TransactionWithUser = false;
            // Setting the hash switches to the pending view and, on this render, enables the
            // timer.
            TransactionHash = mintResult.Result;
            StateHasChanged();
        }
        else
        {
            // No hash is stored, so the timer stays off. The window goes back to the Register view
            // with the same Price, and the user can try again.
            _dispatcher.Dispatch(new Notify("warning", $"There was an error registering your subdomain: {mintResult.ErrorMessage}"));
            TransactionWithUser = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Polls the full name as "sub.domain.eth" and reads a taken name as proof the mint landed. A
    /// still-available result does nothing and waits for the next tick.
    /// </summary>
    private async Task RecheckAvailability(ulong occurence)
    {
        // At a count of 100 or more no request is sent; the flag switches the view to Cancel only
        // and shows Close again.
        if (occurence >= 100)
        {
            MaxChecksExhausted = true;
            StateHasChanged();
            return;
        }
        var availableResult = await _authenticatedApiClient.CheckSubdomainAvailability($"{Subdomain}.{TokenInfo.Domain}.eth");
        if (availableResult.Success)
        {
            // A false result means the name is no longer free, which is the success case here.
            if (!availableResult.Result)
            {
                _dispatcher.Dispatch(new Notify("success", $"The subdomain has been registered."));
                TransactionWithUser = false;
                MaxChecksExhausted = false;
                // Clearing the hash disables the timer on the next render, so no further ticks
                // run.
                TransactionHash = null;

                _analytics.TrackEvent("SubdomainMinted", new { subdomain = Subdomain, price = Price });
                await RegistrationSuccess.InvokeAsync();
                _dispatcher.Dispatch(new Confetti());
                // The window is hidden by setting Visible; the re-render follows when this timer
                // callback completes.
                Cancel();
            }
        }
        else
        {
            _dispatcher.Dispatch(new Notify("error", $"There was an error checking the status of your transaction: {availableResult.ErrorMessage}"));
            // The hash is kept, so the timer checks again on its next tick.
            StateHasChanged();
        }
    }

    [Inject]
    private ITransactionHandler _transactionHandler { get; set; } = null!;
    [Inject]
    private IAnalytics _analytics { get; set; } = null!;
    [Inject]
    private IDispatcher _dispatcher { get; set; } = null!;
    [Inject]
    private IAuthenticatedApiClient _authenticatedApiClient { get; set; } = null!;
    [Inject]
    private IEthChainConfig _ethChainConfig { get; set; } = null!;
}
