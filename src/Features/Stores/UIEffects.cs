/*
 * Turns wallet authentication outcomes into user-facing notifications. A successful authentication
 * dispatches a success Notify, and a failed one dispatches an error Notify that includes the
 * failure's message.
 */
using System.Threading.Tasks;
using Fluxor;
using Microsoft.AspNetCore.Components;

namespace ZenmeLin.BlazorWasm.Features.Stores;

public class UIEffects
{
    /// <summary>
    /// The action type is given in the attribute because this method takes no action parameter.
    /// </summary>
    [EffectMethod(typeof(WalletActions.Authenticated))]
    public Task OnAuthenticated(IDispatcher dispatcher)
    {
        dispatcher.Dispatch(new UIActions.Notify("success", $"Wallet connected."));
        return Task.CompletedTask;
    }

    [EffectMethod]
    public Task OnFailedAuthentication(WalletActions.FailedAuthentication action, IDispatcher dispatcher)
    {
        dispatcher.Dispatch(new UIActions.Notify("error", $"There was an error authenticating with the server: {action.Message}"));
        return Task.CompletedTask;
    }
}
