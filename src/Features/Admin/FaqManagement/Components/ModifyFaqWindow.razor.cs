using ZenmeLin.Common.Models.Database;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Telerik.Blazor.Components;
using Telerik.Blazor.Components.Editor;

namespace ZenmeLin.BlazorWasm.Features.Admin.FaqManagement.Components;

/// <summary>
/// Modal window for editing an FAQ. Header and ShowOrder let one window serve different callers.
/// The window never saves or hides itself on submit; the Save handler decides both.
/// </summary>
public class ModifyFaqWindow : ComponentBase
{

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<TelerikWindow>(0);
        __builder.AddAttribute(1, "Width", "80vw");
        __builder.AddAttribute(2, "Centered", true);
        __builder.AddAttribute(3, "Modal", true);
        __builder.AddAttribute(4, "Draggable", false);
        __builder.AddAttribute(5, "Visible", Visible);
        // Two-way binding lets the Close action in the title bar set Visible back to false.
        __builder.AddAttribute(6, "VisibleChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Visible = __value, Visible)));
        __builder.AddAttribute(7, "WindowTitle", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenElement(8, "h3");
            __builder2.AddContent(9, Header);
            __builder2.CloseElement();
        }
        ));
        __builder.AddAttribute(10, "WindowActions", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<WindowAction>(11);
            __builder2.AddAttribute(12, "Name", "Close");
            __builder2.CloseComponent();
        }
        ));
        __builder.AddAttribute(13, "WindowContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            // Nothing renders until ShowWindow has created EditContext. Before that Faq is null,
            // and reading Faq.Answer below would throw.
            if (EditContext is not null)
            {
            __builder2.OpenComponent<TelerikForm>(14);
            __builder2.AddAttribute(15, "EditContext", EditContext);
            // Raised only when DataAnnotationsValidator reports no errors on the Faq.
            __builder2.AddAttribute(16, "OnValidSubmit", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<EditContext>(this, Save));
            __builder2.AddAttribute(17, "FormValidation", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent<DataAnnotationsValidator>(18);
                __builder3.CloseComponent();
            }
            ));
            __builder2.AddAttribute(19, "FormItems", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent<FormItem>(20);
                __builder3.AddAttribute(21, "Field", "Question");
                __builder3.AddAttribute(22, "LabelText", "Question");
                __builder3.CloseComponent();
                // When hidden, Order is neither shown nor edited and keeps the value the Faq came
                // in with.
                if (ShowOrder)
                {
                __builder3.OpenComponent<FormItem>(23);
                __builder3.AddAttribute(24, "Field", "Order");
                __builder3.AddAttribute(25, "LabelText", "Order");
                __builder3.CloseComponent();
                }
                __builder3.OpenComponent<FormItem>(26);
                __builder3.AddAttribute(27, "Template", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddMarkupContent(28, "<label for=\"level-field\">Answer</label>\n                            ");
                    __builder4.OpenComponent<TelerikEditor>(29);
                    __builder4.AddAttribute(30, "Height", "390px");
                    __builder4.AddAttribute(31, "Tools", Telerik.Blazor.Components.Editor.EditorToolSets.All);
                    __builder4.AddAttribute(32, "EditMode", Telerik.Blazor.EditorEditMode.Div);
                    __builder4.AddAttribute(33, "Value", Faq.Answer);
                    // Answer uses a custom template because it needs the rich-text editor. The
                    // editor writes straight into Faq.Answer, the model of EditContext.
                    __builder4.AddAttribute(34, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Faq.Answer = __value, Faq.Answer)));
                    // Ties the editor to Faq.Answer so validation messages for that field can find
                    // it.
                    __builder4.AddAttribute(35, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<System.String>>)(() => Faq.Answer));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            __builder2.AddAttribute(36, "FormButtons", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenElement(37, "div");
                __builder3.AddAttribute(38, "class", "ms-auto");
                __builder3.OpenComponent<TelerikButton>(39);
                __builder3.AddAttribute(40, "Icon", "fa-duotone fa-floppy-disk fa-swap-opacity");
                // Submit triggers form validation and, if it passes, OnValidSubmit.
                __builder3.AddAttribute(41, "ButtonType", Telerik.Blazor.ButtonType.Submit);
                __builder3.AddAttribute(42, "ThemeColor", "success");
                __builder3.AddAttribute(43, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(44, "Submit");
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(45, "\n                        ");
                __builder3.OpenComponent<TelerikButton>(46);
                __builder3.AddAttribute(47, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Cancel));
                // A plain button, so Cancel closes the window without submitting or validating the
                // form.
                __builder3.AddAttribute(48, "ButtonType", Telerik.Blazor.ButtonType.Button);
                __builder3.AddAttribute(49, "Icon", "fa-solid fa-square-xmark");
                __builder3.AddAttribute(50, "ThemeColor", "error");
                __builder3.AddAttribute(51, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(52, "Cancel");
                }
                ));
                __builder3.CloseComponent();
                __builder3.CloseElement();
            }
            ));
            __builder2.CloseComponent();
            }
        }
        ));
        __builder.CloseComponent();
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
        // A new EditContext each time the window opens, so validation state from an earlier
        // opening does not carry over.
        EditContext = new EditContext(Faq);

        // Show the window
        Visible = true;
        // ShowWindow is called from outside this component's own event handling, so without this
        // the window would not re-render and would stay hidden.
        StateHasChanged();
    }

    /// <summary>
    /// Hides the window.
    /// </summary>
    public void HideWindow()
    {
        Visible = false;
        // Needed for the same reason as in ShowWindow, since the host calls this after its save.
        StateHasChanged();
    }

    /// <summary>
    /// Fires when the user clicks cancel.
    /// </summary>
    private void Cancel()
    {
        // Runs as this component's own event callback, which re-renders by itself, so no
        // StateHasChanged is needed.
        Visible = false;
    }
}
