/*
 * The window moves through three views chosen from its state. The first is a confirmation with a
 * Claim button. The second is a pending spinner with a transaction link while TransactionHash is
 * set. The third is a timeout message once MaxChecksExhausted is set. A check answer that is
 * unsuccessful or still reports the name available changes nothing, so the next interval tries
 * again. After success the window hides itself, clears the hash and calls ClaimSuccess last.
 */
using Blazor.Analytics;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Common.Models.NftApi;

namespace ZenmeLin.BlazorWasm.Features.Frontend.ClaimSubdomainSelection.ClaimSubdomain.Components;

/// <summary>
/// Modal window claiming one label with the selected NFT: Show opens it, Claim sends the transaction, then a
/// timer polls until the name is taken and reports the label through ClaimSuccess.
/// </summary>
public class ClaimWindow : ComponentBase
{
    /// <summary>
    /// Supplies the token id and contract address passed to the claim transaction.
    /// </summary>
    [Parameter, EditorRequired] public NftInfo Nft { get; set; } = null!;
    [Parameter, EditorRequired] public LinkedDomain LinkedDomain { get; set; } = null!;
    [Parameter] public EventCallback<string> ClaimSuccess { get; set; }

    [Inject] private ITransactionHandler _transactionHandler { get; set; } = null!;
    [Inject] private IAuthenticatedApiClient _authenticatedApiClient { get; set; } = null!;
    [Inject] private IEthChainConfig _ethChainConfig { get; set; } = null!;
    [Inject] private IDispatcher _dispatcher { get; set; } = null!;
    [Inject] private IAnalytics _analytics { get; set; } = null!;

    private string Prefix { get; set; } = "";
    private bool Visible { get; set; }
    /// <summary>
    /// True while the wallet prompt is open. It disables the Claim button and hides Close.
    /// </summary>
    private bool TransactionWithUser { get; set; }
    private bool MaxChecksExhausted { get; set; }
    private string? TransactionHash { get; set; }

    /// <summary>
    /// For example, Prefix "42" with DomainName "name.eth" gives "42.name.eth". This is the name
    /// both claimed and polled.
    /// </summary>
    private string FullName => $"{Prefix}.{LinkedDomain.DomainName}";

