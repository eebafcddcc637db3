/*
 * Renders one of several screens depending on the wallet state held in the Fluxor store, and shows
 * the wrapped Content only when every check passes. The checks run in a fixed order: wallet
 * enabled, message signed, the Default access flag present, RequiredFlags present and, if
 * RequiresCorrectChain is set, the selected chain matching the configured chain id. The first
 * check that fails picks the screen, so a wallet that is both unsigned and on the wrong chain sees
 * only the signing prompt. Each failure screen uses its matching RenderFragment parameter when one
 * is given, otherwise a built-in header and message.
 */
using System.Numerics;
using ZenmeLin.Web3Lib;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using ZenmeLin.BlazorWasm.Features.Stores;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using ZenmeLin.Common.Enums;
using PinguApps.BlazorComponents.Controls;

namespace ZenmeLin.BlazorWasm.Features.Components;

public partial class AccessLevelGate : FluxorComponent
{
    #region Parameters

    [Parameter]
    [EditorRequired]
    public RenderFragment Content { get; set; }

    [Parameter]
    public bool RequiresCorrectChain { get; set; }

    /// <summary>
    /// Every bit in this value must be present in the wallet's access level; at the default value
    /// the gate lets through any wallet that has passed the Default check.
    /// </summary>
    [Parameter]
    public AccessLevel RequiredFlags { get; set; } = AccessLevel.Default;

    /// <summary>
    /// Passed to each built-in DynamicHeaderSizer as its Size; it is not used when a custom
    /// fragment replaces that screen.
    /// </summary>
    [Parameter]
    public int PrebakedHeaderSize { get; set; } = 1;

    [Parameter]
    public RenderFragment UnsignedContent { get; set; }

    [Parameter]
    public RenderFragment AwaitingAuthenticationContent { get; set; }

    [Parameter]
    public RenderFragment UnauthorisedContent { get; set; }

    [Parameter]
    public RenderFragment WrongChainContent { get; set; }

    [Parameter]
    public RenderFragment NotConnectedContent { get; set; }

    #endregion

    #region Injections

    [Inject]
    IEthChainConfig _ethChainConfig { get; set; }

    [Inject]
    IState<WalletState> _walletState { get; set; }

    #endregion

    #region Rendering

    /// <summary>
    /// Each branch uses its own range of sequence numbers, so the renderer can tell the screens
    /// apart when the wallet state changes and the output switches from one branch to another.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_walletState.Value.Enabled)
        {
            // A wallet can be enabled but not yet signed; until it signs, no access level is
            // checked.
            if (!_walletState.Value.Signed)
            {
                if (UnsignedContent is null)
                {
                    builder.OpenComponent<DynamicHeaderSizer>(0);
                    builder.AddAttribute(1, "Size", PrebakedHeaderSize);
                    builder.AddAttribute(2, "Header", "Sign Message");
                    builder.CloseComponent();
                    builder.AddMarkupContent(3, "\n            ");
                    builder.AddMarkupContent(4, "<p>Sign the message in your wallet to complete wallet connection.</p>");
                }
                else
                    builder.AddContent(5, UnsignedContent);
            }
            else if (!_walletState.Value.AccessLevel.HasFlag(AccessLevel.Default))
            {
                // A signed wallet that does not yet have the Default flag is treated as still
                // authenticating, not as unauthorised.
                if (AwaitingAuthenticationContent is null)
                {
                    builder.OpenComponent<DynamicHeaderSizer>(6);
                    builder.AddAttribute(7, "Size", PrebakedHeaderSize);
                    builder.AddAttribute(8, "Header", "Authenticating...");
                    builder.CloseComponent();
                    builder.AddMarkupContent(9, "\n            ");
                    builder.AddMarkupContent(10, "<p>We are just authenticating you, it should only take a moment...</p>");
                }
                else
                    builder.AddContent(11, AwaitingAuthenticationContent);
            }
            else if (!_walletState.Value.AccessLevel.HasFlag(RequiredFlags))
            {
                // HasFlag asks for all of RequiredFlags. For example, if RequiredFlags holds two
                // flags and the wallet has only one, this branch shows the Unauthorised screen.
                if (UnauthorisedContent is null)
                {
                    builder.OpenComponent<DynamicHeaderSizer>(12);
                    builder.AddAttribute(13, "Size", PrebakedHeaderSize);
                    builder.AddAttribute(14, "Header", "Unauthorised");
                    builder.CloseComponent();
                    builder.AddMarkupContent(15, "\n            ");
                    builder.AddMarkupContent(16, "<p>The wallet you have connected is not authorised to access this content.</p>\n            ");
                    builder.AddMarkupContent(17, "<a href=\"/\" class=\"btn btn-primary\" role=\"button\"><i class=\"fa-duotone fa-house\"></i>\n                Home\n            </a>");
                }
                else
                    builder.AddContent(18, UnauthorisedContent);
            }
            else if (RequiresCorrectChain && _walletState.Value.SelectedChain != _ethChainConfig.ChainId)
            {
                // This is checked only after access passes, so an unauthorised wallet on the wrong
                // chain sees the Unauthorised screen.
                if (WrongChainContent is null)
                {
                    builder.OpenComponent<DynamicHeaderSizer>(19);
                    builder.AddAttribute(20, "Size", PrebakedHeaderSize);
                    builder.AddAttribute(21, "Header", "Switch Network");
                    builder.CloseComponent();
                    builder.AddMarkupContent(22, "\n            ");
                    // The paragraph is built element by element because the chain name comes from
                    // configuration and is added as text, not as a fixed markup string.
                    builder.OpenElement(23, "p");
                    builder.AddContent(24, "The page you are viewing requires your wallet to first be connected to the ");
                    builder.AddContent(25, _ethChainConfig.ChainName);
                    builder.AddContent(26, " network.");
                    builder.CloseElement();
                    builder.AddMarkupContent(27, "\n            ");
                    builder.OpenComponent<ConnectButton>(28);
                    builder.CloseComponent();
                }
                else
                    builder.AddContent(29, WrongChainContent);
            }
            else
                builder.AddContent(30, Content);
        }
        else if (NotConnectedContent is null)
        {
            builder.OpenComponent<DynamicHeaderSizer>(31);
            builder.AddAttribute(32, "Size", PrebakedHeaderSize);
            builder.AddAttribute(33, "Header", "Authentication Required");
            builder.CloseComponent();
            builder.AddMarkupContent(34, "\n        ");
            builder.AddMarkupContent(35, "<p>The page you are viewing requires wallet authentication to view. Please connect your wallet to proceed.</p>\n        ");
            builder.OpenComponent<ConnectButton>(36);
            builder.CloseComponent();
        }
        else
            builder.AddContent(37, NotConnectedContent);
    }

    #endregion
}
