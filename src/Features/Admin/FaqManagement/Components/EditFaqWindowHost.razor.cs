/*
 * Hosts a ModifyFaqWindow that is set up to edit an existing FAQ, and performs the save. A caller
 * passes a Faq to ShowWindow, which forwards it to the captured window. The window's form writes
 * into that same object and, on a valid submit, calls back into OnSave. OnSave sends the object
 * through the admin content API. On success it hides the window and raises ContentSaved; on
 * failure it leaves the window open with an error notification.
 */
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.Common.Models.Database;
using Fluxor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZenmeLin.BlazorWasm.Features.Admin.FaqManagement.Components;

public class EditFaqWindowHost : ComponentBase
{

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModifyFaqWindow>(0);
        builder.AddAttribute(1, "Header", "Edit FAQ");
        builder.AddAttribute(2, "ShowOrder", true);
        builder.AddAttribute(3, "Save", EventCallback.Factory.Create(this, OnSave));
        // The reference is assigned during rendering, so ShowWindow can only be called after this
        // component has rendered once; before that the reference is null.
        builder.AddComponentReferenceCapture(4, (value) => {
            _modifyFaqWindowRef = (ModifyFaqWindow)value;
        }
        );
        builder.CloseComponent();
    }

    [Parameter]
    public EventCallback ContentSaved { get; set; }

    [Inject]
    private IDispatcher _dispatcher { get; set; }

    [Inject]
    private IAdminContentApiClient _adminContentApiClient { get; set; }

    /// <summary>
    /// The window reference for <see cref="ModifyFaqWindow"/>.
    /// </summary>
    private ModifyFaqWindow _modifyFaqWindowRef { get; set; }

    /// <summary>
    /// The window reference for <see cref="ModifyFaqWindow"/>.
    /// </summary>
    private ModifyFaqWindow ModifyFaqWindowRef => _modifyFaqWindowRef;

    /// <summary>
    /// The FAQ object being edited.
    /// </summary>
    private Faq Faq { get; set; }

    /// <summary>
    /// Displays the window
    /// </summary>
    public void ShowWindow(Faq faq)
    {
        Faq = faq;

        ModifyFaqWindowRef.ShowWindow(faq);
    }

    private async Task OnSave()
    {
        // Faq is the same instance the window's form wrote into, so the update carries the user's
        // edits.
        var result = await _adminContentApiClient.UpdateFaq(Faq);
        if (result.Success)
        {
            _dispatcher.Dispatch(new Notify("success", "FAQ updated.", null, true, true, 15000));
            ModifyFaqWindowRef.HideWindow();
            await ContentSaved.InvokeAsync();
        }
        else
        {
            _dispatcher.Dispatch(new Notify("error", "Error updating FAQ: " + result.ErrorMessage, null, true, true, 15000));
        }
    }
}
