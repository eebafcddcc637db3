/*
 * Drives a four-step claim wizard for the linked domain named by the route Label. On start it
 * fetches that domain from the API, flagging an error and dispatching a notification if the call
 * fails, and subscribes to wallet actions. Each wallet action clears the chosen NFT and claim
 * result; chain, enable and sign changes then recompute the step, while an account change drops
 * back to step 0. WizardValue is 0 until the wallet is enabled, signed and on the configured
 * chain, 1 while picking an NFT, 2 once one is chosen and 3 after a claim, and only these methods
 * change it.
 */
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.ClaimSubdomainSelection.ClaimSubdomain.Components;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Features.Stores.WalletActions;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Common.Models.NftApi;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;
using PinguApps.BlazorComponents.Controls;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.ClaimSubdomainSelection.ClaimSubdomain;

[Route("/linked/claim/{Label}")]
public partial class ClaimSubdomain : FluxorComponent
{
    [Inject]
    private IEthChainConfig _ethChainConfig { get; set; }

    [Inject]
    private IState<WalletState> _walletState { get; set; }

    [Inject]
    private IDispatcher _dispatcher { get; set; }

    [Inject]
    private IApiClient _apiClient { get; set; }

    [Parameter]
    public string Label { get; set; }

    LinkedDomain? Domain { get; set; } = null;

    bool ErrorLoadingDomain { get; set; } = false;

    int WizardValue { get; set; } = 0;

    /// <summary>
    /// Yields true or null, never false, so the step counts as valid only when all three wallet
    /// conditions hold at once.
    /// </summary>
    bool? ConnectValid =>
        (_walletState.Value.Enabled 
            && _walletState.Value.Signed 
            && _walletState.Value.SelectedChain == _ethChainConfig.ChainId)
        ? (true) : (null);

    bool? NftSelected =>
        (SelectedNft is not null)
        ? (true) : (null);

    bool? SubdomainClaimed { get; set; } = null;

    NftInfo? SelectedNft { get; set; }

    string? SubdomainLabel { get; set; }

    protected override void OnInitialized()
    {
        base.OnInitialized();

        GetLinkedDomain();

        SubscribeToAction<SetSelectedAccount>(action => OnSetSelectedAccount(action.SelectedAccount));
        SubscribeToAction<SetSelectedChain>(action => OnSetSelectedChain(action.SelectedChain));
        SubscribeToAction<SetEnabled>(action => OnSetEnabled(action.Enabled));
        SubscribeToAction<SetSigned>(action => OnSetSigned(action.Signed));

        EvaluateConnectWalletStep();
    }

    async Task GetLinkedDomain()
    {
        var result = await _apiClient.GetLinkedDomainByDomainName(Label);
        // Assigned before the success check, so Domain takes whatever a failed result carries.
        Domain = result.Result;

        if (!result.Success)
        {
            ErrorLoadingDomain = true;

            _dispatcher.Dispatch(new Notify("error", $"There was an issue retrieving information about the domain: {result.ErrorMessage}"));
        }

        // The API reply arrives after the first render, so without this the loaded domain or the
        // error flag would not show until some other change re-rendered.
        StateHasChanged();
    }

    /// <summary>
    /// Resets the selection and claim; the connect step is evaluated again when the new account
    /// signs in.
    /// </summary>
    void OnSetSelectedAccount(string selectedAccount)
    {
        WizardValue = 0;
        SelectedNft = null;
        SubdomainClaimed = null;
    }

    void OnSetSelectedChain(long chain)
    {
        SelectedNft = null;
        SubdomainClaimed = null;
        // Passes the action's chain so the check uses the new value instead of reading it from the
        // wallet state.
        EvaluateConnectWalletStep(overrideChain: chain);
    }

    void OnSetEnabled(bool enabled)
    {
        SelectedNft = null;
        SubdomainClaimed = null;
        EvaluateConnectWalletStep(overrideEnabled: enabled);
    }

    void OnSetSigned(bool signed)
    {
        SelectedNft = null;
        SubdomainClaimed = null;
        EvaluateConnectWalletStep(overrideSigned: signed);
    }

    void WizardStepOnChange(WizardStepChangeEventArgs args)
    {
        // Cancels every user-driven step change, so the wizard moves only when code sets
        // WizardValue.
        args.IsCancelled = true;
    }

    void EvaluateConnectWalletStep(bool? overrideEnabled = null, bool? overrideSigned = null, long? overrideChain = null)
    {
        var enabled = overrideEnabled ?? _walletState.Value.Enabled;
        var signed = overrideSigned ?? _walletState.Value.Signed;
        var chain = overrideChain ?? _walletState.Value.SelectedChain;

        // Example: enabled and signed but on chain 5 while the configured chain is 1 gives step 0.
        if (!enabled || !signed || chain != _ethChainConfig.ChainId)
        {
            WizardValue = 0;
            return;
        }

        WizardValue = 1;
    }

    void OnNftSelected(NftInfo nftInfo)
    {
        SelectedNft = nftInfo;
        WizardValue = 2;
    }

    void ReturnToSelectNft()
    {
        SelectedNft = null;
        SubdomainClaimed = null;
        // Goes straight to step 1 without rechecking the wallet.
        WizardValue = 1;
    }

    void OnClaimed(string label)
    {
        SubdomainLabel = label;
        SubdomainClaimed = true;
        // The last step; SubdomainLabel keeps the label reported by the claim.
        WizardValue = 3;
    }
}
