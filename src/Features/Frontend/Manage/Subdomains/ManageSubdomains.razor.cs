/*
 * Shows the wallet's subdomains and its reverse record, reloading both whenever the wallet is
 * signed and has Wallet access. OnInitialized loads once if the wallet is already enabled. It then
 * subscribes to account, chain and access-level actions, and all of them lead to Refresh. Refresh
 * starts ReverseResolve and GetSubdomains without awaiting either, so both requests overlap and
 * each one re-renders on its own. TransformSubdomains makes one more call for pretty names and
 * images, and falls back to bare entries if that call fails.
 */
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Frontend.Models;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Features.Stores.WalletActions;
using ZenmeLin.Web3Lib;
using Fluxor;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Subdomains
{
    public partial class ManageSubdomains
    {
        /// <summary>
        /// Set to true before the subdomain request and cleared once the list is built or the error
        /// has been reported.
        /// </summary>
        private bool Loading { get; set; }
        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Loads at once only when the wallet is already enabled; Refresh checks the remaining
            // conditions.
            if (_walletState.Value.Enabled)
            {
                Refresh();
            }

            base.SubscribeToAction<SetSelectedAccount>(OnSetSelectedAccount);
            base.SubscribeToAction<SetSelectedChain>(OnSetSelectedChain);

            base.SubscribeToAction<SetAccessLevel>((SetAccessLevel action) =>
            {
                Refresh();
            });
        }

        private void OnSetSelectedAccount(SetSelectedAccount action)
        {
            // Refreshes only for a non-null account while the selected chain matches the
            // configured one.
            if (action.SelectedAccount != null && _walletState.Value .SelectedChain == _ethChainConfig.ChainId)
            {
                Refresh();
            }
        }

        private void OnSetSelectedChain(SetSelectedChain action)
        {
            //Wait for the vars to get set, since the event is dispatched first
            if(action.SelectedChain == _ethChainConfig.ChainId && _walletState.Value.SelectedAccount != null)
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            //Refresh info for a new wallet

            if (_walletState.Value.Enabled && _walletState.Value.Signed)
            {
                // HasFlag tests only the Wallet bit, so a level that combines Wallet with other
                // flags also passes.
                if (_walletState.Value.AccessLevel.HasFlag(Common.Enums.AccessLevel.Wallet))
                {
                    ReverseResolve();
                    GetSubdomains();
                }
            }
        }


        private async Task ReverseResolve()
        {

            // Cleared first so the previous account's record is not shown while the lookup runs.
            ReverseRecord = string.Empty;

            //Cache the value for display
            var reverseResolve = await _authenticatedApiClient.ReverseResolve(_walletState.Value.SelectedAccount);
            if (reverseResolve.Success)
            {
                ReverseRecord = reverseResolve.Result ?? string.Empty;
            }
            else
            {
                ReverseRecord = string.Empty;
            }
            StateHasChanged();
        }

        private List<SubdomainExt> Subdomains { get; set; } = new List<SubdomainExt>();

        private async Task GetSubdomains()
        {
            Loading = true;
            // Emptied before the request so the old wallet's entries disappear at once.
            Subdomains = new List<SubdomainExt>();
            StateHasChanged();

            var subdomainResult = await _authenticatedApiClient.GetSubdomainsForOwner();

            if (subdomainResult.Success)
            {
                Subdomains = await TransformSubdomains(subdomainResult.Result);
            }
            else
            {
                // On failure the list stays empty and the user sees a notification carrying the
                // API's error message.
                _dispatcher.Dispatch(new Notify("error", $"Error loading subdomain list: {subdomainResult.ErrorMessage}"));
            }

            Loading = false;
            StateHasChanged();
        }

        private async Task<List<SubdomainExt>> TransformSubdomains(List<Common.Models.Database.Subdomain> subdomains)
        {
            var subdomainOwners = subdomains.Select(x => x.Owner).Where(x => x != null);
            var subdomainRedirects = subdomains.Select(x => x.RedirectAddress).Where(x => x != null);
            // Union removes duplicates, so an address that both owns one subdomain and is the
            // redirect of another is sent only once.
            var allAddresses = subdomainOwners.Union(subdomainRedirects).Cast<string>();

            //Request the names and images simultaneously
            var request = new Common.Models.Api.GetSubdomainsImageAndPrettyNamesRequest(allAddresses.ToList(),
                subdomains.Select(x => new Common.Models.Api.SubdomainAndDomainId(x.FullDomain, x.TopLevelDomainId!.Value)).ToList());

            // The request pairs each FullDomain with TopLevelDomainId.Value, which throws for any
            // subdomain whose id is null.
            var response = await _authenticatedApiClient.GetSubdomainsImageAndPrettyNames(request);

            if (response.Success)
            {
                var prettyNames = response.Result.PrettyNames;
                var images = response.Result.ImageUris;

                // Null owners and redirects are looked up under the "NAN" key; every key must be
                // present in the response or the indexer throws.
                return subdomains.ConvertAll(x => new SubdomainExt(x, prettyNames[x.Owner ?? "NAN"], prettyNames[x.RedirectAddress ?? "NAN"], images[x.FullDomain]));
            }
            else
            {
                // Without names and images each entry is wrapped on its own, so the list still
                // displays.
                return subdomains.ConvertAll(x => new SubdomainExt(x));
            }
        }

        private string ReverseRecord { get; set; } = string.Empty;

        /// <summary>
        /// Replaces the cached reverse record and re-renders without calling the API again.
        /// </summary>
        private void OnNewReverseRecord(string reverseRecord)
        {
            ReverseRecord = reverseRecord;
            StateHasChanged();
        }
    }
}