    /// <summary>
    /// Resets all progress flags so a window reopened for another label starts at the confirmation
    /// view. It must be called before Claim, because Prefix is set only here.
    /// </summary>
    public void Show(string prefix)
    {
        Prefix = prefix;
        TransactionWithUser = false;
        MaxChecksExhausted = false;
        TransactionHash = null;
        Visible = true;
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(0);
        builder.AddAttribute(1, "Centered", true);
        builder.AddAttribute(2, "Modal", true);
        builder.AddAttribute(3, "Width", "450px");
        builder.AddAttribute(4, "Visible", Visible);
        // Keeps Visible in step when the user closes the window, so the next render does not
        // reopen it.
        builder.AddAttribute(5, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => Visible = value));
        builder.AddAttribute(6, "WindowTitle", (RenderFragment)(title => title.AddContent(7, FullName)));
        builder.AddAttribute(8, "WindowActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<WindowAction>(9);
            actions.AddAttribute(10, "Name", "Close");
            // Close is hidden while signing or waiting for a hash, but returns once the checks are
            // exhausted. With a hash set and checks not exhausted, for example, it stays hidden.
            actions.AddAttribute(11, "Hidden", !MaxChecksExhausted && (TransactionWithUser || TransactionHash != null));
            actions.CloseComponent();
        }));
        builder.AddAttribute(12, "WindowContent", (RenderFragment)BuildWindowContent);
        builder.CloseComponent();

        // The timer fires every 10,000 ms up to 100 times, so it polls for about 1,000 seconds.
        // IsEnabled follows TransactionHash, which Check clears on success.
        builder.OpenComponent<AdvancedTimer>(13);
        builder.AddAttribute(14, "OnIntervalElapsed", EventCallback.Factory.Create<ulong>(this, Check));
        builder.AddAttribute(15, "IntervalInMilisec", 10000d);
        builder.AddAttribute(16, "Occurring", Times.Exactly(100));
        builder.AddAttribute(17, "AutoStart", false);
        builder.AddAttribute(18, "IsEnabled", TransactionHash != null);
        builder.CloseComponent();
    }

    private void BuildWindowContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "d-grid gap-2 text-center");
        // Exhaustion is checked first because TransactionHash stays set after a timeout, and the
        // timeout message must replace the spinner.
        if (MaxChecksExhausted)
        {
            builder.OpenComponent<ContentSkeleton>(21);
            builder.AddAttribute(22, "Key", "ClaimSubdomainClaimMaxChecksExhausted");
            builder.CloseComponent();
        }
        else if (TransactionHash != null)
        {
            builder.OpenComponent<TelerikLoader>(23);
            builder.AddAttribute(24, "Size", "lg");
            builder.AddAttribute(25, "ThemeColor", "primary");
            builder.AddAttribute(26, "Type", LoaderType.ConvergingSpinner);
            builder.AddAttribute(27, "Class", "mx-auto");
            builder.CloseComponent();
            builder.OpenComponent<ContentSkeleton>(28);
            builder.AddAttribute(29, "Key", "ClaimSubdomainClaimTransactionPending");
            builder.CloseComponent();
            builder.OpenElement(30, "a");
            builder.AddAttribute(31, "class", "btn btn-primary");
            builder.AddAttribute(32, "target", "_blank");
            // EtherscanBaseUrl must end with "/" since "tx/" is appended directly.
            builder.AddAttribute(33, "href", $"{_ethChainConfig.EtherscanBaseUrl}tx/{TransactionHash}");
            builder.AddContent(34, "View Transaction");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(35, "p");
            // A null NFT title reads as "your NFT".
            builder.AddContent(36, $"Claim {FullName} with {Nft.Title ?? "your NFT"}?");
            builder.CloseElement();
            builder.OpenComponent<TelerikButton>(37);
            builder.AddAttribute(38, "ThemeColor", "success");
            builder.AddAttribute(39, "Icon", "fa-duotone fa-cart-shopping");
            builder.AddAttribute(40, "Enabled", !TransactionWithUser);
            builder.AddAttribute(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Claim));
            builder.AddAttribute(42, "ChildContent", (RenderFragment)(text => text.AddContent(43, TransactionWithUser ? "Confirm Transaction..." : "Claim")));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    private async Task Claim()
    {
        TransactionWithUser = true;
        StateHasChanged();
        // Nft.Id.TokenId is read as a hex string through HexBigInteger before being passed as a
        // uint256.
        var result = await _transactionHandler.ClaimSubdomain(LinkedDomain.EnsId, new HexBigInteger(Nft.Id.TokenId).Value, Nft.Contract.Address, Prefix);
        // Cleared before the result is checked, so a failed or rejected transaction re-enables the
        // Claim button.
        TransactionWithUser = false;
        if (result.Success)
            TransactionHash = result.Result;
        else
            _dispatcher.Dispatch(new Notify("warning", $"There was an error claiming your subdomain: {result.ErrorMessage}"));
        StateHasChanged();
    }

    private async Task Check(ulong occurence)
    {
        // The 100th tick only marks the checks exhausted, matching Times.Exactly(100) above, and
        // makes no further request.
        if (occurence >= 100)
        {
            MaxChecksExhausted = true;
            StateHasChanged();
            return;
        }

        var result = await _authenticatedApiClient.CheckSubdomainAvailability(FullName);
        // An API failure is reported without changing state, so the next tick checks again.
        if (!result.Success)
        {
            _dispatcher.Dispatch(new Notify("error", $"There was an error checking the status of your transaction: {result.ErrorMessage}"));
            return;
        }
        // The claim has gone through once the name is no longer available.
        if (result.Result) return;

        _dispatcher.Dispatch(new Notify("success", $"{FullName} has been claimed."));
        _dispatcher.Dispatch(new Confetti());
        _analytics.TrackEvent("SubdomainClaimed", new { Domain = FullName });
        // Clearing the hash disables the timer and resets the view before ClaimSuccess is told the
        // claimed label.
        TransactionHash = null;
        Visible = false;
        await ClaimSuccess.InvokeAsync(Prefix);
    }
}
