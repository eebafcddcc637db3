/*
 * Drives a step wizard for linking a domain, with WizardValue holding the current step from 0 to
 * 4. Wallet changes arriving as store actions either reset the later steps or re-check the wallet
 * step, and the remaining steps advance only through child callbacks. Each step flag is null until
 * its step completes.
 */
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.BlazorWasm.Features.Stores.WalletActions;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Web3Lib;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.LinkDomain;

[Route("/linked/link-ens")]
public partial class LinkDomain : FluxorComponent
{
    [Inject] private IEthChainConfig _ethChainConfig { get; set; } = null!;

    [Inject] private IState<WalletState> _walletState { get; set; } = null!;

    private int WizardValue { get; set; }

    /// <summary>
    /// True only when the wallet is enabled, signed and on the configured chain; otherwise null,
    /// never false.
    /// </summary>
    private bool? ConnectValid =>
        _walletState.Value is { Enabled: true, Signed: true } && _walletState.Value.SelectedChain == _ethChainConfig.ChainId
        ? true
        : null;

    private bool? DomainSelected => SelectedDomain != null ? true : null;

    private bool? ControllerSet { get; set; }

    private bool? DomainConfigured { get; set; }

    private DomainInfo? SelectedDomain { get; set; } = null;

    protected override void OnInitialized()
    {
        base.OnInitialized();

        SubscribeToAction<SetSelectedAccount>(action => OnSetSelectedAccount(action.SelectedAccount));
        SubscribeToAction<SetSelectedChain>(action => OnSetSelectedChain(action.SelectedChain));
        SubscribeToAction<SetAccessLevel  >(action => OnSetAccessLevel(action.AccessLevel));

        EvaluateConnectWalletStep();
    }

    private void OnSetSelectedAccount(string selectedAccount)
    {
        // A new account may not own the selected domain, so all later steps are cleared and the
        // wizard waits for its sign-in.
        WizardValue = 0;
        SelectedDomain = null;
        ControllerSet = null;
        DomainConfigured = null;
    }

    private void OnSetSelectedChain(long chain)
    {
        SelectedDomain = null;
        ControllerSet = null;
        DomainConfigured = null;
        // The action's chain is passed in, so the check uses it instead of the value read from the
        // state.
        EvaluateConnectWalletStep(overrideChain: chain);
    }

    private void OnSetAccessLevel(AccessLevel accessLevel)
    {
        EvaluateConnectWalletStep(accessLevel);
    }

    private void WizardStepOnChange(WizardStepChangeEventArgs args)
    {
        // Step changes made by the user are always cancelled, so only the handlers here move
        // WizardValue.
        args.IsCancelled = true;
    }

    private void EvaluateConnectWalletStep(AccessLevel? overrideAccessLevel = null, long? overrideChain = null)
    {
        var accessLevel   = overrideAccessLevel ?? _walletState.Value.AccessLevel;
        var selectedChain = overrideChain ?? _walletState.Value.SelectedChain;

        // Example: an access level with the Account flag on the configured chain gives step 1; a
        // missing flag or another chain gives step 0.
        if (accessLevel.HasFlag(AccessLevel.Account) && selectedChain == _ethChainConfig.ChainId)
            WizardValue = 1;
        else
            WizardValue = 0;
    }

    private void OnDomainSelected(DomainInfo domainInfo)
    {
        // A null domain is ignored, and the wizard stays on its current step.
        if (domainInfo == null!) return;

        SelectedDomain = domainInfo;
        WizardValue    = 2;
    }

    private void ReturnToSelectDomain()
    {
        SelectedDomain = null;
        ControllerSet  = null;
        DomainConfigured = null;
        WizardValue    = 1;
    }

    private void OnControllerSet()
    {
        ControllerSet = true;
        // Controller done moves step 2 to 3; configuration then moves to 4, the highest step set
        // here.
        WizardValue   = 3;
    }

    private void OnConfigured()
    {
        DomainConfigured = true;
        WizardValue      = 4;
    }
}
