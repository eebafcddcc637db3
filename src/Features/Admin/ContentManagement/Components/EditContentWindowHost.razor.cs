/*
 * Wraps ModifyContentWindow to edit existing content. ShowWindow keeps the passed Content and
 * opens the window, whose form mutates that same object. A valid submit triggers OnSave, which
 * sends it through UpdateContent. Success dispatches a notice and an AddContent action for its
 * key, hides the window and raises ContentSaved. Failure only dispatches an error notice with the
 * API message.
 */
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Database;
using Fluxor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Admin.ContentManagement.Components;

public class EditContentWindowHost : ComponentBase
{
    [Parameter]
    public EventCallback ContentSaved { get; set; }

    private ModifyContentWindow _modifyContentWindowRef { get; set; }

    private ModifyContentWindow ModifyContentWindowRef => _modifyContentWindowRef;

    private Content Content { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModifyContentWindow>(0);
        builder.AddAttribute(1, "Header", "Edit Content");
        builder.AddAttribute(2, "Save", EventCallback.Factory.Create(this, OnSave));
        // Filled in during rendering; ShowWindow needs at least one render to have happened first.
        builder.AddComponentReferenceCapture(3, value => _modifyContentWindowRef = (ModifyContentWindow)value);
        builder.CloseComponent();
    }

    public void ShowWindow(Content content)
    {
        Content = content;
        ModifyContentWindowRef.ShowWindow(content);
    }

    private async Task OnSave()
    {
        // Sends the object the form edited in place, so the Key may differ from what ShowWindow
        // received if the user changed it.
        ApiResult result = await _adminContentApiClient.UpdateContent(Content);
        if (result.Success)
        {
            _dispatcher.Dispatch(new Notify("success", $"Content modified."));
            // Pages showing this key read it from the UI store's content cache.
            _dispatcher.Dispatch(new AddContent(Content.Key, Content));
            ModifyContentWindowRef.HideWindow();
            // Not raised on failure, so parents refresh only after a confirmed update.
            await ContentSaved.InvokeAsync();
        }
        else
        {
            _dispatcher.Dispatch(new Notify("error", $"Error modifying content: {result.ErrorMessage}"));
        }
    }

    [Inject] private IDispatcher _dispatcher { get; set; }
    [Inject] private IAdminContentApiClient _adminContentApiClient { get; set; }
}
