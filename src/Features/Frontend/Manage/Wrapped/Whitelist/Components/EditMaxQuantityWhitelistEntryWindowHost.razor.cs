/*
 * Edits an existing max-quantity whitelist entry through a captured
 * ModifyMaxQuantityWhitelistEntryWindow. ShowWindow keeps the entry and opens the window, and the
 * window's Save event triggers OnSave, which posts that stored entry with
 * EditMaxQuantityWhitelistEntry. A successful call closes the window and raises ContentSaved,
 * while a failed call only shows the API's error message and leaves the window open.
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
    public class EditMaxQuantityWhitelistEntryWindowHost : ComponentBase
    {
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<ModifyMaxQuantityWhitelistEntryWindow>(0);
			builder.AddAttribute(1, "Header", "Edit Whitelist Entry");
			builder.AddAttribute(2, "Save", EventCallback.Factory.Create(this, OnSave));
			// The reference is filled in by the renderer, so it is null until this host has
			// rendered.
			builder.AddComponentReferenceCapture(3, value => _modifyMaxQuantityWhitelistEntryWindowRef = (ModifyMaxQuantityWhitelistEntryWindow)value);
			builder.CloseComponent();
		}

		[Parameter] public EventCallback ContentSaved { get; set; }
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
			// Sends the object stored by the latest ShowWindow call.
			var result = await _authenticatedApiClient.EditMaxQuantityWhitelistEntry(WhitelistEntry);

			// No duplicate check here: any successful edit closes the window, whatever the result
			// value is.
			if (result.Success) 
			{
				_dispatcher.Dispatch(new Notify("success", "Entry edited.", null, true, true, 15000)); // Option to close on click is true, option to close automatically is true.
				ModifyMaxQuantityWhitelistEntryWindowRef.HideWindow();
				await ContentSaved.InvokeAsync();
			}
			else 
			{ 
				_dispatcher.Dispatch(new Notify("error", $"Error editing entry: {result.ErrorMessage}", null, true, true, 15000)); // Option to close on click is true, option to close automatically is true.
			}
		}
    }
}
