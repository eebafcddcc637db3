/*
 * Renders a choice between two whitelist modes for a top-level domain, Labels and Max Quantity, as
 * two cards each with a "Get Started" button. A click sets Loading and re-renders so the loader is
 * visible. It then asks the authenticated API to store the chosen WhitelistType for DomainId. On
 * success it awaits the parent's RefreshDomain callback, and on failure it dispatches an error
 * notification through Fluxor, then clears Loading. The render tree is built by hand with fixed
 * sequence numbers, and each element carries the scope attribute so scoped styles match.
 */
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.Common.Enums;
using Fluxor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Whitelist.Components;

public class WhitelistTypeSelection : ComponentBase
{
	/// <summary>
	/// Added as a bare attribute to each element here and written literally inside the markup
	/// strings; scoped CSS matches on it, so both places must use the same value.
	/// </summary>
	private const string ScopeAttribute = "b-kwuin823zn";
	private const string CardClass = "d-flex flex-column p-4 mx-auto text-center rounded-4 border border-primary border-2 shadow-lg bg-dark";
	/// <summary>
	/// Shared child content of both buttons; the surrounding whitespace is kept as rendered.
	/// </summary>
	private const string GetStartedText = "\n                    Get Started\n                ";

	/// <summary>
	/// Sent with every whitelist-type request; EditorRequired only produces a design-time warning
	/// when omitted, so an unset value reaches the API as 0.
	/// </summary>
	[Parameter]
	[EditorRequired]
	public int DomainId { get; set; }

	/// <summary>
	/// Invoked after a successful update so the parent can reload the domain.
	/// </summary>
	[Parameter]
	public EventCallback RefreshDomain { get; set; }

	[Inject]
	private IDispatcher _dispatcher { get; set; } = null!;
	[Inject]
	private IAuthenticatedApiClient _authenticatedApiClient { get; set; } = null!;
	
	/// <summary>
	/// Bound to the loader's Visible attribute, so it only takes effect once the component
	/// re-renders.
	/// </summary>
	private bool Loading { get; set; } = false;

	/// <summary>
	/// Sequence numbers are constants that rise from 0 to 50 in source order so the renderer can
	/// match frames between renders. Any inserted element needs its own unused numbers rather than
	/// renumbering at runtime.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Rendered first and re-evaluated on every render, so each change to Loading needs a
		// StateHasChanged to show or hide it.
		builder.OpenComponent<TelerikLoaderContainer>(0);
		builder.AddAttribute(1, "Visible", Loading);
		builder.AddAttribute(2, "LoaderType", LoaderType.ConvergingSpinner);
		builder.AddAttribute(3, "Text", "Loading...");
		builder.AddAttribute(4, "ThemeColor", "primary");
		builder.CloseComponent();
		builder.AddMarkupContent(5, "\n\n");

		builder.OpenElement(6, "section");
		builder.AddAttribute(7, "class", "mb-3");
		builder.AddAttribute(8, ScopeAttribute);

		builder.OpenElement(9, "div");
		builder.AddAttribute(10, "class", "row mx-auto");
		builder.AddAttribute(11, "style", "max-width: 1000px;");
		builder.AddAttribute(12, ScopeAttribute);

		builder.OpenElement(13, "div");
		builder.AddAttribute(14, "class", "mx-auto text-center mb-4");
		builder.AddAttribute(15, "style", "max-width: 768px;");
		builder.AddAttribute(16, ScopeAttribute);
		// Literal markup bypasses the builder, which is why the scope attribute is written into
		// the tag by hand.
		builder.AddMarkupContent(17, "<h2 b-kwuin823zn>\n                Whitelist Type\n            </h2>\n            ");
		builder.OpenComponent<ContentSkeleton>(18);
		builder.AddAttribute(19, "Key", "ManageDomainWhitelistTypeDescription");
		builder.AddAttribute(20, "Quantity", 3);
		builder.CloseComponent();
		builder.CloseElement();
		builder.AddMarkupContent(21, "\n        ");

		builder.OpenElement(22, "div");
		builder.AddAttribute(23, "class", "d-grid");
		builder.AddAttribute(24, "id", "selection-grid");
		builder.AddAttribute(25, ScopeAttribute);

