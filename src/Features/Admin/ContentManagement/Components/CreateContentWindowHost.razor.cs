/*
 * Wraps ModifyContentWindow to add new content. ShowWindow stores a Content and opens the inner
 * window, which edits that same object in place. A valid submit then runs OnSave, which posts the
 * object through the admin API. On success it dispatches a notice and an AddContent action, hides
 * the window and raises ContentSaved. On failure it dispatches an error notice and leaves the
 * window open so the input survives.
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

public class CreateContentWindowHost : ComponentBase
{
    [Parameter]
    public EventCallback ContentSaved { get; set; }

    private ModifyContentWindow _modifyContentWindowRef { get; set; }

    private ModifyContentWindow ModifyContentWindowRef => _modifyContentWindowRef;

    private Content Content { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModifyContentWindow>(0);
        builder.AddAttribute(1, "Header", "Create Content");
        builder.AddAttribute(2, "Save", EventCallback.Factory.Create(this, OnSave));
        // The reference is only set once this component has rendered, so ShowWindow called before
        // the first render would dereference null.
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
        // Content is the instance the window's form wrote Key and Value into, so the posted data
        // includes the user's edits.
        ApiResult result = await _adminContentApiClient.AddContent(Content);
        if (result.Success)
        {
            _dispatcher.Dispatch(new Notify("success", $"Content added."));
            // Pages showing this key read it from the UI store's content cache.
            _dispatcher.Dispatch(new AddContent(Content.Key, Content));
            ModifyContentWindowRef.HideWindow();
            // Parents are told only after a successful save and after the window is hidden.
            await ContentSaved.InvokeAsync();
        }
        else
        {
            _dispatcher.Dispatch(new Notify("error", $"Error saving content: {result.ErrorMessage}"));
        }
    }

    [Inject] private IDispatcher _dispatcher { get; set; }
    [Inject] private IAdminContentApiClient _adminContentApiClient { get; set; }
}
