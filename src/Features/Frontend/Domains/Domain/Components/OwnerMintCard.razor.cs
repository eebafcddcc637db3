/*
 * A Blazor component that lets a wallet with contract-owner access open a whitelist mint window
 * for a subdomain prefix typed into a form. A new model and its edit context are built on
 * initialization. The mint action passes the current prefix to the window, and a successful
 * registration replaces both so the form starts over.
 */
using ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Models;
using ZenmeLin.BlazorWasm.Features.Frontend.Models;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.Common.Enums;
using ZenmeLin.Web3Lib;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Components;

public partial class OwnerMintCard : FluxorComponent
{
    [Parameter]
    [EditorRequired]
    public TokenInfoExt TokenInfo { get; set; }
    
    [Parameter]
    [EditorRequired]
    public string RegistrationRules { get; set; }
    
    [Inject] private IState<WalletState> _walletState { get; set; }

    [Inject] private IEthChainConfig _ethChainConfig { get; set; }
    private EditContext EditContext { get; set; }
    private RegisterSubdomainModel RegisterSubdomainModel { get; set; }
    private OwnerWhitelistMintSubdomainWindow _ownerWhitelistMintSubdomainWindowRef { get; set; }
    private OwnerWhitelistMintSubdomainWindow OwnerWhitelistMintSubdomainWindowRef => _ownerWhitelistMintSubdomainWindowRef;

    protected override void OnInitialized()
    {
        base.OnInitialized();
        RegisterSubdomainModel = new RegisterSubdomainModel();
        // The EditContext is tied to this exact model instance, so replacing the model means
        // rebuilding the context too, as OnRegistrationSuccess does.
        EditContext = new EditContext(RegisterSubdomainModel);
    }

    private void RegisterWhitelistSubdomain()
    {
        // Without the ContractOwner flag the method does nothing: no window opens and no message
        // is shown.
        if (_walletState.Value.AccessLevel.HasFlag(AccessLevel.ContractOwner))
        {
            OwnerWhitelistMintSubdomainWindowRef.Show(RegisterSubdomainModel.Prefix);
        }
    }

    private void OnRegistrationSuccess()
    {
        RegisterSubdomainModel = new RegisterSubdomainModel();
        EditContext = new EditContext(RegisterSubdomainModel);
        // Requests a re-render so the form picks up the new EditContext.
        StateHasChanged();
    }
}
