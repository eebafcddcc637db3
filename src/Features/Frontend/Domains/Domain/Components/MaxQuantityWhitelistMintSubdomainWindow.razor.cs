/*
 * Runs a modal window that registers one subdomain of a given top-level domain through a whitelist
 * mint, from loading its fee and proofs to confirming that the name was taken. Show resets the
 * per-attempt state, opens the window and starts Refresh, which fetches availability, price and
 * whitelist proofs in parallel; if either request fails, the window closes. A valid form submit
 * hands price, token id, subdomain, proofs and the chosen address to the transaction handler, and
 * the returned hash switches the view to a pending state and enables a timer. Each timer tick
 * calls CheckComplete, which treats the full name turning unavailable as success and closes the
 * window. What is rendered is decided from the shared flags Loading, MaxChecksExhausted,
 * DomainAvailable, TransactionHash and TransactionWithUser.
 */
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Models;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Features.Stores.WalletActions;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Web3Lib;
using ZenmeLin.Web3Lib.Handlers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazor.Analytics;
using Fluxor;
using Nethereum.Hex.HexTypes;
using Nethereum.Util;
using Nethereum.Web3;
using System.Linq.Expressions;
using System.Numerics;
using Telerik.Blazor.Components;
using Majorsoft.Blazor.Components.Timer;
using TransactionHandler = ZenmeLin.BlazorWasm.Handlers.TransactionHandler;
using Fluxor.Blazor.Web.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Components
{
    public class MaxQuantityWhitelistMintSubdomainWindow : FluxorComponent
    {
        /// <summary>
        /// The top-level domain the subdomain is minted under; its Label builds the displayed name,
        /// its TokenId goes to the price check and the mint, and its Id selects the whitelist entry
        /// for proofs.
        /// </summary>
        [Parameter, EditorRequired]
        public TopLevelDomain Domain { get; set; }

        /// <summary>
        /// Awaited by CheckComplete once the subdomain is seen as registered, before the window
        /// closes.
        /// </summary>
        [Parameter]
        public EventCallback RegistrationSuccess { get; set; }

        /// <summary>
        /// Supplies the selected account used as the default mint address and the access level that
        /// Refresh requires before loading.
        /// </summary>
        [Inject]
        IState<WalletState> _walletState { get; set; } = null!;

        [Inject]
        ITransactionHandler _transactionHandler { get; set; } = null!;

        [Inject]
        IAnalytics _analytics { get; set; } = null!;

        [Inject]
        IDispatcher _dispatcher { get; set; }

        [Inject]
        IAuthenticatedApiClient _authenticatedApiClient { get; set; } = null!;

        [Inject]
        IEthChainConfig _ethChainConfig { get; set; } = null!;

        /// <summary>
        /// Subdomain label set by Show; combined as label.domain.eth for the title and the
        /// completion check.
        /// </summary>
        string Subdomain { get; set; } = null!;

        /// <summary>
        /// Bound two-way to the window; Refresh does nothing while it is false, so Show sets it
        /// before starting Refresh.
        /// </summary>
        bool Visible { get; set; } = false;

        /// <summary>
        /// True while Refresh waits on its two requests; the gated content then shows only the
        /// skeleton and spinner.
        /// </summary>
        bool Loading { get; set; } = false;

        /// <summary>
        /// True from the moment Submit starts until the transaction handler returns; it disables
        /// both form buttons and hides the close action.
        /// </summary>
        bool TransactionWithUser { get; set; } = false;

        /// <summary>
        /// Set when CheckComplete is called with occurrence 100, ending the wait for the pending
        /// transaction and offering only Cancel.
        /// </summary>
        bool MaxChecksExhausted { get; set; } = false;

        /// <summary>
        /// Null means no transaction is pending; a value switches the content to the pending view
        /// and enables the polling timer.
        /// </summary>
        string TransactionHash { get; set; } = null!;

        /// <summary>
        /// Starts false and is only set by a successful price check, so the form isn't offered
        /// before one succeeds.
        /// </summary>
        bool DomainAvailable { get; set; } = false;

        /// <summary>
        /// Fee in wei as returned by the price check; passed unchanged to the mint and shown
        /// converted to ether.
        /// </summary>
        BigInteger Price { get; set; } = 0;

        /// <summary>
        /// Whitelist proofs returned by the API, passed as-is to the mint call.
        /// </summary>
        List<byte[]> Proofs { get; set; } = null!;

        MintToModel MintToModel { get; set; } = null!;

        /// <summary>
        /// Recreated on every Show over a new MintToModel, so validation messages from an earlier
        /// attempt don't carry over.
        /// </summary>
        EditContext EditContext { get; set; } = null!;

        /// <summary>
        /// Guards the SetAccessLevel subscription so repeated Show calls don't register the handler
        /// more than once.
        /// </summary>
        bool HasSubscribed { get; set; } = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikWindow>(0);
            builder.AddAttribute(1, "Centered", true);
            builder.AddAttribute(2, "Modal", true);
            builder.AddAttribute(3, "Draggable", false);
            builder.AddAttribute(4, "Width", "450px");
            builder.AddAttribute(5, "Resizable", false);
            builder.AddAttribute(6, "Visible", Visible);
            builder.AddAttribute(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { Visible = value; }));
            // The title reads as the full name, e.g. subdomain "shop" under label "alice" gives
            // "shop.alice.eth".
            builder.AddAttribute(8, "WindowTitle", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(9, Subdomain + "." + Domain.Label + ".eth");
            }));
            builder.AddAttribute(10, "WindowActions", (RenderFragment)(actionsBuilder =>
            {
                actionsBuilder.OpenComponent<WindowAction>(11);
                actionsBuilder.AddAttribute(12, "Name", "Close");
                // The close action is hidden while the wallet prompt is open or a hash is pending,
                // unless checks ran out; e.g. TransactionHash set and MaxChecksExhausted false
                // gives Hidden true, while MaxChecksExhausted true always gives false.
                actionsBuilder.AddAttribute(13, "Hidden", !MaxChecksExhausted && (TransactionWithUser || TransactionHash != null));
                actionsBuilder.CloseComponent();
            }));
            builder.AddAttribute(14, "WindowContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenElement(15, "div");
                contentBuilder.AddAttribute(16, "class", "d-flex flex-column");
                // BuildGatedContent is passed as the gate's Content with WalletAuthenticated and
                // the correct chain required; the other fragments are passed for the unsigned,
                // authenticating, not-connected and wrong-chain cases.
                contentBuilder.OpenComponent<AccessLevelGate>(17);
                contentBuilder.AddAttribute(18, "RequiredFlags", AccessLevel.WalletAuthenticated);
                contentBuilder.AddAttribute(19, "RequiresCorrectChain", true);
                contentBuilder.AddAttribute(20, "Content", (RenderFragment)BuildGatedContent);
                // Sequence numbers 21 to 115 are taken by BuildGatedContent, so the remaining
                // fragments here continue from 116.
                contentBuilder.AddAttribute(116, "UnsignedContent", (RenderFragment)(unsignedBuilder =>
                {
                    unsignedBuilder.AddMarkupContent(117, "<p class=\"mx-auto\">Sign the message in your wallet to complete wallet connection.</p>");
                }));
                contentBuilder.AddAttribute(118, "AwaitingAuthenticationContent", (RenderFragment)(awaitingBuilder =>
                {
                    awaitingBuilder.AddMarkupContent(119, "<p class=\"mx-auto\">We are just authenticating you, it should only take a moment...</p>");
                }));
                contentBuilder.AddAttribute(120, "NotConnectedContent", (RenderFragment)(notConnectedBuilder =>
                {
                    notConnectedBuilder.OpenComponent<ConnectButton>(121);
                    notConnectedBuilder.AddAttribute(122, "ButtonClass", "mx-auto");
                    notConnectedBuilder.CloseComponent();
                }));
                contentBuilder.AddAttribute(123, "WrongChainContent", (RenderFragment)(wrongChainBuilder =>
                {
                    wrongChainBuilder.OpenComponent<ConnectButton>(124);
                    wrongChainBuilder.AddAttribute(125, "ButtonClass", "mx-auto");
                    wrongChainBuilder.CloseComponent();
                }));
                contentBuilder.CloseComponent();
                contentBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(126, "\n\n");
            // Polls every 10 seconds for up to 100 ticks, so a pending mint is watched for about
            // 1000 seconds; it does not start by itself and is only enabled while a hash is held.
            builder.OpenComponent<AdvancedTimer>(127);
            builder.AddAttribute(128, "OnIntervalElapsed", EventCallback.Factory.Create<ulong>(this, CheckComplete));
            builder.AddAttribute(129, "IntervalInMilisec", 10000d);
            builder.AddAttribute(130, "Occurring", Times.Exactly(100));
            builder.AddAttribute(131, "AutoStart", false);
            builder.AddAttribute(132, "IsEnabled", TransactionHash != null);
            builder.CloseComponent();
        }

        void BuildGatedContent(RenderTreeBuilder gateBuilder)
        {
            // Checks run in priority order and each returns early: loading, checks exhausted,
            // unavailable name, pending hash, and only then the registration form.
            if (Loading)
            {
                gateBuilder.OpenComponent<ContentSkeleton>(21);
                gateBuilder.AddAttribute(22, "Key", "MaxQuantityWhitelistMintSubdomainLoading");
                gateBuilder.AddAttribute(23, "Quantity", 3);
                gateBuilder.CloseComponent();
                gateBuilder.OpenComponent<TelerikLoader>(24);
                gateBuilder.AddAttribute(25, "Size", "lg");
                gateBuilder.AddAttribute(26, "ThemeColor", "primary");
                gateBuilder.AddAttribute(27, "Type", LoaderType.ConvergingSpinner);
                gateBuilder.AddAttribute(28, "Class", "mx-auto mb-3");
                gateBuilder.CloseComponent();
                return;
            }

            if (MaxChecksExhausted)
            {
                gateBuilder.OpenComponent<ContentSkeleton>(29);
                gateBuilder.AddAttribute(30, "Key", "MaxQuantityWhitelistMintSubdomainMaxChecksExhausted");
                gateBuilder.AddAttribute(31, "Quantity", 3);
                gateBuilder.CloseComponent();
                gateBuilder.OpenElement(32, "div");
                gateBuilder.AddAttribute(33, "class", "ms-auto");
                gateBuilder.OpenComponent<TelerikButton>(34);
                gateBuilder.AddAttribute(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                gateBuilder.AddAttribute(36, "Icon", "fa-solid fa-square-xmark");
                gateBuilder.AddAttribute(37, "ThemeColor", "error");
                gateBuilder.AddAttribute(38, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddMarkupContent(39, "\n                                Cancel\n                            ");
                }));
                gateBuilder.CloseComponent();
                gateBuilder.CloseElement();
                return;
            }

            // Shown when the price check reported the name as not available; only a Cancel button
            // is offered.
            if (!DomainAvailable)
            {
                gateBuilder.OpenComponent<ContentSkeleton>(40);
                gateBuilder.AddAttribute(41, "Key", "MaxQuantityWhitelistMintSubdomainUnavailable");
                gateBuilder.AddAttribute(42, "Quantity", 3);
                gateBuilder.CloseComponent();
                gateBuilder.OpenElement(43, "div");
                gateBuilder.AddAttribute(44, "class", "ms-auto");
                gateBuilder.OpenComponent<TelerikButton>(45);
                gateBuilder.AddAttribute(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                gateBuilder.AddAttribute(47, "Icon", "fa-solid fa-square-xmark");
                gateBuilder.AddAttribute(48, "ThemeColor", "error");
                gateBuilder.AddAttribute(49, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddMarkupContent(50, "\n                                Cancel\n                            ");
                }));
                gateBuilder.CloseComponent();
                gateBuilder.CloseElement();
                return;
            }

            // Comes after the availability check, which keeps its value from Refresh while a mint
            // is pending.
            if (TransactionHash != null)
            {
                gateBuilder.OpenComponent<ContentSkeleton>(51);
                gateBuilder.AddAttribute(52, "Key", "MaxQuantityWhitelistMintSubdomainTransactionPending");
                gateBuilder.AddAttribute(53, "Quantity", 3);
                gateBuilder.CloseComponent();
                gateBuilder.OpenComponent<TelerikLoader>(54);
                gateBuilder.AddAttribute(55, "Size", "lg");
                gateBuilder.AddAttribute(56, "ThemeColor", "primary");
                gateBuilder.AddAttribute(57, "Type", LoaderType.ConvergingSpinner);
                gateBuilder.AddAttribute(58, "Class", "mx-auto mb-3");
                gateBuilder.CloseComponent();
                gateBuilder.OpenElement(59, "div");
                gateBuilder.AddAttribute(60, "class", "mx-auto");
                gateBuilder.OpenElement(61, "a");
                gateBuilder.AddAttribute(62, "class", "btn btn-primary");
                gateBuilder.AddAttribute(63, "role", "button");
                gateBuilder.AddAttribute(64, "target", "_blank");
                // Links to the pending transaction on the configured chain explorer by appending
                // tx/ and the hash to its base URL.
                gateBuilder.AddAttribute(65, "href", _ethChainConfig.EtherscanBaseUrl + "tx/" + TransactionHash);
                gateBuilder.AddMarkupContent(66, "<i class=\"fa-duotone fa-arrow-up-right-from-square me-2\"></i>\n                                View Transaction\n                            ");
                gateBuilder.CloseElement();
                gateBuilder.CloseElement();
                return;
            }

            gateBuilder.OpenElement(67, "div");
            gateBuilder.AddAttribute(68, "class", "mx-auto mb-2 fs-5 text-center");
            gateBuilder.OpenElement(69, "label");
            gateBuilder.AddAttribute(70, "class", "fw-bold");
            gateBuilder.OpenComponent<ContentDialogButton>(71);
            gateBuilder.AddAttribute(72, "ContentKey", "SubdomainRegistrationFeeDialog");
            gateBuilder.AddAttribute(73, "Header", "Subdomain Registration Fee");
            gateBuilder.CloseComponent();
            gateBuilder.AddMarkupContent(74, "\n                                Registration Fee:\n                            ");
            gateBuilder.CloseElement();
            gateBuilder.AddMarkupContent(75, "\n                            ");
            gateBuilder.OpenElement(76, "span");
            gateBuilder.AddMarkupContent(77, "\n                                Ξ ");
            // Wei are converted to ether and rounded to at most four decimals, e.g.
            // 1234567890000000000 wei shows as 1.2346 and 15000000000000000 wei as 0.015.
            gateBuilder.AddContent(78, Web3.Convert.FromWei(Price, UnitConversion.EthUnit.Ether).ToString("0.####"));
            gateBuilder.CloseElement();
            gateBuilder.CloseElement();

            gateBuilder.OpenComponent<TelerikForm>(79);
            gateBuilder.AddAttribute(80, "EditContext", EditContext);
            // Submit runs only after the DataAnnotationsValidator below accepts MintToModel.
            gateBuilder.AddAttribute(81, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
            gateBuilder.AddAttribute(82, "FormValidation", (RenderFragment)(validationBuilder =>
            {
                validationBuilder.OpenComponent<DataAnnotationsValidator>(83);
                validationBuilder.CloseComponent();
            }));
            gateBuilder.AddAttribute(84, "FormItems", (RenderFragment)(itemsBuilder =>
            {
                itemsBuilder.OpenComponent<FormItem>(85);
                itemsBuilder.AddAttribute(86, "Template", (RenderFragment)(templateBuilder =>
                {
                    templateBuilder.OpenComponent<TelerikFloatingLabel>(87);
                    templateBuilder.AddAttribute(88, "Text", "Address");
                    templateBuilder.AddAttribute(89, "ChildContent", (RenderFragment)(labelBuilder =>
                    {
                        labelBuilder.OpenComponent<TelerikTextBox>(90);
                        labelBuilder.AddAttribute(91, "Value", MintToModel.Address);
                        labelBuilder.AddAttribute(92, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { MintToModel.Address = value; }));
                        // ValueExpression ties the text box to MintToModel.Address in the
                        // EditContext, which the validation message below also uses to find its
                        // errors.
                        labelBuilder.AddAttribute(93, "ValueExpression", (Expression<Func<string>>)(() => MintToModel.Address));
                        labelBuilder.CloseComponent();
                    }));
                    templateBuilder.CloseComponent();
                    templateBuilder.AddMarkupContent(94, "\n                                        ");
                    templateBuilder.OpenComponent<TelerikValidationMessage<string>>(95);
                    templateBuilder.AddAttribute(96, "For", (Expression<Func<string>>)(() => MintToModel.Address));
                    templateBuilder.CloseComponent();
                }));
                itemsBuilder.CloseComponent();
            }));
            gateBuilder.AddAttribute(97, "FormButtons", (RenderFragment)(buttonsBuilder =>
            {
                buttonsBuilder.OpenElement(98, "div");
                buttonsBuilder.AddAttribute(99, "class", "ms-auto");
                buttonsBuilder.OpenComponent<TelerikButton>(100);
                buttonsBuilder.AddAttribute(101, "ButtonType", Telerik.Blazor.ButtonType.Submit);
                buttonsBuilder.AddAttribute(102, "Icon", "fa-duotone fa-cart-shopping");
                buttonsBuilder.AddAttribute(103, "ThemeColor", "success");
                // Disabled while the wallet prompt is open so the mint can't be submitted twice.
                buttonsBuilder.AddAttribute(104, "Enabled", !TransactionWithUser);
                buttonsBuilder.AddAttribute(105, "ChildContent", (RenderFragment)(submitBuilder =>
                {
                    if (TransactionWithUser)
                    {
                        submitBuilder.AddMarkupContent(106, "<span>Confirm Transaction...</span>");
                        return;
                    }
                    submitBuilder.AddMarkupContent(107, "<span>Register</span>");
                }));
                buttonsBuilder.CloseComponent();
                buttonsBuilder.AddMarkupContent(108, "\n                                    ");
                buttonsBuilder.OpenComponent<TelerikButton>(109);
                buttonsBuilder.AddAttribute(110, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                buttonsBuilder.AddAttribute(111, "Icon", "fa-solid fa-square-xmark");
                buttonsBuilder.AddAttribute(112, "Enabled", !TransactionWithUser);
                buttonsBuilder.AddAttribute(113, "ThemeColor", "error");
                buttonsBuilder.AddAttribute(114, "ChildContent", (RenderFragment)(cancelBuilder =>
                {
                    cancelBuilder.AddMarkupContent(115, "\n\n                                        Cancel\n                                    ");
                }));
                buttonsBuilder.CloseComponent();
                buttonsBuilder.CloseElement();
            }));
            gateBuilder.CloseComponent();
        }

        /// <summary>
        /// Entry point for the parent: opens the window for one subdomain and begins loading its
        /// data.
        /// </summary>
        public void Show(string subdomain)
        {
            Subdomain = subdomain;
            // The mint address defaults to the wallet's selected account, and the user can change
            // it in the form.
            MintToModel = new MintToModel()
            {
                Address = _walletState.Value.SelectedAccount
            };
            EditContext = new EditContext(MintToModel);
            // Clears leftovers from a previous attempt so the window opens on the form rather than
            // a pending or exhausted view.
            TransactionWithUser = false;
            MaxChecksExhausted = false;
            TransactionHash = null;
            Visible = true;
            // Started without awaiting so the window opens at once with the loading view; it needs
            // Visible to be true already.
            _ = Refresh();
            if (!HasSubscribed)
            {
                // Registered once for the component; the handler still runs after the window is
                // hidden, where Refresh returns early because Visible is false.
                SubscribeToAction<SetAccessLevel>((action) =>
                {
                    // When the access level changes, for example after the wallet finishes
                    // authenticating, the data is reloaded. In this case, the "no whitelist entry"
                    // error is not shown as a notification. A mint with the wallet or pending is
                    // left to finish, since the reload would drop its hash.
                    if (!TransactionWithUser && TransactionHash == null)
                        _ = Refresh(true);
                });
                HasSubscribed = true;
            }
            StateHasChanged();
        }

        async Task Refresh(bool suppressProofsErrorForNotOnWhitelist = false)
        {
            // Without an authenticated wallet nothing loads; the SetAccessLevel handler reruns
            // this once authentication completes.
            if (_walletState.Value.AccessLevel.HasFlag(AccessLevel.WalletAuthenticated) && Visible)
            {
                Loading = true;
                // Clears the transaction state too, which is why the access-level handler skips
                // Refresh during a mint.
                TransactionWithUser = false;
                MaxChecksExhausted = false;
                TransactionHash = null;
                StateHasChanged();

                // Both requests are started before either is awaited so they run concurrently;
                // each sets its own fields and may hide the window on failure.
                var checkAvailabilityAndPriceTask = CheckAvailabilityAndPrice();
                var getProofsTask = GetProofs(suppressProofsErrorForNotOnWhitelist);

                await Task.WhenAll(checkAvailabilityAndPriceTask, getProofsTask);

                // Cleared even when a request failed; the final StateHasChanged also renders the
                // hiding that GetProofs does without re-rendering.
                Loading = false;
                StateHasChanged();
            }
        }

        async Task CheckAvailabilityAndPrice()
        {
            // Sends the subdomain, the domain label and its token id; the response carries both
            // availability and price in wei.
            var checkAvailabilityAndPriceResponse = await _authenticatedApiClient.CheckSubdomainAvailabilityAndPrice(new CheckSubdomainAvailabilityAndPriceRequest(Subdomain, Domain.Label, Domain.TokenId));
            if (checkAvailabilityAndPriceResponse.Success)
            {
                DomainAvailable = checkAvailabilityAndPriceResponse.Result.Available;
                Price = checkAvailabilityAndPriceResponse.Result.Price;
            }
            else
            {
                _dispatcher.Dispatch(new Notify("error", "There was an error getting subdomain details: " + checkAvailabilityAndPriceResponse.ErrorMessage, null, true, true, 15000));
                // A failed lookup closes the window, as the form can't be shown without a price.
                Visible = false;
                StateHasChanged();
            }
        }

        async Task GetProofs(bool suppressErrorForNotOnWhitelist)
        {
            // Proofs are requested by the domain's Id through the authenticated client.
            var proofsResponse = await _authenticatedApiClient.GetProofsForMaxQuantityWhitelistEntry(Domain.Id);

            if (proofsResponse.Success)
            {
                Proofs = proofsResponse.Result;
            }
            else
            {
                // The notification is skipped only when both the message names a missing whitelist
                // entry and suppression was asked for, as on an access-level reload; the same
                // message during Show's first Refresh is still shown.
                if (!(proofsResponse.ErrorMessage.Contains("There is no whitelist entry for that address") && suppressErrorForNotOnWhitelist))
                {
                    _dispatcher.Dispatch(new Notify("error", "There was an error getting the whitelist proofs: " + proofsResponse.ErrorMessage, null, true, true, 15000));
                }
                // The window closes on any proofs failure, notified or not, because the mint needs
                // the proofs.
                Visible = false;
            }
        }

        /// <summary>
        /// Hides the window; used by the Cancel buttons and after a confirmed registration.
        /// </summary>
        void Cancel()
        {
            Visible = false;
            StateHasChanged();
        }

        async Task Submit()
        {
            // Set and rendered before the handler call so the buttons disable and show the confirm
            // text while the wallet prompt is open.
            TransactionWithUser = true;
            StateHasChanged();
            var mintResponse = await _transactionHandler.MintWhitelistSubdomain(Price, Domain.TokenId, Subdomain, Proofs, MintToModel.Address);

            if (mintResponse.Success)
            {
                TransactionWithUser = false;
                // Storing the hash moves the view to the pending state and enables the polling
                // timer on this render.
                TransactionHash = mintResponse.Result;
                StateHasChanged();
            }
            else
            {
                // On failure the form comes back with its values kept, so the user can retry; the
                // message is dispatched as a warning.
                _dispatcher.Dispatch(new Notify("warning", "There was an error registering your subdomain: " + mintResponse.ErrorMessage, null, true, true, 15000));
                TransactionWithUser = false;
                StateHasChanged();
            }
        }

        async Task CheckComplete(ulong occurence)
        {
            // The timer is set to exactly 100 occurrences, so occurrence 100 is treated as the
            // last check and the view offers only Cancel while the hash stays set.
            if (occurence >= 100)
            {
                MaxChecksExhausted = true;
                StateHasChanged();
            }
            else
            {
                // Checks the full name, e.g. "shop.alice.eth"; a result of false means the name is
                // no longer available and is counted as registered.
                var responseAvailability = await _authenticatedApiClient.CheckSubdomainAvailability(Subdomain + "." + Domain.Label + ".eth");

                if (responseAvailability.Success)
                {
                    // A true result means the mint hasn't landed yet; nothing changes and the next
                    // tick checks again.
                    if (!responseAvailability.Result)
                    {
                        _dispatcher.Dispatch(new Notify("success", "The subdomain has been registered.", null, true, true, 15000));
                        TransactionWithUser = false;
                        MaxChecksExhausted = false;
                        // Clearing the hash disables the timer on the next render so no further
                        // checks run.
                        TransactionHash = null;
                        // Reports the subdomain together with the price in wei.
                        _analytics.TrackEvent("SubdomainMinted", new
                        {
                            Subdomain = Subdomain,
                            Amount = Price,
                        });
                        // The parent's callback is awaited before the confetti and the close, so
                        // it runs while the window is still open.
                        await RegistrationSuccess.InvokeAsync();
                        _dispatcher.Dispatch(new Confetti());
                        Cancel();
                    }
                }
                else
                {
                    _dispatcher.Dispatch(new Notify("error", "There was an error checking the status of your transaction: " + responseAvailability.ErrorMessage, null, true, true, 15000));
                    // The hash is kept, so the timer checks again on its next tick.
                    StateHasChanged();
                }
            }
        }
    }
}
