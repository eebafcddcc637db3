/*
 * Lets the user point a domain's controller at the configured GenericMapper value, then waits
 * until the API reports the change. On initialization it asks the API for the current controller
 * and raises ControllerSet at once if the controller already matches. The button calls
 * SetController, which sends the transaction through the transaction handler and stores the
 * returned hash. A stored hash enables the timer, and each tick calls Check to poll the API again.
 * Loading, TransactionPending, TransactionHash and MaxChecksExhausted are the shared state that
 * decides which branch BuildRenderTree draws.
 */
using Blazor.Analytics;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Web3Lib;
using Fluxor;
using Majorsoft.Blazor.Components.Timer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.LinkDomain.Components;

public class SetControllerPane : ComponentBase
{
	[Inject] private IAnalytics _analytics { get; set; }
	[Inject] private IDispatcher _dispatcher { get; set; }
	[Inject] private IEthChainConfig _ethChainConfig { get; set; }
	[Inject] private IAuthenticatedApiClient _authenticatedApiClient { get; set; }
	[Inject] private Handlers.ITransactionHandler _transactionHandler { get; set; }

	[Parameter, EditorRequired] public DomainInfo DomainInfo { get; set; }
	[Parameter] public EventCallback Back { get; set; }
	[Parameter] public EventCallback ControllerSet { get; set; }

