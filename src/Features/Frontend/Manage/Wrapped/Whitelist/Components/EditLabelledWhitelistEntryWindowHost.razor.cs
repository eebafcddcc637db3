/*
 * Edits an existing labelled whitelist entry. ShowWindow stores the entry and opens the rendered
 * ModifyLabelledWhitelistEntryWindow, and its Save event runs OnSave, which sends the stored entry
 * with EditLabelledWhitelistEntry. Unlike the create flow, any successful result counts as saved,
 * so the window closes and ContentSaved fires. A failure only dispatches an error Notify.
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
    public class EditLabelledWhitelistEntryWindowHost : ComponentBase
    {
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<ModifyLabelledWhitelistEntryWindow>(0);
			builder.AddAttribute(1, "Header", "Edit Whitelist Entry");
			builder.AddAttribute(2, "Save", EventCallback.Factory.Create(this, OnSave));
			// The renderer sets this reference, so ShowWindow needs this component to have
			// rendered once.
			builder.AddComponentReferenceCapture(3, value => _modifyLabelledWhitelistEntryWindowRef = (ModifyLabelledWhitelistEntryWindow)value);
			builder.CloseComponent();
		}

		[Parameter] public EventCallback ContentSaved { get; set; }
		LabelledWhitelistEntry WhitelistEntry { get; set; }
		
		[Inject] private IDispatcher _dispatcher { get; set; }
		[Inject] private IAuthenticatedApiClient _authenticatedApiClient { get; set; }
		
		ModifyLabelledWhitelistEntryWindow _modifyLabelledWhitelistEntryWindowRef { get; set; }
		ModifyLabelledWhitelistEntryWindow ModifyLabelledWhitelistEntryWindowRef { get {return _modifyLabelledWhitelistEntryWindowRef;} }

		public void ShowWindow(LabelledWhitelistEntry whitelistEntry)
		{
			WhitelistEntry = whitelistEntry;
			
			ModifyLabelledWhitelistEntryWindowRef.ShowWindow(WhitelistEntry);
		}
		
		private async Task OnSave()
		{
			var result = await _authenticatedApiClient.EditLabelledWhitelistEntry(WhitelistEntry);

			// Only Success is checked here; the returned Result value plays no part in the
			// outcome.
			if (result.Success) 
			{
				_dispatcher.Dispatch(new Notify("success", "Entry edited.", null, true, true, 15000)); // Option to close on click is true, option to close automatically is true.
				ModifyLabelledWhitelistEntryWindowRef.HideWindow();
				// Raised after HideWindow, so the listener runs with the window already closed.
				await ContentSaved.InvokeAsync();
			}
			else 
			{ 
				_dispatcher.Dispatch(new Notify("error", $"Error editing entry: {result.ErrorMessage}", null, true, true, 15000)); // Option to close on click is true, option to close automatically is true.
			}
		}
    }
}