		builder.OpenElement(26, "div");
		builder.AddAttribute(27, "class", CardClass);
		builder.AddAttribute(28, ScopeAttribute);
		builder.AddMarkupContent(29, "<h3 class=\"mb-3\" b-kwuin823zn>\n                    Labels\n                </h3>\n                ");
		builder.AddMarkupContent(30, "<p class=\"lead short-description\" b-kwuin823zn>\n                    Usually used for more intimate whitelists with known subdomain preferences.\n                </p>\n                ");
		builder.AddMarkupContent(31, "<ul role=\"list\" class=\"mb-3 text-start d-grid feature-list\" b-kwuin823zn>"
			+ "<li class=\"d-flex align-items-center\" b-kwuin823zn><i class=\"fa-duotone fa-check fa-fw fa-lg me-2\" style=\"--fa-primary-color: var(--bs-success);\" b-kwuin823zn></i>\n                        <span b-kwuin823zn>\n                            Assign whitelist entries with a subdomain label and address\n                        </span></li>\n                    "
			+ "<li class=\"d-flex align-items-center\" b-kwuin823zn><i class=\"fa-duotone fa-check fa-fw fa-lg me-2\" style=\"--fa-primary-color: var(--bs-success);\" b-kwuin823zn></i>\n                        <span b-kwuin823zn>\n                            Different number of whitelist entries per address\n                        </span></li>\n                    "
			+ "<li class=\"d-flex align-items-center\" b-kwuin823zn><i class=\"fa-duotone fa-check fa-fw fa-lg me-2\" style=\"--fa-primary-color: var(--bs-success);\" b-kwuin823zn></i>\n                        <span b-kwuin823zn>\n                            Must define a subdomain label for each address to mint\n                        </span></li></ul>\n                ");
		builder.OpenComponent<TelerikButton>(32);
		builder.AddAttribute(33, "ThemeColor", "primary");
		// Created with this component as receiver, so Blazor re-renders the component after the
		// handler completes.
		builder.AddAttribute(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectLabels));
		builder.AddAttribute(35, "Class", "mx-3");
		// The fragment gets its own builder when invoked; its sequence number 37 only needs to be
		// unique within that fragment.
		builder.AddAttribute(36, "ChildContent", (RenderFragment)(content =>
		{
			content.AddMarkupContent(37, GetStartedText);
		}));
		builder.CloseComponent();
		builder.CloseElement();
		builder.AddMarkupContent(38, "\n            ");

		builder.OpenElement(39, "div");
		builder.AddAttribute(40, "class", CardClass);
		builder.AddAttribute(41, ScopeAttribute);
		builder.AddMarkupContent(42, "<h3 class=\"mb-3\" b-kwuin823zn>\n                    Max Quantity\n                </h3>\n                ");
		builder.AddMarkupContent(43, "<p class=\"lead short-description\" b-kwuin823zn>\n                    Usually used for larger whitelists or where subdomain preference is unknown.\n                </p>\n                ");
		builder.AddMarkupContent(44, "<ul role=\"list\" class=\"mb-3 text-start d-grid feature-list\" b-kwuin823zn>"
			+ "<li class=\"d-flex align-items-center\" b-kwuin823zn><i class=\"fa-duotone fa-check fa-fw fa-lg me-2\" style=\"--fa-primary-color: var(--bs-success);\" b-kwuin823zn></i>\n                        <span b-kwuin823zn>\n                            Assign whitelist entries just an address\n                        </span></li>\n                    "
			+ "<li class=\"d-flex align-items-center\" b-kwuin823zn><i class=\"fa-duotone fa-check fa-fw fa-lg me-2\" style=\"--fa-primary-color: var(--bs-success);\" b-kwuin823zn></i>\n                        <span b-kwuin823zn>\n                            Each whitelist entry eligible for the same number of mints\n                        </span></li>\n                    "
			+ "<li class=\"d-flex align-items-center\" b-kwuin823zn><i class=\"fa-duotone fa-check fa-fw fa-lg me-2\" style=\"--fa-primary-color: var(--bs-success);\" b-kwuin823zn></i>\n                        <span b-kwuin823zn>\n                            Provide a list of addresses and set a maximum per address\n                        </span></li></ul>\n                ");
		// Same structure as the Labels button, but wired to SelectQuantity.
		builder.OpenComponent<TelerikButton>(45);
		builder.AddAttribute(46, "ThemeColor", "primary");
		builder.AddAttribute(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectQuantity));
		builder.AddAttribute(48, "Class", "mx-3");
		builder.AddAttribute(49, "ChildContent", (RenderFragment)(content =>
		{
			content.AddMarkupContent(50, GetStartedText);
		}));
		builder.CloseComponent();
		builder.CloseElement();

		// Closes the grid, row and section in that order, balancing the three OpenElement calls
		// still open.
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}
	
	/// <summary>
	/// Stores the Label whitelist type for DomainId and lets the parent refresh on success.
	/// </summary>
	private async Task SelectLabels()
	{
		Loading = true;
		// Rendering here, before the await, makes the loader visible while the request runs.
		StateHasChanged();

		var result = await _authenticatedApiClient.SetTopLevelDomainWhitelistType(DomainId, WhitelistType.Label);
		// The result carries a Success flag and, on failure, an ErrorMessage appended to the
		// notification.
		if (result.Success)
		{
			// Awaited before Loading is cleared, so the loader stays up until the parent finishes
			// its refresh.
			await RefreshDomain.InvokeAsync();
		}
		else
		{
			// The notification has a CloseAfter of 15000 and reports the API's message verbatim
			// after a fixed prefix.
			_dispatcher.Dispatch(new Notify("error", "There was an issue setting your whitelist type: " + result.ErrorMessage, CloseAfter: 15000));
		}
		
		// Reached on both the success and failure paths, hiding the loader again.
		Loading = false;
		StateHasChanged();
	}
	
	/// <summary>
	/// Identical flow to SelectLabels, differing only in sending WhitelistType.MaxQuantity.
	/// </summary>
	private async Task SelectQuantity()
	{
		Loading = true;
		StateHasChanged();

		var result = await _authenticatedApiClient.SetTopLevelDomainWhitelistType(DomainId, WhitelistType.MaxQuantity);
		if (result.Success)
		{
			await RefreshDomain.InvokeAsync();
		}
		else
		{
			_dispatcher.Dispatch(new Notify("error", "There was an issue setting your whitelist type: " + result.ErrorMessage, CloseAfter: 15000));
		}
		
		Loading = false;
		StateHasChanged();
	}
}
