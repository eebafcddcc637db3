/*
 * Drives the /wrap page as a step wizard whose current step is WizardValue: 0 while the wallet is
 * not verified on the configured chain, 1 while ENS approval is checked, 2 for picking a domain, 3
 * for depositing it and 4 once deposited. Steps move only through code, because step changes made
 * by the user are cancelled. Wallet actions dispatched through Fluxor re-run the connect check,
 * which leads into the approval check, while callbacks from the domain and deposit components move
 * the wizard forward or back.
 */
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Frontend.Stores;
using ZenmeLin.BlazorWasm.Features.Frontend.Wrap.Components;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Web3Lib;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;
using WalletActions = ZenmeLin.BlazorWasm.Features.Stores.WalletActions;
using UIActions = ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using DomainsActions = ZenmeLin.BlazorWasm.Features.Frontend.Stores.DomainsActions;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Wrap
{
    [Route("/wrap")]
    public partial class Wrap : FluxorComponent
    {
        [Inject] private IDispatcher _dispatcher { get; set; }
        [Inject] private IAuthenticatedApiClient _authenticatedApiClient { get; set; }
        
        [Inject] private IEthChainConfig _ethChainConfig { get; set; }

        [Inject] private IState<DomainsState> _domainsState { get; set; }
        [Inject] private IState<WalletState> _walletState { get; set; }

        private int WizardValue { get; set; }

        /// <summary>
        /// Each of these three flags yields true or null, never false, so an unmet condition gives
        /// null instead of false.
        /// </summary>
        private bool? ConnectValid => _walletState.Value.Enabled && _walletState.Value.Signed && _walletState.Value.SelectedChain == _ethChainConfig.ChainId ? true : null;
        private bool? ApproveValid => !_domainsState.Value.EnsApproved ? null : true;
        private bool? DomainSelected => SelectedDomain is not null ? true : null;
        private bool? DomainDeposited { get; set; }
        
        private DomainInfo SelectedDomain { get; set; }

        private bool LoadingApproveValid { get; set; } = false;

        protected override void OnInitialized()
        {
            base.OnInitialized();

            SubscribeToAction<WalletActions.SetSelectedAccount>(action => OnSetSelectedAccount(action.SelectedAccount));
            // The chain and access level carried by the action are passed in directly instead of
            // being read back from the wallet state.
            SubscribeToAction<WalletActions.SetSelectedChain>(async action => await OnSetSelectedChain(action.SelectedChain));
            SubscribeToAction<WalletActions.SetAccessLevel>(async action => await OnSetAccessLevel(action.AccessLevel));

            EvaluateConnectWalletStep();
        }

        private void OnSetSelectedAccount(string selectedAccount)
        {
            // A domain chosen under one account must not carry over to another; the wizard waits
            // for the new account's sign-in.
            WizardValue = 0;
            SelectedDomain = null;
        }

        private async Task OnSetSelectedChain(long chain)
        {
            await EvaluateConnectWalletStep(overrideChain: chain);
        }
        
        private async Task OnSetAccessLevel(AccessLevel accessLevel)
        {
            await EvaluateConnectWalletStep(overrideAccessLevel: accessLevel);
        }
        
        private void WizardStepOnChange(WizardStepChangeEventArgs args)
        {
            // Cancelling every user-initiated step change leaves WizardValue under the sole
            // control of the handlers in this class.
            args.IsCancelled = true;
        }

        private async Task EvaluateConnectWalletStep(AccessLevel? overrideAccessLevel = null, long? overrideChain = null)
        {
            var accessLevel = overrideAccessLevel ?? _walletState.Value.AccessLevel;
            var chain = overrideChain ?? _walletState.Value.SelectedChain;

            // HasFlag requires the Verified bit; for example, a verified wallet on chain 1 when
            // the configured chain is 5 still stays at step 0.
            if (!accessLevel.HasFlag(AccessLevel.Verified) || chain != _ethChainConfig.ChainId)
            {
                WizardValue = 0;
            }
            else
            {
                WizardValue = 1;

                await EvaluateApprovalStep();
            }
        }

        private async Task EvaluateApprovalStep()
        {
            // A stored approval moves straight to step 2, yet the server is still asked so the
            // stored flag gets refreshed.
            if (ApproveValid == true)
            {
                WizardValue = 2;
            }

            // The loading flag is set and the component re-rendered before the call, then cleared
            // afterwards on both the success and the failure path.
            LoadingApproveValid = true;
            StateHasChanged();
            
            var result = await _authenticatedApiClient.IsEnsApproved();

            if (result.Success)
            {
                _dispatcher.Dispatch(new DomainsActions.SetEnsApproved(result.Result));

                // Unlike the caller, this reads enabled, signed and chain from state, so step 2
                // also needs a signed wallet; a failed check leaves the step unchanged and only
                // raises a notification.
                if (result.Result && ConnectValid == true)
                {
                    WizardValue = 2;
                }
            }
            else
            {
                _dispatcher.Dispatch(new UIActions.Notify("error", $"There was an error checking if you have approved ENS: {result.ErrorMessage}"));
            }

            LoadingApproveValid = false;
            StateHasChanged();
        }

        private void OnDomainSelected(DomainInfo domainInfo)
        {
            // A null selection is ignored, so the wizard stays on step 2.
            if (domainInfo is not null)
            {
                SelectedDomain = domainInfo;
                WizardValue = 3;
            }
        }

        private void OnDepositBack()
        {
            // Going back clears the chosen domain so step 3 cannot reuse it.
            SelectedDomain = null;
            WizardValue = 2;
        }

        private void OnDeposited()
        {
            DomainDeposited = true;
            WizardValue = 4;
            StateHasChanged();
        }
    }
}
