/*
 * Fluxor effects that chain wallet sign-in: SetEnabled(true) has the wallet handler authenticate
 * the account and, on success, dispatches SetSigned with the result; OnSetSigned then
 * authenticates with the API, dispatches the returned access level and Authenticated, and
 * OnAuthenticated swaps in a reverse-resolved display name. A wallet failure disconnects through
 * the handler, while an API failure dispatches ClearAccount and FailedAuthentication. ClearAccount
 * resets the access level, drops the API client's stored authentication and, if the wallet is
 * enabled, dispatches SetEnabled(false), which disconnects.
 */
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.Common;
using ZenmeLin.Common.Enums;
using ZenmeLin.Web3Lib.Handlers;
using Fluxor;

namespace ZenmeLin.BlazorWasm.Features.Stores
{
    public class WalletEffects
    {
        private readonly IWalletHandler _walletHandler;
        private readonly IApiClient _apiClient;
        private readonly IAuthenticatedApiClient _authenticatedApiClient;
        private readonly IState<WalletState> _walletState;

        public WalletEffects(IWalletHandler walletHandler, IApiClient apiClient, IAuthenticatedApiClient authenticatedApiClient, IState<WalletState> walletState)
        {
            _walletHandler = walletHandler;
            _apiClient = apiClient;
            _authenticatedApiClient = authenticatedApiClient;
            _walletState = walletState;
        }

        [EffectMethod(typeof(WalletActions.ClearAccount))]
        public Task OnClearAccount(IDispatcher dispatcher)
        {
            // The Enabled check avoids dispatching SetEnabled(false), and with it another
            // Disconnect, when the wallet is already off.
            if (_walletState.Value.Enabled)
            {
                dispatcher.Dispatch(new WalletActions.SetEnabled(false));
            }
            
            dispatcher.Dispatch(new WalletActions.SetAccessLevel(AccessLevel.None));

            _apiClient.ClearAuthenticationInformation();

            return Task.CompletedTask;
        }

        [EffectMethod]
        public async Task OnSetEnabled(WalletActions.SetEnabled action, IDispatcher dispatcher)
        {
            dispatcher.Dispatch(new WalletActions.SetSelectedAccount(action.SelectedAccount));
            // The shortened form from ToPrettyName serves until OnAuthenticated may replace it
            // with a resolved name; a null account gives a null name.
            dispatcher.Dispatch(new WalletActions.SetSelectedAccountPrettyName(action.SelectedAccount?.ToPrettyName()));

            // Signed is reset before any new sign-in; OnSetSigned takes no action for a false
            // value.
            dispatcher.Dispatch(new WalletActions.SetSigned(false));

            if (action.Enabled)
            {
                // Sign in and authenticate with server
                var authenticatedResult = await _walletHandler.Authenticate(action.SelectedAccount);

                if (authenticatedResult.Success && authenticatedResult.Result.IsAuthenticated)
                {
                    dispatcher.Dispatch(new WalletActions.SetSigned(true, authenticatedResult.Result));
                }
                else
                {
                    // Disconnect if something goes wrong
                    await _walletHandler.Disconnect();
                }
            }
            else
            {
                // Disconnect
                await _walletHandler.Disconnect();
            }
        }

        [EffectMethod]
        public async Task OnSetSigned(WalletActions.SetSigned action, IDispatcher dispatcher)
        {
            if (action.Signed)
            {
                var authResult = await _apiClient.Authenticate(action.AuthenticationInformation);

                if (authResult.Success)
                {
                    dispatcher.Dispatch(new WalletActions.SetAccessLevel(authResult.Result.AccessLevel));

                    dispatcher.Dispatch(new WalletActions.Authenticated());
                }
                else
                {
                    dispatcher.Dispatch(new WalletActions.ClearAccount());
                    dispatcher.Dispatch(new WalletActions.FailedAuthentication(authResult.ErrorMessage));
                }
            }
        }

        [EffectMethod(typeof(WalletActions.Authenticated))]
        public async Task OnAuthenticated(IDispatcher dispatcher)
        {
            // SelectedAccount was already set by the dispatch in OnSetEnabled; if resolution
            // fails, the earlier display name is kept.
            var resolveResult = await _authenticatedApiClient.ReverseResolve(_walletState.Value.SelectedAccount);

            if (resolveResult.Success)
            {
                dispatcher.Dispatch(new WalletActions.SetSelectedAccountPrettyName(resolveResult.Result));
            }
        }
    }
}