	private bool Loading { get; set; }
	private bool TransactionPending { get; set; }
	private bool MaxChecksExhausted { get; set; }
	private string TransactionHash { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<TelerikButton>(0);
		builder.AddAttribute(1, "ThemeColor", "error");
		builder.AddAttribute(2, "Icon", "fa-duotone fa-arrow-left");
		builder.AddAttribute(3, "Class", "m-1");
		// Back stays disabled while the set-controller request is in progress. This keeps the user
		// from leaving before SetController resets TransactionPending.
		builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
		builder.AddAttribute(5, "Enabled", !TransactionPending);
		builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(7, "\n    Back\n")));
		builder.CloseComponent();
		builder.AddMarkupContent(8, "\n\n");

		builder.OpenElement(9, "div");
		builder.AddAttribute(10, "class", "text-center mb-2");

		builder.OpenElement(11, "h3");
		builder.AddContent(12, "Set Controller - ");
		builder.AddContent(13, DomainInfo.Domain);
		builder.CloseElement();

		// The branches, in order, cover the first controller lookup, no transaction yet (the
		// button), polling given up after the maximum checks, and polling in progress. Loading
		// only matters while no hash is stored.
		if (Loading && TransactionHash == null)
		{
			builder.OpenComponent<TelerikLoader>(14);
			builder.AddAttribute(15, "Size", "lg");
			builder.AddAttribute(16, "ThemeColor", "primary");
			builder.AddAttribute(17, "Type", LoaderType.ConvergingSpinner);
			builder.CloseComponent();

			builder.OpenComponent<ContentSkeleton>(18);
			builder.AddAttribute(19, "Key", "LinkDomainSetControllerLoading");
			builder.AddAttribute(20, "Width", "50%");
			builder.AddAttribute(21, "Class", "mx-auto");
			builder.CloseComponent();
		}
		else if (TransactionHash == null)
		{
			builder.OpenComponent<ContentSkeleton>(22);
			builder.AddAttribute(23, "Key", "LinkDomainSetControllerInfo");
			builder.AddAttribute(24, "Width", "50%");
			builder.AddAttribute(25, "Class", "mx-auto");
			builder.CloseComponent();
			builder.AddMarkupContent(26, "\n        ");

			builder.OpenComponent<TelerikButton>(27);
			builder.AddAttribute(28, "Icon", "fa-duotone fa-thumbs-up");
			builder.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SetController));
			builder.AddAttribute(30, "Size", "lg");
			builder.AddAttribute(31, "ThemeColor", "primary");
			builder.AddAttribute(32, "Enabled", !TransactionPending);
			builder.AddAttribute(33, "ChildContent", (RenderFragment)(content =>
			{
				// The label changes while the request is pending. The button is also disabled
				// then, so a second click cannot send a second transaction.
				if (TransactionPending)
				{
					content.AddMarkupContent(34, "<span>Confirm Transaction...</span>");
				}
				else
				{
					content.AddMarkupContent(35, "<span>Set Controller</span>");
				}
			}));
			builder.CloseComponent();
		}
		else if (MaxChecksExhausted)
		{
			builder.OpenComponent<ContentSkeleton>(36);
			builder.AddAttribute(37, "Key", "LinkDomainSetControllerMaxChecksExhausted");
			builder.AddAttribute(38, "Width", "50%");
			builder.AddAttribute(39, "Class", "mx-auto");
			builder.CloseComponent();
		}
		else
		{
			builder.OpenComponent<TelerikLoader>(40);
			builder.AddAttribute(41, "Size", "lg");
			builder.AddAttribute(42, "ThemeColor", "primary");
			builder.AddAttribute(43, "Type", LoaderType.ConvergingSpinner);
			builder.CloseComponent();

			builder.OpenComponent<ContentSkeleton>(44);
			builder.AddAttribute(45, "Key", "LinkDomainSetControllerTransactionPending");
			builder.AddAttribute(46, "Width", "50%");
			builder.AddAttribute(47, "Class", "mx-auto");
			builder.CloseComponent();

			builder.OpenElement(48, "a");
			builder.AddAttribute(49, "class", "btn btn-primary");
			builder.AddAttribute(50, "role", "button");
			builder.AddAttribute(51, "target", "_blank");
			// The base URL is used as a plain prefix, so it must end with a slash. For example, a
			// base ending in / and the hash 0xabc give the base followed by tx/0xabc.
			builder.AddAttribute(52, "href", _ethChainConfig.EtherscanBaseUrl + "tx/" + TransactionHash);
			builder.AddMarkupContent(53, "<i class=\"fa-duotone fa-arrow-up-right-from-square me-2\"></i>\n            View Transaction\n        ");
			builder.CloseElement();
		}

		builder.CloseElement();
		builder.AddMarkupContent(54, "\n\n");

		// The timer is always in the tree, but it only runs while a hash exists. Clearing
		// TransactionHash on success stops it at the next render.
		builder.OpenComponent<AdvancedTimer>(55);
		builder.AddAttribute(56, "OnIntervalElapsed", EventCallback.Factory.Create<ulong>(this, Check));
		// At 10000 ms per tick and 100 occurrences, polling lasts at most about 1000 seconds,
		// roughly 16.7 minutes, for each transaction.
		builder.AddAttribute(57, "IntervalInMilisec", 10000d);
		builder.AddAttribute(58, "Occurring", Times.Exactly(100ul));
		builder.AddAttribute(59, "AutoStart", false);
		builder.AddAttribute(60, "IsEnabled", TransactionHash != null);
		builder.CloseComponent();
	}

	protected override void OnInitialized()
	{
		base.OnInitialized();

		// The call is not awaited, so initialization finishes at once. CheckControllerSet calls
		// StateHasChanged itself, before the API call to show the loader and after it to show the
		// result.
		CheckControllerSet();
	}

	private async Task CheckControllerSet()
	{
		Loading = true;
		StateHasChanged();

		var controllerResult = await _authenticatedApiClient.GetDomainController(DomainInfo.Domain);
		if (controllerResult.Success)
		{
			// The values are compared with OrdinalIgnoreCase, so 0xAB and 0xab count as the same.
			// A successful lookup that does not match leaves the pane showing the button.
			if (string.Equals(controllerResult.Result, _ethChainConfig.GenericMapper, StringComparison.OrdinalIgnoreCase))
			{
				await ControllerSet.InvokeAsync();
			}
		}
		else
		{
			// Loading is still reset below after a failure, so the button appears and the user can
			// try setting the controller.
			_dispatcher.Dispatch(new Notify("error", $"There was an error checking the domain controller: {controllerResult.ErrorMessage}"));
		}

		Loading = false;
		StateHasChanged();
	}

	private async Task SetController()
	{
		TransactionPending = true;
		StateHasChanged();

		var txResult = await _transactionHandler.SetController(DomainInfo.Domain, _ethChainConfig.GenericMapper);
		if (txResult.Success)
		{
			// Storing the hash moves rendering to the pending branch and enables the timer.
			TransactionHash = txResult.Result;
		}
		else
		{
			// The hash stays null, so the button is drawn again for another attempt.
			_dispatcher.Dispatch(new Notify("warning", $"There was an issue sending your set controller transaction: {txResult.ErrorMessage}"));
		}

		TransactionPending = false;
		StateHasChanged();
	}

	private async Task Check(ulong occurence)
	{
		// Once the tick count passed in reaches 100, the same figure as the timer's Occurring
		// limit, polling stops and the give-up branch renders. The hash stays set.
		if (occurence >= 100)
		{
			MaxChecksExhausted = true;
			StateHasChanged();

			return;
		}

		var controllerResult = await _authenticatedApiClient.GetDomainController(DomainInfo.Domain);
		if (controllerResult.Success)
		{
			// If the lookup succeeds but the controller has not changed yet, nothing happens and
			// the next tick checks again.
			if (string.Equals(controllerResult.Result, _ethChainConfig.GenericMapper, StringComparison.OrdinalIgnoreCase))
			{
				_dispatcher.Dispatch(new Notify("success", "The controller has been set."));
				_dispatcher.Dispatch(new Confetti());

				// These are reset before ControllerSet is invoked, so the pane shows the Set
				// Controller button again if the parent keeps it on screen.
				TransactionPending = false;
				MaxChecksExhausted = false;
				TransactionHash = null;

				// The event records the domain name as its only property.
				_analytics.TrackEvent("DomainOfferControllerSet", new { Domain = DomainInfo.Domain });

				await ControllerSet.InvokeAsync();
			}
		}
		else
		{
			_dispatcher.Dispatch(new Notify("error", $"There was an issue checking your transaction status: {controllerResult.ErrorMessage}"));
			// The hash is kept, so the timer checks again on its next tick.
			StateHasChanged();
		}
	}
}
