/*
 * Shows a wallet owner's wrapped domains alongside their accumulated primary sale funds, and lets
 * them withdraw those funds. Refresh loads the domain list and the fund balance concurrently, and
 * only when the wallet state carries the Verified flag. Domain loading fills Domains from the
 * authenticated API and enriches each token with ENS resolution and registration rules. A
 * withdrawal stores the returned transaction hash, which enables a polling timer; CheckWithdrawal
 * then reads the balance until it reports zero and clears the transaction state. All UI state
 * lives in private properties that the render tree reads, so each change is followed by
 * StateHasChanged.
 */
using Blazor.Analytics;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Models;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Contract;
using ZenmeLin.Web3Lib;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Nethereum.Hex.HexTypes;
using Nethereum.Web3;
using WalletActions = ZenmeLin.BlazorWasm.Features.Stores.WalletActions;
using UIActions = ZenmeLin.BlazorWasm.Features.Stores.UIActions;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped
{
    [Route("/manage/wrapped")]
    public class ManageWrapped : FluxorComponent
    {
        [Inject]
        private IJSRuntime _jsRuntime { get; set; }
        [Inject]
        private IEthChainConfig _ethChainConfig { get; set; }
        [Inject]
        private NavigationManager _navigationManager { get; set; }
        [Inject]
        private IState<WalletState> _walletState { get; set; }
        [Inject]
        private IAnalytics _analytics { get; set; }
        [Inject]
        private ITransactionHandler _transactionHandler { get; set; }
        [Inject]
        private IDispatcher _dispatcher { get; set; }
        [Inject]
        private IAuthenticatedApiClient _authenticatedApiClient { get; set; }

        /// <summary>
        /// Holds one entry per wrapped domain card; it is replaced with a fresh list at the start
        /// of each load and shrinks in place when a ManageTable reports a withdrawn domain.
        /// </summary>
        private List<TokenInfoExt> Domains { get; set; } = new List<TokenInfoExt>();
        /// <summary>
        /// True while a load runs; it disables the Refresh button, shows the large loader, and
        /// suppresses the no-results skeleton.
        /// </summary>
        private bool Loading { get; set; }
        /// <summary>
        /// Null means the balance is not loaded yet, so a spinner shows in its place; Refresh
        /// resets it to null before each reload.
        /// </summary>
        private decimal? AccumulatedFunds { get; set; }
        /// <summary>
        /// Set when a withdrawal is submitted, and cleared when the submission fails or when
        /// polling sees a zero balance, so the Withdraw button stays disabled meanwhile.
        /// </summary>
        private bool TransactionPending { get; set; }
        private bool MaxChecksExhausted { get; set; }
        /// <summary>
        /// Non-null from a successful withdrawal submission until polling sees a zero balance; it
        /// switches the withdraw area to a spinner plus transaction link and enables the timer.
        /// </summary>
        private string TransactionHash { get; set; }

        #region [ Layout ]

        /// <summary>
        /// The sequence numbers are fixed per source position, so Blazor's diff can match frames
        /// between renders; keep each number unique and unchanged when editing this tree.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageMetaData>(0);
            builder.AddAttribute(1, "Title", "Manage Wrapped Domains | ZenmeLin");
            builder.AddAttribute(2, "Description", "With our easy to use ZenmeLin, you can manage all of your wrapped top level ENS domains in one place. From redirecting where it points to configuring options for minting subdomains and more, we make it easy for you to get the most out of your ENS domain names");
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");
            builder.AddMarkupContent(4, "<h1>Manage wrapped domains</h1>\n\n");
            // Everything inside Content is handed to AccessLevelGate together with the Verified
            // flag and the correct-chain requirement.
            builder.OpenComponent<AccessLevelGate>(5);
            builder.AddAttribute(6, "RequiredFlags", AccessLevel.Verified);
            builder.AddAttribute(7, "RequiresCorrectChain", true);
            builder.AddAttribute(8, "PrebakedHeaderSize", 3);
            builder.AddAttribute(9, "Content", (RenderFragment)(content =>
            {
                content.OpenComponent<TelerikButton>(10);
                content.AddAttribute(11, "ThemeColor", "primary");
                content.AddAttribute(12, "Icon", "fa-duotone fa-arrows-rotate");
                content.AddAttribute(13, "Class", "m-1");
                content.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Refresh));
                content.AddAttribute(15, "Enabled", !Loading);
                content.AddAttribute(16, "ChildContent", (RenderFragment)(button =>
                {
                    button.AddMarkupContent(17, "\n            Refresh\n        ");
                }));
                content.CloseComponent();
                content.AddMarkupContent(18, "\n\n        ");

                content.OpenElement(19, "h4");
                content.AddAttribute(20, "class", "d-flex align-items-center justify-content-center");
                content.AddAttribute(21, "id", "primary-funds");
                content.AddMarkupContent(22, "\n            Accumulated Primary Sale Funds:\n");
                // The balance is null both before the first load completes and after a failed fund
                // request, because GetOwnerFunds only assigns it on success, so the spinner stays
                // until a later successful load.
                if (!AccumulatedFunds.HasValue)
                {
                    content.OpenComponent<TelerikLoader>(23);
                    content.AddAttribute(24, "Size", "sm");
                    content.AddAttribute(25, "ThemeColor", "light");
                    content.AddAttribute(26, "Type", LoaderType.ConvergingSpinner);
                    content.AddAttribute(27, "Class", "ms-2");
                    content.CloseComponent();
                }
                else
                {
                    content.OpenElement(28, "span");
                    content.AddAttribute(29, "class", "ms-2");
                    content.AddMarkupContent(30, "\n                    Ξ ");
                    // "N2" formats with two decimals and group separators, so a balance of 1.5
                    // renders as "1.50".
                    content.AddContent(31, AccumulatedFunds.Value.ToString("N2"));
                    content.CloseElement();

                    // A zero balance shows just the amount, with no withdraw control; a positive
                    // one shows either the button or, once a hash exists, the progress view.
                    if (AccumulatedFunds > 0)
                    {
                        if (TransactionHash == null)
                        {
                            content.OpenComponent<TelerikButton>(32);
                            content.AddAttribute(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, WithdrawPrimaryFunds));
                            content.AddAttribute(34, "ThemeColor", "primary");
                            content.AddAttribute(35, "Icon", "fa-duotone fa-money-from-bracket");
                            content.AddAttribute(36, "Class", "ms-3");
                            content.AddAttribute(37, "Enabled", !TransactionPending);
                            content.AddAttribute(38, "ChildContent", (RenderFragment)(button =>
                            {
                                if (TransactionPending)
                                {
                                    button.AddMarkupContent(39, "<span>Confirm Transaction...</span>");
                                    return;
                                }
                                button.AddMarkupContent(40, "<span>Withdraw</span>");
                            }));
                            content.CloseComponent();
                        }
                        else
                        {
                            content.OpenComponent<TelerikLoader>(41);
                            content.AddAttribute(42, "Size", "sm");
                            content.AddAttribute(43, "ThemeColor", "light");
                            content.AddAttribute(44, "Type", LoaderType.ConvergingSpinner);
                            content.AddAttribute(45, "Class", "ms-2");
                            content.CloseComponent();
                            content.AddMarkupContent(46, "\n                        ");
                            content.OpenElement(47, "a");
                            content.AddAttribute(48, "class", "btn btn-primary ms-3");
                            content.AddAttribute(49, "role", "button");
                            content.AddAttribute(50, "target", "_blank");
                            // The hash is appended to the configured explorer base URL under its
                            // tx path, so the link opens that transaction.
                            content.AddAttribute(51, "href", _ethChainConfig.EtherscanBaseUrl + "tx/" + TransactionHash);
                            content.AddMarkupContent(52, "<i class=\"fa-duotone fa-arrow-up-right-from-square me-2\"></i>\n                            View Transaction\n                        ");
                            content.CloseElement();
                        }
                    }
                }
                content.CloseElement();

                if (Loading)
                {
                    content.OpenElement(53, "div");
                    content.AddAttribute(54, "class", "row d-flex");
                    content.OpenComponent<TelerikLoader>(55);
                    content.AddAttribute(56, "Size", "lg");
                    content.AddAttribute(57, "ThemeColor", "primary");
                    content.AddAttribute(58, "Type", LoaderType.ConvergingSpinner);
                    content.AddAttribute(59, "Class", "mx-auto w-auto");
                    content.CloseComponent();
                    content.AddMarkupContent(60, "\n\n                ");
                    content.OpenComponent<ContentSkeleton>(61);
                    content.AddAttribute(62, "Key", "ManageDomainsLoading");
                    content.AddAttribute(63, "Width", "50%");
                    content.AddAttribute(64, "Class", "mx-auto");
                    content.CloseComponent();
                    content.CloseElement();
                }

                content.OpenElement(65, "div");
                content.AddAttribute(66, "class", "row");
                // With no domains, the skeleton only appears once loading has finished; during a
                // load the large loader above is the only placeholder.
                if (Domains.Any())
                {
                    content.OpenElement(67, "div");
                    content.AddAttribute(68, "id", "domains-row");
                    content.AddAttribute(69, "class", "row mx-auto justify-content-center");
                    foreach (var domain in Domains)
                    {
                        content.OpenElement(70, "div");
                        // Keying each card by its TokenInfoExt instance lets Blazor keep the
                        // remaining cards' component state when OnDomainWithdrawn removes one
                        // entry from Domains.
                        content.SetKey(domain);
                        content.AddAttribute(71, "class", "grid-item w-fit-content mb-4");
                        content.OpenComponent<TelerikCard>(72);
                        content.AddAttribute(73, "Class", "d-inline-block");
                        content.AddAttribute(74, "ChildContent", (RenderFragment)(card =>
                        {
                            card.OpenComponent<CardHeader>(75);
                            card.AddAttribute(76, "ChildContent", (RenderFragment)(header =>
                            {
                                header.OpenComponent<CardTitle>(77);
                                header.AddAttribute(78, "Class", "text-center");
                                header.AddAttribute(79, "ChildContent", (RenderFragment)(title =>
                                {
                                    title.OpenElement(80, "a");
                                    title.AddAttribute(81, "href", "/domains/" + domain.Domain);
                                    title.AddContent(82, domain.Domain + ".eth");
                                    title.CloseElement();
                                    title.AddMarkupContent(83, "\n                                            ");
                                    title.OpenElement(84, "a");
                                    title.AddAttribute(85, "href", BuildTweetLink(domain));
                                    title.AddAttribute(86, "target", "_blank");
                                    title.AddAttribute(87, "class", "btn btn-outline-primary ms-2 text-white");
                                    title.AddAttribute(88, "role", "button");
                                    title.AddMarkupContent(89, "<i class=\"fa-brands fa-twitter c-twitter-logo\"></i>\n                                                Share\n                                            ");
                                    title.CloseElement();
                                }));
                                header.CloseComponent();
                            }));
                            card.CloseComponent();
                            card.AddMarkupContent(90, "\n                                    ");
                            card.OpenComponent<CardBody>(91);
                            card.AddAttribute(92, "Class", "p-0");
                            card.AddAttribute(93, "ChildContent", (RenderFragment)(body =>
                            {
                                body.OpenComponent<ManageTable>(94);
                                body.AddAttribute(95, "DomainInfo", domain);
                                // ManageTable calls back with its own TokenInfoExt, which is the
                                // same instance held in Domains, so OnDomainWithdrawn's Remove can
                                // find it.
                                body.AddAttribute(96, "DomainWithdrawn", EventCallback.Factory.Create<TokenInfoExt>(this, OnDomainWithdrawn));
                                body.CloseComponent();
                            }));
                            card.CloseComponent();
                        }));
                        content.CloseComponent();
                        content.CloseElement();
                    }
                    content.CloseElement();
                }
                else if (!Loading)
                {
                    content.OpenComponent<ContentSkeleton>(97);
                    content.AddAttribute(98, "Key", "ManageDomainsNoResults");
                    content.AddAttribute(99, "Class", "mx-auto");
                    content.AddAttribute(100, "Quantity", 3);
                    content.CloseComponent();
                }
                content.CloseElement();
                content.AddMarkupContent(101, "\n\n        ");

                // The timer polls CheckWithdrawal every 10 seconds, at most 100 times, which is
                // roughly 16 minutes; it does not start by itself, and it is enabled only while a
                // transaction hash is held.
                content.OpenComponent<AdvancedTimer>(102);
                content.AddAttribute(103, "OnIntervalElapsed", EventCallback.Factory.Create<ulong>(this, CheckWithdrawal));
                content.AddAttribute(104, "IntervalInMilisec", 10000d);
                content.AddAttribute(105, "Occurring", Times.Exactly(100));
                content.AddAttribute(106, "AutoStart", false);
                content.AddAttribute(107, "IsEnabled", TransactionHash != null);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        #endregion

        #region [ General ]

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Refresh is started without being awaited; the StateHasChanged calls inside it
            // re-render the page as data arrives.
            Refresh();

            // Reloads whenever the wallet's access level is set, so a wallet that becomes Verified
            // after the page opens gets its domains and funds without a manual refresh.
            SubscribeToAction<WalletActions.SetAccessLevel>(action =>
            {
                Refresh();
            });
        }

        #endregion

        #region [ Data Retrieval ]

        /// <summary>
        /// Clears the current list first, so stale cards disappear while loading; on failure the
        /// list stays empty and the no-results skeleton shows once Loading is false.
        /// </summary>
        private async Task GetTokensForOwner()
        {
            Loading = true;
            Domains = new List<TokenInfoExt>();
            StateHasChanged();

            var domainResult = await _authenticatedApiClient.GetTokenInfosForUser();
            if (domainResult.Success)
                Domains = await EnrichTokenInfos(domainResult.Result);
            else
            {
                // Notify also carries a 15000 value, the same figure that every other notification
                // on this page passes.
                _dispatcher.Dispatch(new UIActions.Notify("error", $"Error occured whilst retrieving your wrapped domains: {domainResult.ErrorMessage}", null, true, true, 15000));
            }
            Loading = false;
            StateHasChanged();
        }

        /// <summary>
        /// Starts the ENS resolution and the registration-rule requests together and waits for
        /// both, so the total wait is set by the slower of the two.
        /// </summary>
        private async Task<List<TokenInfoExt>> EnrichTokenInfos(List<TokenInfo> domains)
        {
            var resolveEnsResult = _authenticatedApiClient.ResolveEnsBulk(domains);
            var getRegistrationRulesResult = _authenticatedApiClient.GetDomainsRegistrationRules(domains.Select(x => x.Id));
            await Task.WhenAll(resolveEnsResult, getRegistrationRulesResult);

            if (resolveEnsResult.Result.Success && getRegistrationRulesResult.Result.Success)
                return domains.ConvertAll(x => new TokenInfoExt(x, resolveEnsResult.Result.Result[x.Domain], getRegistrationRulesResult.Result.Result[x.Id.ToHexBigInteger().HexValue]));
            else if (!resolveEnsResult.Result.Success)
            {
                _dispatcher.Dispatch(new UIActions.Notify("warning", $"There was an issue resolving your domains: {resolveEnsResult.Result.ErrorMessage}", null, true, true, 15000));
            }
            else
            {
                _dispatcher.Dispatch(new UIActions.Notify("warning", $"There was an issue resolving your domains: {getRegistrationRulesResult.Result.ErrorMessage}", null, true, true, 15000));
            }

            // Reached whenever either call failed, so the page still lists the domains, built
            // without the resolution or rule data.
            return domains.ConvertAll(x => new TokenInfoExt(x));
        }

        /// <summary>
        /// Leaves AccumulatedFunds untouched on failure, which keeps whatever Refresh set it to,
        /// normally null.
        /// </summary>
        private async Task GetOwnerFunds()
        {
            var result = await _authenticatedApiClient.GetOwnerFunds();
            if (result.Success)
            {
                // The API returns wei, and FromWei scales it to ether, so 1500000000000000000
                // becomes 1.5.
                AccumulatedFunds = Web3.Convert.FromWei(result.Result);
            }
            else
            {
                _dispatcher.Dispatch(new UIActions.Notify("warning", $"Error occured whilst retrieving your claimable balance: {result.ErrorMessage}", null, true, true, 15000));
            }
        }
        #endregion

        #region [ UI Actions ]

        /// <summary>
        /// Does nothing unless the wallet's access level includes Verified, so an unverified wallet
        /// keeps the empty list and the null balance.
        /// </summary>
        private async Task Refresh()
        {
            if (_walletState.Value.AccessLevel.HasFlag(AccessLevel.Verified))
            {
                Loading = true;
                AccumulatedFunds = null;
                StateHasChanged();

                // Both loads run concurrently; GetTokensForOwner clears Loading when its own part
                // ends, and this method sets it false again once both tasks have completed.
                var domainTask = GetTokensForOwner();
                var fundTask = GetOwnerFunds();

                await Task.WhenAll(domainTask, fundTask);
                Loading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Marks the transaction pending before awaiting the wallet so the button is disabled and
        /// relabelled at once, which keeps it from being pressed twice while the user confirms.
        /// </summary>
        private async Task WithdrawPrimaryFunds()
        {
            TransactionPending = true;
            StateHasChanged();

            var result = await _transactionHandler.WithdrawPrimarySalesFunds();
            if (result.Success)
            {
                // Storing the hash swaps the button for the spinner and link on the next render
                // and enables the polling timer; TransactionPending stays true until
                // CheckWithdrawal clears it.
                TransactionHash = result.Result;
                // Reports the balance shown when the withdrawal was sent, since AccumulatedFunds
                // is not changed here.
                _analytics.TrackEvent("WithdrawPrimaryFunds", new
                {
                    address = _walletState.Value.SelectedAccount,
                    amount = AccumulatedFunds
                });
            }
            else
            {
                _dispatcher.Dispatch(new UIActions.Notify("warning", $"There was an issue sending your withdraw transaction: {result.ErrorMessage}", null, true, true, 15000));
                // Resetting only on failure re-enables the Withdraw button so the user can try
                // again; no hash is stored in this case, so the timer stays disabled.
                TransactionPending = false;
            }

            StateHasChanged();
        }

        /// <summary>
        /// The text is placed in the query string without further encoding; "%23" is the encoded
        /// form of '#', so the tweet text contains a hashtag.
        /// </summary>
        private string BuildTweetLink(TokenInfo tokenInfo)
        {
            // For a domain "example", the text ends with "subdomains of example.eth here!".
            var text = "Check out my %23ENS domain on ZenmeLin! You can register your own subdomains of XXX.eth here!".Replace("XXX", tokenInfo.Domain);
            // NavigationManager.BaseUri ends in a slash, so the shared URL takes the form base +
            // "domains/example".
            return $"https://twitter.com/intent/tweet?url={_navigationManager.BaseUri}domains/{tokenInfo.Domain}&via=domains_demo&text={text}";
        }

        /// <summary>
        /// Treats a zero balance as the sign that the withdrawal has landed; a non-zero balance
        /// does nothing and waits for the next timer tick.
        /// </summary>
        private async Task CheckWithdrawal(ulong occurence)
        {
            var result = await _authenticatedApiClient.GetOwnerFunds();
            if (result.Success)
            {
                if (result.Result == 0)
                {
                    _analytics.TrackEvent("OwnerFundsWithdrawn",
                        new
                        {
                            amount = AccumulatedFunds
                        });
                    // The dispatched Confetti action is the celebration effect for a completed
                    // withdrawal, and the Notify after it reports success.
                    _dispatcher.Dispatch(new UIActions.Confetti());
                    _dispatcher.Dispatch(new UIActions.Notify("success", $"Your accumulated primary sale funds have been withdrawn.", null, true, true, 15000));
                    TransactionPending = false;
                    // Clearing the hash disables the timer on the next render and hides the
                    // transaction link; setting the balance to zero hides the withdraw controls.
                    TransactionHash = null;
                    AccumulatedFunds = 0;
                    StateHasChanged();
                }
            }
            else
            {
                _dispatcher.Dispatch(new UIActions.Notify("error", $"Encountered an error checking your transaction result: {result.ErrorMessage}", null, true, true, 15000));
                // The hash is kept, so the timer checks again on its next tick.
                StateHasChanged();
            }
        }

        private async Task OnDomainWithdrawn(TokenInfoExt tokenInfo)
        {
            // Removes by reference from the list the cards are rendered from, so the keyed card
            // for that domain disappears on the next render.
            Domains.Remove(tokenInfo);
            StateHasChanged();
        }

        #endregion
    }
}
