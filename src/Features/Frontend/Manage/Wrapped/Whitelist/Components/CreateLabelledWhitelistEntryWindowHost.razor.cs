/*
 * Hosts a window for creating labelled whitelist entries and sends the entry to the API when the
 * window raises Save. A caller first passes an entry to ShowWindow, which keeps it and opens the
 * captured window. OnSave later sends that same stored entry with AddLabelledWhitelistEntry. Each
 * outcome becomes a Fluxor Notify action, and only a newly added entry closes the window and fires
 * ContentSaved.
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
    public class CreateLabelledWhitelistEntryWindowHost : ComponentBase
    {
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Sequence numbers are constant literals so Blazor's diff matches the same frames on
			// every render.
			builder.OpenComponent<ModifyLabelledWhitelistEntryWindow>(0);
			builder.AddAttribute(1, "Header", "Create Whitelist Entry");
			builder.AddAttribute(2, "Save", EventCallback.Factory.Create(this, OnSave));
			// The renderer assigns this reference, so ShowWindow works only after this component
			// has rendered.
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
			var result = await _authenticatedApiClient.AddLabelledWhitelistEntry(WhitelistEntry);

			if (result.Success) 
			{
				// A successful call that returns zero is reported as a duplicate, and the window
				// stays open so the values can be changed.
				if (result.Result==0)
				{
					_dispatcher.Dispatch(new Notify("info", $"A whitelist entry with this label and address already exists.", null, true, true, 15000)); // Option to close on click is true, option to close automatically is true.
				}
				else
				{
					_dispatcher.Dispatch(new Notify("success", "Entry added.", null, true, true, 15000)); // Option to close on click is true, option to close automatically is true.
					ModifyLabelledWhitelistEntryWindowRef.HideWindow();
					// Awaited after hiding, so the bound handler runs once the window is closed;
					// an unbound ContentSaved does nothing.
					await ContentSaved.InvokeAsync();
				}
			}
			else 
			{ 
				_dispatcher.Dispatch(new Notify("error", $"Error saving entry: {result.ErrorMessage}", null, true, true, 15000)); // Option to close on click is true, option to close automatically is true.
			}
		}
    }
}
