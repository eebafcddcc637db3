/*
 * Shows a modal Telerik window with a form for a FAQ's question, an optional order field and a
 * rich-text answer. ShowWindow stores the given Faq, builds a fresh EditContext over it and makes
 * the window visible. The form controls then write straight into that Faq object. A submit that
 * passes data-annotation validation invokes the Save callback, and the owner decides when to call
 * HideWindow. Cancel and the title-bar Close action only hide the window.
 */
using ZenmeLin.Common.Models.Database;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;
using Telerik.Blazor.Components.Editor;

namespace ZenmeLin.BlazorWasm.Features.Admin.FaqManagement.Components;

public class ModifyFaqWindow : ComponentBase
{

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(0);
        builder.AddAttribute(1, "Width", "80vw");
        builder.AddAttribute(2, "Centered", true);
        builder.AddAttribute(3, "Modal", true);
        builder.AddAttribute(4, "Draggable", false);
        builder.AddAttribute(5, "Visible", Visible);
        // Two-way binding for visibility: the Close action in the title bar reports false through
        // this callback, which hides the window the same way Cancel does.
        builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => Visible = value));
        builder.AddAttribute(7, "WindowTitle", (RenderFragment)((title) => {
            title.OpenElement(8, "h3");
            title.AddContent(9, Header);
            title.CloseElement();
        }
        ));
        builder.AddAttribute(10, "WindowActions", (RenderFragment)((actions) => {
            actions.OpenComponent<WindowAction>(11);
            actions.AddAttribute(12, "Name", "Close");
            actions.CloseComponent();
        }
        ));
        builder.AddAttribute(13, "WindowContent", (RenderFragment)((content) => {
            // The body renders nothing until ShowWindow has created an EditContext. Faq is null
            // before then, so without this check the editor's Faq.Answer binding would throw.
            if (EditContext is not null)
            {
            content.OpenComponent<TelerikForm>(14);
            content.AddAttribute(15, "EditContext", EditContext);
            // Save is raised only after validation passes. The EditContext argument is not
            // forwarded, so the owner reads the edited values from its own Faq reference.
            content.AddAttribute(16, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Save));
            content.AddAttribute(17, "FormValidation", (RenderFragment)((validation) => {
                validation.OpenComponent<DataAnnotationsValidator>(18);
                validation.CloseComponent();
            }
            ));
            content.AddAttribute(19, "FormItems", (RenderFragment)((items) => {
                items.OpenComponent<FormItem>(20);
                // Field names are matched against properties of the EditContext model, so these
                // strings must stay in step with the Faq property names.
                items.AddAttribute(21, "Field", "Question");
                items.AddAttribute(22, "LabelText", "Question");
                items.CloseComponent();
                // When ShowOrder is false the Order item is left out entirely, so the same window
                // can serve forms that don't edit the order.
                if (ShowOrder)
                {
                items.OpenComponent<FormItem>(23);
                items.AddAttribute(24, "Field", "Order");
                items.AddAttribute(25, "LabelText", "Order");
                items.CloseComponent();
                }
                items.OpenComponent<FormItem>(26);
                items.AddAttribute(27, "Template", (RenderFragment)((template) => {
                    template.AddMarkupContent(28, "<label for=\"level-field\">Answer</label>\n                            ");
                    template.OpenComponent<TelerikEditor>(29);
                    template.AddAttribute(30, "Height", "390px");
                    template.AddAttribute(31, "Tools", EditorToolSets.All);
                    template.AddAttribute(32, "EditMode", EditorEditMode.Div);
                    template.AddAttribute(33, "Value", Faq.Answer);
                    template.AddAttribute(34, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Faq.Answer = value));
                    // ValueExpression identifies Faq.Answer to the EditContext, which lets
                    // validation messages for the answer be tied to this field.
                    template.AddAttribute(35, "ValueExpression", (Expression<Func<string>>)(() => Faq.Answer));
                    template.CloseComponent();
                }
                ));
                items.CloseComponent();
            }
            ));
            content.AddAttribute(36, "FormButtons", (RenderFragment)((buttons) => {
                buttons.OpenElement(37, "div");
                buttons.AddAttribute(38, "class", "ms-auto");
                buttons.OpenComponent<TelerikButton>(39);
                buttons.AddAttribute(40, "Icon", "fa-duotone fa-floppy-disk fa-swap-opacity");
                buttons.AddAttribute(41, "ButtonType", ButtonType.Submit);
                buttons.AddAttribute(42, "ThemeColor", "success");
                buttons.AddAttribute(43, "ChildContent", (RenderFragment)((text) => {
                    text.AddContent(44, "Submit");
                }
                ));
                buttons.CloseComponent();
                buttons.AddMarkupContent(45, "\n                        ");
                buttons.OpenComponent<TelerikButton>(46);
                buttons.AddAttribute(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                buttons.AddAttribute(48, "ButtonType", ButtonType.Button);
                buttons.AddAttribute(49, "Icon", "fa-solid fa-square-xmark");
                buttons.AddAttribute(50, "ThemeColor", "error");
                buttons.AddAttribute(51, "ChildContent", (RenderFragment)((text) => {
                    text.AddContent(52, "Cancel");
                }
                ));
                buttons.CloseComponent();
                buttons.CloseElement();
            }
            ));
            content.CloseComponent();
            }
        }
        ));
        builder.CloseComponent();
    }

    /// <summary>
    /// The header that gets displayed on the window
    /// </summary>
    [Parameter]
    [EditorRequired]
    public string Header { get; set; }

    /// <summary>
    /// Whether or not to show the "Order" field for the FAQ.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public bool ShowOrder { get; set; }

    /// <summary>
    /// The callback invoked on save.
    /// </summary>
    [Parameter]
    public EventCallback Save { get; set; }

    /// <summary>
    /// Whether or not the window is visible.
    /// </summary>
    private bool Visible { get; set; }

    /// <summary>
    /// The FAQ object being edited/created.
    /// </summary>
    private Faq Faq { get; set; }

    /// <summary>
    /// The form context for the form.
    /// </summary>
    private EditContext EditContext { get; set; }

    /// <summary>
    /// Shows the window.
    /// </summary>
    public void ShowWindow(Faq faq)
    {
        // Initialize the FAQ
        Faq = faq;
        // A new EditContext on each call drops the validation state and modification tracking left
        // from a previous showing.
        EditContext = new EditContext(Faq);

        // Show the window
        Visible = true;
        // ShowWindow is called from another component, not from this component's own event
        // handler, so the re-render has to be requested explicitly.
        StateHasChanged();
    }

    /// <summary>
    /// Hides the window.
    /// </summary>
    public void HideWindow()
    {
        Visible = false;
        StateHasChanged();
    }

    /// <summary>
    /// Fires when the user clicks cancel.
    /// </summary>
    private void Cancel()
    {
        // Because this runs as a UI event handler, it re-renders without StateHasChanged. Edits
        // already written into Faq are not reverted.
        Visible = false;
    }
}
