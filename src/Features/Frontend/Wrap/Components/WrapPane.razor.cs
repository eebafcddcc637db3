/*
 * Blazor pane that wraps the selected domain and then watches for the wrap to be confirmed. On
 * init it fetches the domain's deposit cost from the authenticated API and shows it in ether
 * units. The first parameter set builds the form model and its edit context. Wrap sends the
 * transaction and stores the returned hash. RequestWrapCheck is called with an occurrence count
 * and polls the domain's owner until it matches the configured contract address, then resets the
 * pane state and raises Deposited.
 */
using Blazor.Analytics;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Frontend.Stores.DomainsActions;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Contract;
using ZenmeLin.Web3Lib;
using ZenmeLin.Web3Lib.Handlers;
using Fluxor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Nethereum.Util;
using Nethereum.Web3;
using System.Numerics;
using Telerik.Blazor.Components;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Components;
using Majorsoft.Blazor.Components.Timer;
using ZenmeLin.BlazorWasm.Handlers;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Wrap.Components;

public partial class WrapPane
{
    [Parameter]
    public DomainInfo SelectedDomain { get; set; }

    [Parameter]
    public EventCallback Back { get; set; }

    [Parameter]
    public EventCallback Deposited { get; set; }

    [Inject]
    private IAnalytics _analytics { get; set; }

    [Inject]
    private IEthChainConfig _ethChainConfig { get; set; }

    [Inject]
    private ITransactionHandler _transactionHandler { get; set; }

    [Inject]
    private IDispatcher _dispatcher { get; set; }

    [Inject]
    private IAuthenticatedApiClient _authenticatedApiClient { get; set; }

    private TelerikAnimationContainer _animationContainerRef { get; set; }
    private TelerikAnimationContainer AnimationContainerRef => _animationContainerRef;

    private bool TransactionPending { get; set; } = false;
    private bool MaxChecksExhausted { get; set; } = false;
    private string TransactionHash { get; set; }
    private WrapDomainModel WrapDomainModel { get; set; }
    private EditContext EditContext { get; set; }
    private bool AdvancedExpanded { get; set; } = false;
    private decimal? DepositCost { get; set; } = null;

    private string AdvancedExpanderIcon
    {
        get
        {
            if (!AdvancedExpanded)
                return "fa-duotone fa-angle-down";

            return "fa-duotone fa-angle-up";
        }
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();

        // Not awaited, so it finishes after the first render and calls StateHasChanged itself to
        // show the cost.
        GetDepositCost();
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        // The model is built only once, so later parameter sets do not discard the user's edits.
        // After a confirmed wrap it is nulled, so the next parameter set builds a fresh one.
        if (WrapDomainModel is null)
        {
            WrapDomainModel = new WrapDomainModel(SelectedDomain.Label, SelectedDomain.TokenId);
            EditContext = new EditContext(WrapDomainModel);
        }
    }

    private async Task GetDepositCost()
    {
        var result = await _authenticatedApiClient.GetDepositCost(SelectedDomain.TokenId);

        if (result.Success)
        {
            // The API returns the cost in wei, and FromWei divides by 10^18. For example,
            // 1000000000000000000 becomes 1.
            DepositCost = Web3.Convert.FromWei(result.Result);
            StateHasChanged();
        }
        else
            _dispatcher.Dispatch(new Notify("error", "Error retrieving deposit cost: " + result.ErrorMessage));
    }

    private async Task ToggleAdvanced()
    {
        // The expanded flag flips only after the animation call completes.
        if (AdvancedExpanded)
            await AnimationContainerRef.HideAsync();
        else
            await AnimationContainerRef.ShowAsync();

        AdvancedExpanded = !AdvancedExpanded;
    }

    private async Task Wrap()
    {
        // Rendering before the await shows the pending state while the transaction is being sent.
        TransactionPending = true;
        StateHasChanged();

        Web3Result<string> result = await _transactionHandler.WrapDomain(WrapDomainModel);

        if (result.Success)
            TransactionHash = result.Result;
        else
            _dispatcher.Dispatch(new Notify("warning", "There was an issue sending your wrap transaction: " + result.ErrorMessage));

        // Cleared on both success and failure, so the form becomes usable again either way.
        TransactionPending = false;
        StateHasChanged();
    }

    private async Task RequestWrapCheck(ulong occurence)
    {
        // At 100 or more checks, polling gives up: the flag is set and the API is not called
        // again.
        if (occurence >= 100)
        {
            MaxChecksExhausted = true;
            StateHasChanged();
            return;
        }

        ApiResult<string> result = await _authenticatedApiClient.GetDomainOwner(SelectedDomain.TokenId);

        if (result.Success)
        {
            // The wrap counts as confirmed once the owner becomes the contract address. The
            // comparison ignores case because hex addresses can differ in letter casing. Any other
            // owner does nothing here, so a later check can still succeed.
            if (String.Equals(result.Result, _ethChainConfig.ContractAddress, StringComparison.OrdinalIgnoreCase))
            {
                _dispatcher.Dispatch(new Notify("success", "Domain successfully wrapped!"));
                _dispatcher.Dispatch(new ClearList());
                // Clearing the hash and model returns the pane to its starting state for the next
                // wrap.
                TransactionHash = null;
                WrapDomainModel = null;

                _analytics.TrackEvent("DomainWrapped", new { Domain = SelectedDomain.Domain });
                _dispatcher.Dispatch(new Confetti());
                await Deposited.InvokeAsync();
            }
        }
        else
        {
            _dispatcher.Dispatch(new Notify("error", "There was an issue checking the status of your transaction: " + result.ErrorMessage));
        }
    }
}
