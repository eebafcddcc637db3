/*
 * Renders the wallet control from WalletState alone, and each button only calls the wallet
 * handler. With no wallet enabled it shows a connect button. Once enabled it shows a chain-switch
 * button while SelectedChain differs from the configured ChainId, then the account name and a
 * disconnect button. As a FluxorComponent it re-renders when the injected state changes.
 */
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.BlazorWasm.Handlers;

namespace ZenmeLin.BlazorWasm.Features.Components;

/// <summary>
/// Connects the wallet, asks for the configured chain when another is selected, and once connected shows
/// the account's name with a disconnect button.
/// </summary>
public partial class ConnectButton : FluxorComponent
{
    /// <summary>
    /// Appended to the wrapper div's classes. A null value adds nothing.
    /// </summary>
    [Parameter]
    public string ButtonClass { get; set; }

    [Inject]
    private IWalletHandler _walletHandler { get; set; }

    [Inject]
    private IState<WalletState> _walletState { get; set; }

    [Inject]
    private IEthChainConfig _ethChainConfig { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var wallet = _walletState.Value;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"d-flex gap-2 {ButtonClass}");
        if (!wallet.Enabled)
        {
            // Sequence 2 is also used by the switch button, which is safe because the two sit in
            // branches that never render together.
            Button(builder, 2, "btn btn-primary", "fa-solid fa-wallet", "Connect Wallet", () => _walletHandler.OpenModal());
        }
        else
        {
            if (wallet.SelectedChain != _ethChainConfig.ChainId)
                Button(builder, 2, "btn btn-warning", "fa-solid fa-shuffle", $"Switch to {_ethChainConfig.ChainName}", () => _walletHandler.SwitchChain());
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "btn btn-outline-light disabled");
            // Falls back to the raw account when no pretty name is known.
            builder.AddContent(5, wallet.SelectedAccountPrettyName ?? wallet.SelectedAccount);
            builder.CloseElement();
            Button(builder, 6, "btn btn-outline-danger", "fa-solid fa-right-from-bracket", "Disconnect", () => _walletHandler.Disconnect());
        }
        builder.CloseElement();
    }

    /// <summary>
    /// OpenRegion gives each button its own sequence space, so the inner numbers 0–5 can repeat
    /// across calls without confusing the diff.
    /// </summary>
    private void Button(RenderTreeBuilder builder, int sequence, string cssClass, string icon, string text, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, "type", "button");
        // EventCallback bound to this component re-renders it after the handler's task completes.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create(this, onClick));
        builder.AddMarkupContent(4, $"<i class=\"{icon} me-2\"></i>");
        builder.AddContent(5, text);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
