/*
 * Modal Telerik window holding a form that edits one Content object in place. Hosts call
 * ShowWindow with the object to edit, then HideWindow after a successful save. The form binds Key
 * through its field name and Value through a rich-text editor writing straight onto the object.
 * Data-annotation validation must pass before the Save callback runs. Visible is owned here and
 * kept in step with the window's own close action through VisibleChanged.
 */
using System.Linq.Expressions;
using ZenmeLin.Common.Models.Database;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.Blazor.Components.Editor;

namespace ZenmeLin.BlazorWasm.Features.Admin.ContentManagement.Components;

public class ModifyContentWindow : ComponentBase
{
    [Parameter, EditorRequired] public string Header { get; set; }
    [Parameter] public EventCallback Save { get; set; }

    /// <summary>
    /// Drives the window's Visible parameter; changed by ShowWindow, HideWindow, Cancel and the
    /// window's close action.
    /// </summary>
    private bool Visible { get; set; }
    private Content Content { get; set; }
    /// <summary>
    /// Null until the first ShowWindow, which keeps the form from rendering without a model.
    /// </summary>
    private EditContext EditContext { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The numeric arguments are fixed sequence numbers that let Blazor match render frames
        // between renders; they must stay constant per call site.
        builder.OpenComponent<TelerikWindow>(0);
        builder.AddAttribute(1, "Width", "80vw");
        builder.AddAttribute(2, "Centered", true);
        builder.AddAttribute(3, "Modal", true);
        builder.AddAttribute(4, "Draggable", false);
        builder.AddAttribute(5, "Visible", Visible);
        // Without this, closing through the title-bar Close action would leave Visible true here,
        // and the next render would reopen the window.
        builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => Visible = value));
        builder.AddAttribute(7, "WindowTitle", (RenderFragment)(title =>
        {
            title.OpenElement(8, "h3");
            title.AddContent(9, Header);
            title.CloseElement();
        }));
        builder.AddAttribute(10, "WindowActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<WindowAction>(11);
            actions.AddAttribute(12, "Name", "Close");
            actions.CloseComponent();
        }));
        builder.AddAttribute(13, "WindowContent", (RenderFragment)(content =>
        {
            // Also guards the Content.Value reads below, since Content and EditContext are both
            // first set in ShowWindow.
            if (EditContext != null)
            {
                content.OpenComponent<TelerikForm>(14);
                content.AddAttribute(15, "EditContext", EditContext);
                // The form passes its EditContext, but Save takes none, so the host reads the data
                // from its own reference to the edited object.
                content.AddAttribute(16, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Save));
                content.AddAttribute(17, "FormValidation", (RenderFragment)(validation =>
                {
                    validation.OpenComponent<DataAnnotationsValidator>(18);
                    validation.CloseComponent();
                }));
                content.AddAttribute(19, "FormItems", (RenderFragment)(items =>
                {
                    items.OpenComponent<FormItem>(20);
                    // Resolved by name against the EditContext model, so it edits Content.Key
                    // directly.
                    items.AddAttribute(21, "Field", "Key");
                    items.AddAttribute(22, "LabelText", "Key");
                    items.CloseComponent();
                    items.AddMarkupContent(23, "\n                    ");
                    items.OpenComponent<FormItem>(24);
                    items.AddAttribute(25, "Template", (RenderFragment)(template =>
                    {
                        template.AddMarkupContent(26, "<label for=\"level-field\">Content</label>\n                            ");
                        template.OpenComponent<TelerikEditor>(27);
                        template.AddAttribute(28, "Height", "450px");
                        template.AddAttribute(29, "Tools", EditorToolSets.All);
                        template.AddAttribute(30, "EditMode", EditorEditMode.Div);
                        template.AddAttribute(31, "Value", Content.Value);
                        // Each keystroke-level change is written onto the shared Content object
                        // immediately, not on submit.
                        template.AddAttribute(32, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Content.Value = value));
                        // Identifies the bound field to the form so validation messages can attach
                        // to Value.
                        template.AddAttribute(33, "ValueExpression", (Expression<Func<string>>)(() => Content.Value));
                        template.CloseComponent();
                    }));
                    items.CloseComponent();
                }));
                content.AddAttribute(34, "FormButtons", (RenderFragment)(buttons =>
                {
                    buttons.OpenElement(35, "div");
                    buttons.AddAttribute(36, "class", "ms-auto");
                    buttons.OpenComponent<TelerikButton>(37);
                    buttons.AddAttribute(38, "Icon", "fa-duotone fa-floppy-disk fa-swap-opacity");
                    // Submit routes through validation, so Save is reached only with a valid
                    // model.
                    buttons.AddAttribute(39, "ButtonType", ButtonType.Submit);
                    buttons.AddAttribute(40, "ThemeColor", "success");
                    buttons.AddAttribute(41, "ChildContent", (RenderFragment)(text => text.AddContent(42, "Submit")));
                    buttons.CloseComponent();
                    buttons.AddMarkupContent(43, "\n                        ");
                    buttons.OpenComponent<TelerikButton>(44);
                    buttons.AddAttribute(45, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    buttons.AddAttribute(46, "ButtonType", ButtonType.Button);
                    buttons.AddAttribute(47, "Icon", "fa-solid fa-square-xmark");
                    buttons.AddAttribute(48, "ThemeColor", "error");
                    buttons.AddAttribute(49, "ChildContent", (RenderFragment)(text => text.AddContent(50, "Cancel")));
                    buttons.CloseComponent();
                    buttons.CloseElement();
                }));
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    public void ShowWindow(Content content)
    {
        Content = content;
        // A fresh EditContext per call drops validation messages and modified-field state from the
        // previous session.
        EditContext = new EditContext(Content);
        Visible = true;
        // Needed because hosts call this from outside this component's event handlers, which would
        // otherwise re-render it automatically.
        StateHasChanged();
    }
    
    public void HideWindow()
    {
        Visible = false;
        StateHasChanged();
    }

    private void Cancel()
    {
        // Runs as this component's own event callback, so Blazor re-renders afterward without
        // StateHasChanged. Edits already written to Content remain on the object.
        Visible = false;
    }
}
