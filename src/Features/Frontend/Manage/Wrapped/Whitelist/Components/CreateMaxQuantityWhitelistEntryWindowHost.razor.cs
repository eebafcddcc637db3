/*
 * Creates max-quantity whitelist entries through a ModifyMaxQuantityWhitelistEntryWindow that it
 * renders and keeps a reference to. ShowWindow stores the entry and opens the window. When the
 * window raises Save, OnSave posts the stored entry with AddMaxQuantityWhitelistEntry. Failures
 * and duplicates are reported through Fluxor Notify actions and leave the window open, while an
 * added entry closes it and raises ContentSaved.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ZenmeLin.Common.Models.Database;
using Fluxor;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.ApiClient;
using ZenmeLin.Web3Lib;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Whitelist.Components
{
    public class CreateMaxQuantityWhitelistEntryWindowHost : ComponentBase
    {
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<ModifyMaxQuantityWhitelistEntryWindow>(0);
			builder.AddAttribute(1, "Header", "Create Whitelist Entry");
			builder.AddAttribute(2, "Save", EventCallback.Factory.Create(this, OnSave));
			// The captured reference exists only after the first render, so ShowWindow must not be
			// called before then.
			builder.AddComponentReferenceCapture(3, value => _modifyMaxQuantityWhitelistEntryWindowRef = (ModifyMaxQuantityWhitelistEntryWindow)value);
			builder.CloseComponent();
		}

		[Parameter] public EventCallback ContentSaved { get; set; }
		/// <summary>
		/// Holds the entry last given to ShowWindow; OnSave sends this object rather than anything
		/// read back from the window.
		/// </summary>
		MaxQuantityWhitelistEntry WhitelistEntry { get; set; }
		
		[Inject] private IDispatcher _dispatcher { get; set; }
		[Inject] private IAuthenticatedApiClient _authenticatedApiClient { get; set; }
		
		ModifyMaxQuantityWhitelistEntryWindow _modifyMaxQuantityWhitelistEntryWindowRef { get; set; }
		ModifyMaxQuantityWhitelistEntryWindow ModifyMaxQuantityWhitelistEntryWindowRef { get {return _modifyMaxQuantityWhitelistEntryWindowRef;} }

		public void ShowWindow(MaxQuantityWhitelistEntry whitelistEntry)
		{
			WhitelistEntry = whitelistEntry;
			
			ModifyMaxQuantityWhitelistEntryWindowRef.ShowWindow(WhitelistEntry);
		}
		
		private async Task OnSave()
		{
			var result = await _authenticatedApiClient.AddMaxQuantityWhitelistEntry(WhitelistEntry);

			if (result.Success) 
			{
				// A zero result means nothing was added, and it is treated as an existing entry
				// for the same address.
				if (result.Result==0)
				{
					_dispatcher.Dispatch(new Notify("info", $"A whitelist entry with this address already exists.", null, true, true, 15000)); // Option to close on click is true, option to close automatically is true.
				}
				else
				{
					_dispatcher.Dispatch(new Notify("success", "Entry added.", null, true, true, 15000)); // Option to close on click is true, option to close automatically is true.
					ModifyMaxQuantityWhitelistEntryWindowRef.HideWindow();
					await ContentSaved.InvokeAsync();
				}
			}
			else 
			{ 
				// On failure the window stays open and the API's error text is shown in the
				// notice.
				_dispatcher.Dispatch(new Notify("error", $"Error saving entry: {result.ErrorMessage}", null, true, true, 15000)); // Option to close on click is true, option to close automatically is true.
			}
		}
    }
}
