/*
 * Shows a modal window that mints a whitelisted subdomain under a parent domain and then follows
 * the mint until it lands on chain. Show stores the subdomain, opens the window and calls Refresh,
 * which loads the price and the whitelist proofs at the same time; a failure in either closes the
 * window. A valid form submit passes the price, token id, subdomain, proofs and target address to
 * the transaction handler. The returned hash switches the view to a pending state and enables a
 * timer whose ticks call CheckComplete. Once the full name is no longer available, CheckComplete
 * treats the mint as finished, notifies the parent and closes the window.
 */
using Blazor.Analytics;

using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Models;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Features.Stores.WalletActions;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Web3Lib;

using Fluxor;
using Fluxor.Blazor.Web.Components;

using Majorsoft.Blazor.Components.Timer;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Nethereum.Util;
using Nethereum.Web3;

using System.Linq.Expressions;
using System.Numerics;

using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Components
{
    
    /// <summary>
    /// Derives from FluxorComponent so that Show can subscribe to dispatched store actions. Four
    /// flags (Loading, MaxChecksExhausted, TransactionHash and TransactionWithUser) decide which
    /// view renders and whether the window can be closed.
    /// </summary>
    public class LabelledWhitelistMintSubdomainWindow 
        : FluxorComponent
    {
        /// <summary>
        /// Four members of the domain are used: Label builds the full name, Owner decides the free
        /// mint, TokenId is used for the price and the mint, and Id is used for the proof lookup.
        /// </summary>
        [Parameter][EditorRequired]
        public TopLevelDomain Domain { get; set; } = default!;
        /// <summary>
        /// Invoked and awaited once per confirmed mint, before the confetti action and before the
        /// window closes.
        /// </summary>
        [Parameter]
        public EventCallback RegistrationSuccess { get; set; }
        [Inject]
        private IAnalytics _analytics { get; set; } = default!;
        [Inject]
        private ITransactionHandler _transactionHandler { get; set; } = default!;
        [Inject]
        private IEthChainConfig _ethChainConfig { get; set; } = default!;
        [Inject]
        private IDispatcher _dispatcher { get; set; } = default!;
        [Inject]
        private IAuthenticatedApiClient _authenticatedApiClient { get; set; } = default!;
        [Inject]
        private IState<WalletState> _walletState { get; set; } = default!;
        /// <summary>
        /// Set only by Show. It is reused in the title, the proof lookup, the mint call and the
        /// availability check, so all of them refer to the same name.
        /// </summary>
        private string Subdomain { get; set; } = default!;
        private bool Visible { get; set; } = false;
        private bool Loading { get; set; } = false;
        /// <summary>
        /// True from the moment Submit starts until the handler answers. While it is true, both
        /// form buttons are disabled and the close action is hidden.
        /// </summary>
        private bool TransactionWithUser { get; set; } = false;
        /// <summary>
        /// Set by the final timer tick. It takes precedence over the pending view and makes the
        /// close action visible again.
        /// </summary>
        private bool MaxChecksExhausted { get; set; } = false;
        /// <summary>
        /// Non-null means a mint was sent and is being polled. The same value enables the timer and
        /// builds the explorer link.
        /// </summary>
        private string? TransactionHash { get; set; }
        /// <summary>
        /// Amount in wei, set by CheckPrice. It is zero when the selected account owns the domain.
        /// </summary>
        private BigInteger? Price { get; set; } = default!;
        private List<byte[]> Proofs { get; set; } = default!;
        private MintToModel MintToModel { get; set; } = default!;
        private EditContext EditContext { get; set; } = default!;
        /// <summary>
        /// Keeps the access-level subscription to one registration, even when Show is called many
        /// times on the same instance.
        /// </summary>
        private bool HasSubscribed { get; set; } = false;

        /// <summary>
        /// Renders the Telerik window followed by the polling timer. Each frame uses a fixed
        /// sequence number per call site so that Blazor's diff can match frames across renders; the
        /// numbers must stay constant and rise within this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikWindow>(0);
            builder.AddAttribute(1, "Centered", true);
            builder.AddAttribute(2, "Modal", true);
            builder.AddAttribute(3, "Draggable", false);
            builder.AddAttribute(4, "Width", "450px");
            builder.AddAttribute(5, "Resizable", false);
            builder.AddAttribute(6, "Visible", Visible);
            // Two-way binding. When the window's own Close action sets Visible to false, that
            // value flows back into this component.
            builder.AddAttribute(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { Visible = value; }));
            builder.AddAttribute(8, "WindowTitle", (RenderFragment)(title =>
            {
                title.AddContent(9, Subdomain + "." + Domain.Label + ".eth");
            }));
            builder.AddAttribute(10, "WindowActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<WindowAction>(11);
                actions.AddAttribute(12, "Name", "Close");
                // Hidden while the wallet prompt or a pending mint is in progress, unless polling
                // has given up. Example: TransactionHash is set and MaxChecksExhausted is false,
                // so the action is hidden; after the last tick sets MaxChecksExhausted, the action
                // shows again.
                actions.AddAttribute(13, "Hidden", !MaxChecksExhausted && (TransactionWithUser || TransactionHash != null));
                actions.CloseComponent();
            }));
            builder.AddAttribute(14, "WindowContent", (RenderFragment)(windowContent =>
            {
                windowContent.OpenElement(15, "div");
                windowContent.AddAttribute(16, "class", "d-flex flex-column");
                // The gate renders Content only for a connected wallet on the expected chain.
                // Otherwise it renders one of the alternative fragments passed further down.
                windowContent.OpenComponent<AccessLevelGate>(17);
                windowContent.AddAttribute(18, "RequiredFlags", AccessLevel.Connected);
                windowContent.AddAttribute(19, "RequiresCorrectChain", true);
                windowContent.AddAttribute(20, "Content", (RenderFragment)(content =>
                {
                    // The branches are checked in a fixed order: loading, then exhausted polling,
                    // then pending hash, then the form. A pending hash therefore never shows while
                    // a reload is running.
                    if (Loading)
                    {
                        content.OpenComponent<ContentSkeleton>(21);
                        content.AddAttribute(22, "Key", "LabelledWhitelistMintSubdomainLoading");
                        content.AddAttribute(23, "Quantity", 3);
                        content.CloseComponent();
                        content.OpenComponent<TelerikLoader>(24);
                        content.AddAttribute(25, "Size", "lg");
                        content.AddAttribute(26, "ThemeColor", "primary");
                        content.AddAttribute(27, "Type", LoaderType.ConvergingSpinner);
                        content.AddAttribute(28, "Class", "mx-auto mb-3");
                        content.CloseComponent();
                    }
                    else if (MaxChecksExhausted)
                    {
                        content.OpenComponent<ContentSkeleton>(29);
                        content.AddAttribute(30, "Key", "LabelledWhitelistMintSubdomainMaxChecksExhausted");
                        content.AddAttribute(31, "Quantity", 3);
                        content.CloseComponent();
                        content.OpenElement(32, "div");
                        content.AddAttribute(33, "class", "ms-auto");
                        content.OpenComponent<TelerikButton>(34);
                        content.AddAttribute(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                        content.AddAttribute(36, "Icon", "fa-solid fa-square-xmark");
                        content.AddAttribute(37, "ThemeColor", "error");
                        content.AddAttribute(38, "ChildContent", (RenderFragment)(button =>
                        {
                            button.AddContent(39, "Cancel");
                        }));
                        content.CloseComponent();
                        content.CloseElement();
                    }
                    else if (TransactionHash != null)
                    {
                        content.OpenComponent<ContentSkeleton>(40);
                        content.AddAttribute(41, "Key", "LabelledWhitelistMintSubdomainTransactionPending");
                        content.AddAttribute(42, "Quantity", 3);
                        content.CloseComponent();
                        content.OpenComponent<TelerikLoader>(43);
                        content.AddAttribute(44, "Size", "lg");
                        content.AddAttribute(45, "ThemeColor", "primary");
                        content.AddAttribute(46, "Type", LoaderType.ConvergingSpinner);
                        content.AddAttribute(47, "Class", "mx-auto mb-3");
                        content.CloseComponent();
                        content.OpenElement(48, "div");
                        content.AddAttribute(49, "class", "mx-auto");
                        content.OpenElement(50, "a");
                        content.AddAttribute(51, "class", "btn btn-primary");
                        content.AddAttribute(52, "role", "button");
                        content.AddAttribute(53, "target", "_blank");
                        // Plain concatenation. For example, a base of "B/" and a hash of "0xab"
                        // produce "B/tx/0xab", so the base value has to end where "tx/" can
                        // follow.
                        content.AddAttribute(54, "href", _ethChainConfig.EtherscanBaseUrl + "tx/" + TransactionHash);
                        content.AddMarkupContent(55, "<i class=\"fa-duotone fa-arrow-up-right-from-square me-2\"></i>\n                                View Transaction\n                            ");
                        content.CloseElement();
                        content.CloseElement();
                    }
                    else
                    {
                        content.OpenElement(56, "div");
                        content.AddAttribute(57, "class", "mx-auto mb-2 fs-5 text-center");
                        content.OpenElement(58, "label");
                        content.AddAttribute(59, "class", "fw-bold");
                        content.OpenComponent<ContentDialogButton>(60);
                        content.AddAttribute(61, "ContentKey", "SubdomainRegistrationFeeDialog");
                        content.AddAttribute(62, "Header", "Subdomain Registration Fee");
                        content.CloseComponent();
                        content.AddMarkupContent(63, "\n                                Registration Fee:\n                            ");
                        content.CloseElement();
                        content.AddMarkupContent(64, "\n                            ");
                        content.OpenElement(65, "span");
                        content.AddMarkupContent(66, "\n                                Ξ ");
                        // Converts wei to ether and keeps at most four decimals. For example,
                        // 1500000000000000 wei renders as "0.0015", and 123456789000000000 wei
                        // renders as "0.1235".
                        content.AddContent(67, Web3.Convert.FromWei(Price!.Value, UnitConversion.EthUnit.Ether).ToString("0.####"));
                        content.CloseElement();
                        content.CloseElement();
                        content.OpenComponent<TelerikForm>(68);
                        content.AddAttribute(69, "EditContext", EditContext);
                        // Submit runs only after the data-annotation validator accepts
                        // MintToModel. Invalid input stays in the form and shows messages instead.
                        content.AddAttribute(70, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
                        content.AddAttribute(71, "FormValidation", (RenderFragment)(validation =>
                        {
                            validation.OpenComponent<DataAnnotationsValidator>(72);
                            validation.CloseComponent();
                        }));
                        content.AddAttribute(73, "FormItems", (RenderFragment)(items =>
                        {
                            items.OpenComponent<FormItem>(74);
                            items.AddAttribute(75, "Template", (RenderFragment)(template =>
                            {
                                // The same expression is given to the text box and to the
                                // validation message. Both then point at the same field of the
                                // EditContext, so errors show under this box.
                                Expression<Func<string>> addressExpression = () => MintToModel.Address;
                                template.OpenComponent<TelerikFloatingLabel>(76);
                                template.AddAttribute(77, "Text", "Address");
                                template.AddAttribute(78, "ChildContent", (RenderFragment)(label =>
                                {
                                    label.OpenComponent<TelerikTextBox>(79);
                                    label.AddAttribute(80, "Value", MintToModel.Address);
                                    label.AddAttribute(81, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { MintToModel.Address = value; }));
                                    label.AddAttribute(82, "ValueExpression", addressExpression);
                                    label.CloseComponent();
                                }));
                                template.CloseComponent();
                                template.AddMarkupContent(83, "\n                                        ");
                                template.OpenComponent<TelerikValidationMessage<string>>(84);
                                template.AddAttribute(85, "For", addressExpression);
                                template.CloseComponent();
                            }));
                            items.CloseComponent();
                        }));
                        content.AddAttribute(86, "FormButtons", (RenderFragment)(buttons =>
                        {
                            buttons.OpenElement(87, "div");
                            buttons.AddAttribute(88, "class", "ms-auto");
                            buttons.OpenComponent<TelerikButton>(89);
                            buttons.AddAttribute(90, "ButtonType", ButtonType.Submit);
                            buttons.AddAttribute(91, "Icon", "fa-duotone fa-cart-shopping");
                            buttons.AddAttribute(92, "ThemeColor", "success");
                            // Disabling the button during the wallet prompt stops a second mint
                            // from being submitted while the first is still awaiting the handler.
                            buttons.AddAttribute(93, "Enabled", !TransactionWithUser);
                            buttons.AddAttribute(94, "ChildContent", (RenderFragment)(registerButton =>
                            {
                                if (TransactionWithUser)
                                {
                                    registerButton.AddMarkupContent(95, "<span>Confirm Transaction...</span>");
                                }
                                else
                                {
                                    registerButton.AddMarkupContent(96, "<span>Register</span>");
                                }
                            }));
                            buttons.CloseComponent();
                            buttons.AddMarkupContent(97, "\n                                    ");
                            buttons.OpenComponent<TelerikButton>(98);
                            buttons.AddAttribute(99, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                            buttons.AddAttribute(100, "Icon", "fa-solid fa-square-xmark");
                            buttons.AddAttribute(101, "Enabled", !TransactionWithUser);
                            buttons.AddAttribute(102, "ThemeColor", "error");
                            buttons.AddAttribute(103, "ChildContent", (RenderFragment)(cancelButton =>
                            {
                                cancelButton.AddContent(104, "Cancel");
                            }));
                            buttons.CloseComponent();
                            buttons.CloseElement();
                        }));
                        content.CloseComponent();
                    }
                }));
                windowContent.AddAttribute(105, "UnsignedContent", (RenderFragment)(unsigned =>
                {
                    unsigned.AddMarkupContent(106, "<p class=\"mx-auto\">Sign the message in your wallet to complete wallet connection.</p>");
                }));
                windowContent.AddAttribute(107, "AwaitingAuthenticationContent", (RenderFragment)(awaiting =>
                {
                    awaiting.AddMarkupContent(108, "<p class=\"mx-auto\">We are just authenticating you, it should only take a moment...</p>");
                }));
                windowContent.AddAttribute(109, "NotConnectedContent", (RenderFragment)(notConnected =>
                {
                    notConnected.OpenComponent<ConnectButton>(110);
                    notConnected.AddAttribute(111, "ButtonClass", "mx-auto");
                    notConnected.CloseComponent();
                }));
                windowContent.AddAttribute(112, "WrongChainContent", (RenderFragment)(wrongChain =>
                {
                    wrongChain.OpenComponent<ConnectButton>(113);
                    wrongChain.AddAttribute(114, "ButtonClass", "mx-auto");
                    wrongChain.CloseComponent();
                }));
                windowContent.CloseComponent();
                windowContent.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(115, "\n\n");
            builder.OpenComponent<AdvancedTimer>(116);
            builder.AddAttribute(117, "OnIntervalElapsed", EventCallback.Factory.Create<ulong>(this, CheckComplete));
            // Ticks every 10 seconds, for at most 100 ticks, which is about 1000 seconds (roughly
            // 16.7 minutes) of polling. AutoStart is off, so the IsEnabled binding below alone
            // controls when ticking happens.
            builder.AddAttribute(118, "IntervalInMilisec", 10000d);
            builder.AddAttribute(119, "Occurring", Times.Exactly(100));
            builder.AddAttribute(120, "AutoStart", false);
            // The timer runs only while a transaction hash is held. Every path that clears the
            // hash (Refresh, a completed mint) also stops polling.
            builder.AddAttribute(121, "IsEnabled", TransactionHash != null);
            builder.CloseComponent();
        }

        /// <summary>
        /// Opens the window for one subdomain. The target address starts as the selected wallet
        /// account and can be edited in the form.
        /// </summary>
        public void Show(string subdomain)
        {
            Subdomain = subdomain;
            MintToModel = new MintToModel
            {
                Address = _walletState.Value.SelectedAccount
            };
            // A new EditContext is built on every Show, so validation state from an earlier
            // opening does not carry over.
            EditContext = new EditContext(MintToModel);
            // Visible must be true before Refresh is called, because Refresh skips loading for a
            // hidden window.
            Visible = true;
            // Show does not wait for the loads. Refresh sets Loading before its first await, so
            // the StateHasChanged call below already renders the loading view.
            Refresh();
            if(HasSubscribed == false)
            {
                SubscribeToAction<SetAccessLevel>(
                    action =>
                    {
                        // Access-level changes, such as connecting or switching account, reload
                        // the price and proofs. The not-on-whitelist error is suppressed here so
                        // an account that is not whitelisted just closes the window quietly
                        // without raising a notification. A mint with the wallet or pending is
                        // left to finish, since the reload would drop its hash.
                        if (!TransactionWithUser && TransactionHash == null)
                            Refresh(suppressProofsErrorForNotOnWhitelist: true);
                    }
                );
                HasSubscribed = true;
            }
            StateHasChanged();
        }

        /// <summary>
        /// Resets the transaction flags, then runs the price and proof loads together and waits for
        /// both to finish. Either load can close the window on its own without cancelling the
        /// other.
        /// </summary>
        private async Task Refresh(bool suppressProofsErrorForNotOnWhitelist = false)
        {
            // Loads nothing without a connected wallet or while the window is hidden. The
            // access-level subscription in Show calls this again after the wallet connects.
            if(_walletState.Value.AccessLevel.HasFlag(AccessLevel.Connected) && Visible)
            {
                Loading = true;
                TransactionWithUser = false;
                MaxChecksExhausted = false;
                // Clearing the hash disables the timer on the next render. A reload therefore also
                // stops any polling from an earlier mint.
                TransactionHash = null;
                StateHasChanged();
                var checkPricesTask = CheckPrice();
                var getProofsTask = GetProofs(suppressErrorForNotOnWhitelist: suppressProofsErrorForNotOnWhitelist);
                // Loading becomes false only after both tasks finish, even if one of them has
                // already closed the window.
                await Task.WhenAll(new Task[]
                {
                    checkPricesTask,
                    getProofsTask
                });
                Loading = false;
                StateHasChanged();
            }
        }
        private async Task CheckPrice()
        {
            // The comparison ignores case, because the same hex address can be written in
            // different letter cases. For example, "0xAbC…" and "0xabc…" count as the same owner,
            // who mints for a price of zero with no API call.
            if(string.Equals(_walletState.Value.SelectedAccount, Domain.Owner, StringComparison.OrdinalIgnoreCase))
            {
                Price = BigInteger.Zero;
            }
            else
            {
                var response = await _authenticatedApiClient.GetWhitelistDomainMintPrice(Domain.TokenId);
                if (response.Success)
                {
                    Price = response.Result;
                }
                else
                {
                    _dispatcher.Dispatch(new Notify("error", "There was an error getting the mint price: " + response.ErrorMessage, CloseAfter: 15000));
                    // Hiding the window on a price failure keeps the form from rendering without a
                    // price to display or send.
                    Visible = false;
                }
            }
        }
        private async Task GetProofs(bool suppressErrorForNotOnWhitelist)
        {
            var response = await _authenticatedApiClient.GetProofsForLabelledWhitelistEntry(Domain.Id, Subdomain);
            if (response.Success)
            {
                Proofs = response.Result;
            }
            else
            {
                // The notification is skipped only when both conditions hold: the caller asked for
                // suppression, and the message contains the no-entry phrase. With suppression off,
                // every failure notifies; with suppression on, any other message still notifies.
                if(!response.ErrorMessage.Contains("There is no whitelist entry for that address") || !suppressErrorForNotOnWhitelist)
                {
                    _dispatcher.Dispatch(new Notify("error", "There was an error getting the whitelist proofs: " + response.ErrorMessage, CloseAfter: 15000));
                }
                // The window closes on any proof failure, whether or not a notification was shown,
                // because a mint cannot be sent without proofs.
                Visible = false;
            }
        }
        /// <summary>
        /// Only hides the window. The other state is left as it is until the next Show or Refresh
        /// resets it.
        /// </summary>
        private void Cancel()
        {
            Visible = false;
        }
        private async Task Submit()
        {
            // Set before awaiting the handler, so the disabled buttons and the "Confirm
            // Transaction..." text render while the wallet prompt is open.
            TransactionWithUser = true;
            StateHasChanged();
            var response = await _transactionHandler.MintWhitelistSubdomain(Price!.Value, Domain.TokenId, Subdomain, Proofs, MintToModel.Address);
            if (response.Success)
            {
                TransactionWithUser = false;
                // Storing the hash switches to the pending view with the explorer link and enables
                // the timer, which starts calling CheckComplete.
                TransactionHash = response.Result;
                StateHasChanged();
            }
            else
            {
                // On failure the form stays open with the same price and proofs, so the user can
                // correct the address and submit again.
                _dispatcher.Dispatch(new Notify("warning", "There was an error registering your subdomain: " + response.ErrorMessage, CloseAfter: 15000));
                TransactionWithUser = false;
                StateHasChanged();
            }
        }
        private async Task CheckComplete(ulong occurence)
        {
            // The tick whose count reaches 100 does not check availability. It only switches to
            // the exhausted view, which offers Cancel.
            if(occurence >= 100)
            {
                MaxChecksExhausted = true;
                StateHasChanged();
                return;
            }
            // The full name is built the same way as the window title: for example, subdomain "a"
            // under label "b" gives "a.b.eth".
            var checkResponse = await _authenticatedApiClient.CheckEnsAvailable(Subdomain + '.' + Domain.Label + ".eth");
            if (checkResponse.Success)
            {
                // A successful check that still reports the name as available does nothing.
                // Polling continues on the next tick until the name is taken or the ticks run out.
                if (checkResponse.Result == false)
                {
                    // Mint was successful
                    _dispatcher.Dispatch(new Notify("success", "The subdomain has been registered.", CloseAfter: 15000));
                    TransactionWithUser = false;
                    MaxChecksExhausted = false;
                    TransactionHash = null;
                    // Records the subdomain together with the price in wei that was used for this
                    // mint.
                    _analytics.TrackEvent("SubdomainMinted", new { Subdomain, Price });
                    await RegistrationSuccess.InvokeAsync();
                    _dispatcher.Dispatch(new Confetti());
                    // The hash and flags are already cleared, so closing here leaves the component
                    // ready for the next Show, with the timer disabled.
                    Cancel();
                }
            }
            else
            {
                _dispatcher.Dispatch(new Notify("error", "There was an error checking the status of your transaction: " + checkResponse.ErrorMessage, CloseAfter: 15000));
                // The hash is kept, so the timer checks again on its next tick.
                StateHasChanged();
            }
        }
    }
}
