/*
 * Fetches the top-level domain named by the TokenInfo parameter once at initialization and keeps
 * it for the markup. When the lookup fails, it sets Error and sends an error Notify instead.
 */
using System;
using Fluxor;
using System.Threading.Tasks;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.BlazorWasm.Features.Stores;
using Telerik.Blazor.Components;
using Nethereum.Contracts.ContractHandlers;
using ZenmeLin.ApiClient;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Components
{
    public partial class WhitelistMintCard : FluxorComponent
    {
        [Inject]
        private IState<WalletState> _walletState { get; set; }

        [Inject]
        private IDispatcher _dispatcher { get; set; }

        [Inject]
        private IApiClient _apiClient { get; set; }

        [Parameter]
        [EditorRequired]
        public Frontend.Domains.Domain.Models.TokenInfoExt TokenInfo { get; set; }

        private bool Loading { get; set; }
        /// <summary>
        /// Set only on a failed lookup and never reset, since the lookup runs once.
        /// </summary>
        private bool Error { get; set; }

        /// <summary>
        /// Null until a successful lookup, and it stays null after a failure.
        /// </summary>
        public TopLevelDomain Domain { get; set; }


        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Not awaited, so initialization ends while the request is pending; the method redraws
            // itself before and after the request.
            GetDomainInfo();
        }

        private async Task GetDomainInfo()
        {
            Loading = true;
            StateHasChanged();
            var response = await _apiClient.GetTopLevelDomainByLabel(this.TokenInfo.Domain);
            if (response.Success)
            {
                this.Domain = response.Result;
            }
            else
            {
                this.Error = true;
                _dispatcher.Dispatch(new Features.Stores.UIActions.Notify("error", $"There was an issue loading details for the domain: {response.ErrorMessage}", null, true, true, 15000));
            }
            Loading = false;
            StateHasChanged();
        }
    }
}
