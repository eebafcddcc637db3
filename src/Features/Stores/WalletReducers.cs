/*
 * Fluxor reducers for the wallet store. Each one returns a copy of WalletState with only its own
 * fields changed, using a with-expression. The state object is never changed in place.
 */
using Fluxor;

namespace ZenmeLin.BlazorWasm.Features.Stores;

public static class WalletReducers
{
    // SetEnabled must set Enabled: OnClearAccount's disconnect loop ends on it.
    [ReducerMethod]
    public static WalletState OnSetEnabled(WalletState state, WalletActions.SetEnabled action) => state with { Enabled = action.Enabled };

    [ReducerMethod]
    public static WalletState OnSetSelectedAccount(WalletState state, WalletActions.SetSelectedAccount action) => state with { SelectedAccount = action.SelectedAccount };

    [ReducerMethod]
    public static WalletState OnSetSelectedAccountPrettyName(WalletState state, WalletActions.SetSelectedAccountPrettyName action) => state with { SelectedAccountPrettyName = action.SelectedAccountPrettyName };

    /// <summary>
    /// Both fields are overwritten together. Dispatching SetSigned without authentication
    /// information therefore also clears any stored information.
    /// </summary>
    [ReducerMethod]
    public static WalletState OnSetSigned(WalletState state, WalletActions.SetSigned action) => state with { Signed = action.Signed, AuthenticationInformation = action.AuthenticationInformation };

    [ReducerMethod]
    public static WalletState OnSetAccessLevel(WalletState state, WalletActions.SetAccessLevel action) => state with { AccessLevel = action.AccessLevel };

    [ReducerMethod]
    public static WalletState OnSetSelectedChain(WalletState state, WalletActions.SetSelectedChain action) => state with { SelectedChain = action.SelectedChain };
}
