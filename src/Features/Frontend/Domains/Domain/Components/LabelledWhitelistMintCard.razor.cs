/*
 * Loads the labelled whitelist spots that a connected, signed and verified wallet holds for one
 * top-level domain. It checks each spot's full name for availability and lets the user open a mint
 * window for the chosen spot. Loading starts at initialization and again on every wallet
 * access-level change, and a counter makes any load that a newer one has overtaken drop its
 * results. Outcomes reach the user as Notify actions sent to the Fluxor dispatcher, while Loading,
 * Entries and SelectedEntry drive the markup.
 */
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Models;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Web3Lib;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WalletActions = ZenmeLin.BlazorWasm.Features.Stores.WalletActions;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Components
{
    public partial class LabelledWhitelistMintCard : FluxorComponent
    {
        [Inject]
        private IDispatcher _dispatcher { get; set; }

        [Inject]
        private IAuthenticatedApiClient _authenticatedApiClient { get; set; }

        [Inject]
        private IEthChainConfig _ethChainConfig { get; set; }

        [Inject]
        private IState<WalletState> _walletState { get; set; }

        [Parameter]
        [EditorRequired]
        public TopLevelDomain Domain { get; set; }

        /// <summary>
        /// True while a load is in flight; only a load that is still current when it finishes sets
        /// it back to false.
        /// </summary>
        private bool Loading { get; set; }

        /// <summary>
        /// Null before the first load, while a load runs, and when the whitelist query fails or
        /// returns no spots; otherwise it holds every returned spot with its availability.
        /// </summary>
        private List<LabelledWhitelistEntryExt> Entries { get; set; }

        private string SelectedEntry { get; set; }

        /// <summary>
        /// Counts the loads begun, so a load overtaken by a newer one drops its answers.
        /// </summary>
        private int LoadCount { get; set; }

        /// <summary>
        /// Both views are null while Entries is null, and they are re-evaluated on each access
        /// rather than cached.
        /// </summary>
        private IEnumerable<LabelledWhitelistEntryExt> AvailableEntries => this.Entries?.Where(x => x.Available);

        private IEnumerable<LabelledWhitelistEntryExt> UnavailableEntries => this.Entries?.Where(x => !x.Available);

        private LabelledWhitelistMintSubdomainWindow _labelledWhitelistMintSubdomainWindowRef { get; set; }

        private LabelledWhitelistMintSubdomainWindow LabelledWhitelistMintSubdomainWindowRef => _labelledWhitelistMintSubdomainWindowRef;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Started without awaiting, so initialization ends while the requests are pending; the
            // method calls StateHasChanged itself to redraw.
            GetWhitelistSpots();
            // A new access level can make the wallet pass the check in GetWhitelistSpots, so each
            // change reloads, and the load counter lets the latest run win.
            SubscribeToAction<WalletActions.SetAccessLevel>((WalletActions.SetAccessLevel action) =>
            {
                GetWhitelistSpots();
            });
        }

        private async Task GetWhitelistSpots()
        {
            // When the wallet is not enabled, signed and verified, nothing is reset, so any
            // entries from an earlier load stay in place.
            if (_walletState.Value.Enabled &&
                _walletState.Value.Signed &&
                _walletState.Value.AccessLevel.HasFlag(AccessLevel.VerifiedAddress))
            {
                // Example: load 1 is waiting for its reply when an access change starts load 2;
                // after its await, load 1 sees LoadCount is 2 and returns without touching state.
                var load = ++LoadCount;
                Loading = true;
                Entries = null;
                SelectedEntry = null;
                StateHasChanged();
                var result = await this._authenticatedApiClient.GetFinalLabelledWhitelistEntriesForAddressAndDomain(this.Domain.Id);
                if (load != LoadCount)
                    return;
                if (result.Success)
                {

                    if (result.Result != null && result.Result.Count > 0)
                    {
                        // Builds each full name from the spot label and the domain label, e.g.
                        // label bob under domain label example gives bob.example; the same form is
                        // the lookup key below.
                        var labels = result.Result.Select(x => $"{x.Label}.{this.Domain.Label}");
                        var availabilityResult = await this._authenticatedApiClient.CheckEnsAvailableBulk(labels);
                        if (load != LoadCount)
                            return;
                        if (availabilityResult.Success)
                        {
                            // A label the service did not answer for counts as available, as when
                            // the whole check fails below.
                            this.Entries = result.Result.ConvertAll(x => new LabelledWhitelistEntryExt(x, availabilityResult.Result.GetValueOrDefault($"{x.Label}.{this.Domain.Label}", true)));
                            if (AvailableEntries == null ||
                                AvailableEntries.Count(x => x.Available) == 0)
                            {
                                SelectedEntry = null;
                                _dispatcher.Dispatch(new Notify("info", "All of your whitelist spots have been consumed.", null, true, true, 15000));
                            }
                            else
                            {
                                // Picks the first available spot in the order the service returned
                                // them.
                                SelectedEntry = AvailableEntries.First().Label;
                                // N0 prints the count without decimals and with group separators,
                                // for example 1,200 in an English culture.
                                _dispatcher.Dispatch(new Notify("info", $"You have {AvailableEntries.Count():N0} spots remaining on the whitelist!", null, true, true, 15000));
                            }
                        }
                        else
                        {
                            this.Entries = result.Result.ConvertAll(x => new LabelledWhitelistEntryExt(x, true));
                            // Selects the first label, as the markup shows it selected.
                            SelectedEntry = AvailableEntries.First().Label;
                            _dispatcher.Dispatch(new Notify("warning", $"There was an issue checking the availability of your domains, so some may not be available: {availabilityResult.ErrorMessage}", null, true, true, 15000));
                        }
                    }
                    else
                    {
                        // A null or empty list counts as not being on the whitelist, and Entries
                        // stays null from the reset above.
                        SelectedEntry = null;
                        _dispatcher.Dispatch(new Notify("info", "Unfortunately, you aren't on the whitelist.", null, true, true, 15000));
                    }
                }
                else
                {
                    _dispatcher.Dispatch(new Notify("error", $"There was an issue loading your whitelist status: {result.ErrorMessage}", null, true, true, 15000));
                }
                // Every current load reaches this point, whether it succeeded or failed; an
                // overtaken load returns earlier and leaves the reset to the newer load.
                Loading = false;
                StateHasChanged();
            }
        }

        private void Mint()
        {
            // Opens the mint window for the chosen label; SelectedEntry is null when no spot is
            // available or the load failed.
            this.LabelledWhitelistMintSubdomainWindowRef.Show(this.SelectedEntry);
        }
    }
}
