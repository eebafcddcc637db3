/*
 * Backs a Blazor component that offers management actions for one wrapped domain, given as
 * DomainInfo. On initialization it compares the domain's registration rules address with the
 * configured whitelist rules address. If they match, it marks the domain as whitelisted and loads
 * its whitelist mint price from the authenticated API. Each action handler opens one of the dialog
 * windows held in the reference fields, choosing between a whitelist window and a standard window
 * where both exist. A failed price request is reported by dispatching a Notify action.
 */
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Models;
using ZenmeLin.Web3Lib;
using Fluxor;
using Microsoft.AspNetCore.Components;
using System.Numerics;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Components
{
    public partial class ManageTable : ComponentBase
    {
        /// <summary>
        /// GetWhitelistPrice writes the fetched price back onto this same object, so the parent's
        /// instance sees the change.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public TokenInfoExt DomainInfo { get; set; } = null!;

        [Parameter]
        public EventCallback<TokenInfoExt> DomainWithdrawn { get; set; }

        /// <summary>
        /// True only while the whitelist price request is running.
        /// </summary>
        private bool Loading { get; set; }
        private bool IsWhitelist { get; set; }

        /// <summary>
        /// These window references are filled by component references in the markup, and the
        /// handlers below use the ! operator on them, so they expect the windows to have rendered
        /// already.
        /// </summary>
        private LockWindow? _lockWindowRef { get; set; }
        private LockWindow? LockWindowRef => _lockWindowRef;

        private RedirectWindow? _redirectWindowRef { get; set; }
        private RedirectWindow? RedirectWindowRef => _redirectWindowRef;

        private CloseSaleWindow? _closeSaleWindowRef { get; set; }
        private CloseSaleWindow? CloseSaleWindowRef => _closeSaleWindowRef;

        private SetPriceWindow? _setPriceWindowRef { get; set; }
        private SetPriceWindow? SetPriceWindowRef => _setPriceWindowRef;

        private WhitelistOpenSaleWindow? _whitelistOpenSaleWindowRef { get; set; }
        private WhitelistOpenSaleWindow? WhitelistOpenSaleWindowRef => _whitelistOpenSaleWindowRef;

        private WhitelistSetPriceWindow? _whitelistSetPriceWindowRef { get; set; }
        private WhitelistSetPriceWindow? WhitelistSetPriceWindowRef => _whitelistSetPriceWindowRef;

        private SetRoyaltyWindow? _setRoyaltyWindowRef { get; set; }
        private SetRoyaltyWindow? SetRoyaltyWindowRef => _setRoyaltyWindowRef;

        private SetDefaultImageWindow? _setDefaultImageWindowRef { get; set; }
        private SetDefaultImageWindow? SetDefaultImageWindowRef => _setDefaultImageWindowRef;

        private WithdrawWindow? _withdrawWindowRef { get; set; }
        private WithdrawWindow? WithdrawWindowRef => _withdrawWindowRef;

        [Inject]
        private NavigationManager _navigationManager { get; set; } = null!;

        [Inject]
        private IEthChainConfig _ethChainConfig { get; set; } = null!;

        [Inject]
        private IDispatcher _dispatcher { get; set; } = null!;

        [Inject]
        private IAuthenticatedApiClient _authenticatedApiClient { get; set; } = null!;

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // OrdinalIgnoreCase lets addresses that differ only in letter case still match.
            if (string.Equals(DomainInfo.RegistrationRulesAddress, _ethChainConfig.WhitelistRegistrationRules, StringComparison.OrdinalIgnoreCase))
            {
                IsWhitelist = true;

                // This call is not awaited, so OnInitialized returns while the request is still
                // running; the method's own StateHasChanged calls update the view afterwards.
                GetWhitelistPrice();
            }
        }

        private async Task GetWhitelistPrice()
        {
            // Loading is set and the view re-rendered before the await, so the loading state shows
            // for the whole request.
            Loading = true;
            StateHasChanged();
            var priceResp = await _authenticatedApiClient.GetWhitelistDomainMintPrice(DomainInfo.Id);

            if (priceResp.Success)
            {
                // On success the price is stored on the DomainInfo parameter object.
                DomainInfo.WhitelistPrice = priceResp.Result;
            }
            else
            {
                _dispatcher.Dispatch(new Notify("error", "Error occured whilst getting your whitelist price: " + priceResp.ErrorMessage, null));
            }
            // Loading is cleared on both the success and the error path.
            Loading = false;
            StateHasChanged();
        }

        private void Lock()
        {
            LockWindowRef!.Open();
        }

        private void Redirect()
        {
            RedirectWindowRef!.Open();
        }

        private void ChangeForSale()
        {
            // A price of zero is treated as not for sale, so it opens an open-sale dialog: the
            // whitelist window, or SetPriceWindow in for-sale mode. Any other price opens the
            // close-sale window, which both kinds of domain share.
            if (IsWhitelist)
            {
                if (DomainInfo.Price == 0)
                {
                    WhitelistOpenSaleWindowRef!.Open();
                }
                else
                {
                    CloseSaleWindowRef!.Open();
                }
            }
            else  {
                if (DomainInfo.Price == 0)
                {
                    SetPriceWindowRef!.OpenForSale();
                }
                else
                {
                    CloseSaleWindowRef!.Open();
                }
            }
        }

        private void ChangePrice()
        {
            // Whitelist domains get their own price dialog; other domains reuse SetPriceWindow in
            // set-price mode.
            if (IsWhitelist)
            {
                WhitelistSetPriceWindowRef!.Open();
            }
            else
            {
                SetPriceWindowRef!.OpenSetPrice();
            }
        }

        private void ChangeRoyalty()
        {
            SetRoyaltyWindowRef!.Open();
        }

        private void ChangeImage()
        {
            SetDefaultImageWindowRef!.Open();
        }

        private void Withdraw()
        {
            WithdrawWindowRef!.Open();
        }

        private void OpenWhitelist()
        {
            // The domain name is inserted as the last path segment without escaping.
            _navigationManager.NavigateTo($"/manage/wrapped/whitelist/{DomainInfo.Domain}");
        }
    }
}
