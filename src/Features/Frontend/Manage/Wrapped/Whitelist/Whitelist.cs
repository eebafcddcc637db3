/*
 * Routed page that lets a connected wallet manage the subdomain whitelist of one top-level domain
 * named in the URL. OnParametersSet loads the domain by its label through the public API into
 * Domain. Behind an access gate, the render tree then picks one view from it. It shows a load
 * error or spinner while Domain is null, a notice when the domain's registration rules are not the
 * configured whitelist rules, a type picker when no whitelist type is set, or the view for the
 * labelled or max quantity type. Those views call back into ReturnToWhitelistTypeSelection, which
 * resets the type to Undefined through the authenticated client and reloads, so the page falls
 * back to the picker.
 */
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Whitelist.Components;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Web3Lib;
using Fluxor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PinguApps.BlazorComponents.Controls;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Whitelist
{
    /// <summary>
    /// DomainLabel is the label without the .eth suffix, which the heading appends.
    /// </summary>
    [Route("/manage/wrapped/whitelist/{DomainLabel}")]
    public class Whitelist : ComponentBase
    {
        [Inject]
        private IAuthenticatedApiClient _authenticatedApiClient { get; set; }

        [Inject]
        private IEthChainConfig _ethChainConfig { get; set; }

        [Inject]
        private IDispatcher _dispatcher { get; set; }

        [Inject]
        private IApiClient _apiClient { get; set; }

        /// <summary>
        /// Needed for the confirm dialog in ReturnToWhitelistTypeSelection, so an ancestor must
        /// cascade it.
        /// </summary>
        [CascadingParameter]
        public DialogFactory DialogFactory { get; set; }

        [Parameter]
        public string DomainLabel { get; set; }

        /// <summary>
        /// Null until a load succeeds, and set back to null when DomainLabel names another domain.
        /// </summary>
        private TopLevelDomain Domain { get; set; }
        /// <summary>
        /// Only affects rendering while Domain is null. After a failed reload, the earlier Domain
        /// stays on screen.
        /// </summary>
        private bool ErrorLoading { get; set; }
        /// <summary>
        /// Drives the overlay loader during a whitelist type reset. This is separate from the
        /// spinner inside the gate that shows on first load.
        /// </summary>
        private bool Loading { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageMetaData>(0);
            builder.AddAttribute(1, "Title", "Manage Your Subdomain Whitelist - ZenmeLin");
            builder.AddAttribute(2, "Description", "Our platform allows you to easily manage and sell subdomains of your Ethereum domain. With our whitelist feature, you can control who can purchase your subdomains and ensure that only authorized buyers can access them. Start monetizing your domain today with our simple and secure subdomain management tool.");
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");
            builder.OpenComponent<TelerikLoaderContainer>(4);
            builder.AddAttribute(5, "Visible", Loading);
            builder.AddAttribute(6, "LoaderType", LoaderType.ConvergingSpinner);
            builder.AddAttribute(7, "Text", "Loading...");
            builder.AddAttribute(8, "ThemeColor", "primary");
            builder.CloseComponent();
            builder.AddMarkupContent(9, "\n\n");
            builder.OpenElement(10, "h1");
            builder.AddContent(11, DomainLabel + ".eth Whitelist");
            builder.CloseElement();
            builder.AddMarkupContent(12, "\n\n");
            // The content is drawn only when a wallet is connected, and the chain need not match.
            builder.OpenComponent<AccessLevelGate>(13);
            builder.AddAttribute(14, "RequiredFlags", AccessLevel.WalletConnected);
            builder.AddAttribute(15, "RequiresCorrectChain", false);
            builder.AddAttribute(16, "PrebakedHeaderSize", 2);
            builder.AddAttribute(17, "Content", (RenderFragment)(content =>
            {
                if (Domain == null)
                {
                    if (ErrorLoading)
                    {
                        content.AddMarkupContent(18, "<h2>Domain Whitelist Load Error</h2>\n                ");
                        content.OpenElement(19, "div");
                        content.AddAttribute(20, "class", "alert alert-danger");
                        content.AddAttribute(21, "role", "alert");
                        content.OpenComponent<ContentSkeleton>(22);
                        content.AddAttribute(23, "Key", "ManageDomainWhitelistLoadError");
                        content.AddAttribute(24, "Class", "mx-auto");
                        content.AddAttribute(25, "Quantity", 2);
                        content.AddAttribute(26, "Width", "66%");
                        content.CloseComponent();
                        content.CloseElement();
                        return;
                    }
                    content.AddMarkupContent(27, "<h2>Loading domain information...</h2>\n                ");
                    content.OpenComponent<TelerikLoader>(28);
                    content.AddAttribute(29, "Size", "lg");
                    content.AddAttribute(30, "ThemeColor", "primary");
                    content.AddAttribute(31, "Type", LoaderType.ConvergingSpinner);
                    content.AddAttribute(32, "Class", "mx-auto");
                    content.CloseComponent();
                    return;
                }
                // Compared with the configured whitelist rules value, ignoring case. Any other
                // rule set gets the notice instead of the whitelist tools.
                if (!Domain.RegistrationRules.Equals(_ethChainConfig.WhitelistRegistrationRules, StringComparison.OrdinalIgnoreCase))
                {
                    content.AddMarkupContent(33, "<h2>Domain not using whitelist registration</h2>\n                ");
                    content.OpenElement(34, "div");
                    content.AddAttribute(35, "class", "alert alert-danger");
                    content.AddAttribute(36, "role", "alert");
                    content.OpenComponent<ContentSkeleton>(37);
                    content.AddAttribute(38, "Key", "ManageDomainWhitelistDomainNotUsingWhitelistRegistration");
                    content.AddAttribute(39, "Class", "mx-auto");
                    content.AddAttribute(40, "Quantity", 2);
                    content.AddAttribute(41, "Width", "66%");
                    content.CloseComponent();
                    content.CloseElement();
                    return;
                }
                if (Domain.WhitelistType == WhitelistType.Undefined)
                {
                    // RefreshDomain points at GetDomain, so once a type is chosen the page reloads
                    // the domain and the new type selects its view.
                    content.OpenComponent<WhitelistTypeSelection>(42);
                    content.AddAttribute(43, "DomainId", Domain.Id);
                    content.AddAttribute(44, "RefreshDomain", EventCallback.Factory.Create(this, GetDomain));
                    content.CloseComponent();
                    return;
                }
                if (Domain.WhitelistType == WhitelistType.Labelled)
                {
                    content.OpenComponent<LabelledWhitelistView>(45);
                    content.AddAttribute(46, "Domain", Domain);
                    content.AddAttribute(47, "SelectWhitelistType", EventCallback.Factory.Create(this, ReturnToWhitelistTypeSelection));
                    content.CloseComponent();
                    return;
                }
                if (Domain.WhitelistType == WhitelistType.MaxQuantity)
                {
                    content.OpenComponent<MaxQuantityWhitelistView>(48);
                    content.AddAttribute(49, "Domain", Domain);
                    content.AddAttribute(50, "SelectWhitelistType", EventCallback.Factory.Create(this, ReturnToWhitelistTypeSelection));
                    content.CloseComponent();
                    return;
                }
                // Reached for any WhitelistType value other than the three handled above.
                content.AddMarkupContent(51, "<div class=\"alert alert-danger\" role=\"alert\">\n                        This section should not be reachable. Please let a developer know in our Discord.\n                    </div>");
            }));
            builder.CloseComponent();
        }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            // Loads on first use and again when DomainLabel names another domain, so the page never
            // manages the previous domain's whitelist.
            if(Domain == null || !string.Equals(Domain.Label, DomainLabel, StringComparison.OrdinalIgnoreCase))
            {
                // Cleared so the views of the previous domain leave while the new one loads.
                Domain = null;
                // Not awaited. GetDomain calls StateHasChanged itself when its result arrives, so
                // the loading view shows in the meantime.
                GetDomain();
            }
        }

        /// <summary>
        /// Loads by the current DomainLabel. A failed call and a null result both count as errors
        /// and raise a notification.
        /// </summary>
        private async Task GetDomain()
        {
            var domainResult = await _apiClient.GetTopLevelDomainByLabel(DomainLabel);

            if(domainResult.Success && domainResult.Result != null)
            {
                Domain = domainResult.Result;
                // Cleared so that a success after an earlier failure drops the error state.
                ErrorLoading = false;
            }
            else
            {
                ErrorLoading = true;
                _dispatcher.Dispatch(new Notify("error", $"There was an issue loading the domain details: {domainResult.ErrorMessage}"));
            }
            StateHasChanged();
        }

        private async Task ReturnToWhitelistTypeSelection()
        {
            // Nothing changes if the user declines the dialog.
            if(await DialogFactory.ConfirmAsync(
                "This will return to the whitelist type selection. You will have to start your whitelist management from scratch if you switch types, however returning back to this type will still have your current whitelist saved. Are you sure you want to return to whitelist selection?",
                "Switch whitelist type?"))
            {
                Loading = true;
                StateHasChanged();
                // Domain is non-null here, because the views that offer this action are drawn only
                // after it has loaded.
                var result = await _authenticatedApiClient.SetTopLevelDomainWhitelistType(Domain.Id, WhitelistType.Undefined);
                if(result.Success)
                {
                    // The reload picks up WhitelistType Undefined, which routes rendering back to
                    // WhitelistTypeSelection.
                    await GetDomain();
                }
                else
                {
                    _dispatcher.Dispatch(new Notify("error", $"There was an issue setting your whitelist type: {result.ErrorMessage}"));
                }
                // Cleared on both paths, and on success only after the reload has finished.
                Loading = false;
                StateHasChanged();
            }
        }
    }
}
