/*
 * Fluxor reducers that return a changed copy of DomainsState for each domain action. A wallet
 * SetSelectedAccount action also replaces the whole state with a fresh default one.
 */
using Fluxor;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Stores;

public static class DomainsReducers
{
    [ReducerMethod]
    public static DomainsState OnSetEnsApproved(DomainsState state, DomainsActions.SetEnsApproved action) => state with { EnsApproved = action.EnsApproved };

    [ReducerMethod]
    public static DomainsState OnSetList(DomainsState state, DomainsActions.SetList action) => state with { Domains = action.Domains };

    /// <summary>
    /// Sets Domains to null rather than to an empty list. EnsApproved is kept.
    /// </summary>
    [ReducerMethod]
    public static DomainsState OnClearList(DomainsState state, DomainsActions.ClearList action) => state with { Domains = null };

    // Both belong to one account, so another account (or none) starts unknown.
    [ReducerMethod]
    public static DomainsState OnSetSelectedAccount(DomainsState state, Features.Stores.WalletActions.SetSelectedAccount action) => new();
}
