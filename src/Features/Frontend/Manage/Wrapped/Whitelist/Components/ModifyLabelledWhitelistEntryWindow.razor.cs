/*
 * Shows a fixed-size modal Telerik window with a form that edits the Label and Address of a
 * LabelledWhitelistEntry in place. A parent calls ShowWindow with the entry, which stores it,
 * builds a fresh EditContext and re-renders. Until that first call the window content renders
 * nothing. Submitting runs data-annotation validation and, only when it passes, invokes the Save
 * callback. The window stays open until its Close action, Cancel or HideWindow sets Visible to
 * false.
 */
using System;
using System.Linq.Expressions;
using ZenmeLin.Common.Models.Database;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Whitelist.Components
{
    public class ModifyLabelledWhitelistEntryWindow : ComponentBase
    {
        [Parameter, EditorRequired] public string Header { get; set; } 
        /// <summary>
        /// Raised only on a valid submit and given no arguments, so the parent has to read the
        /// entry it passed to ShowWindow. Nothing in the save path hides the window.
        /// </summary>
        [Parameter] public EventCallback Save { get; set; }

        private bool Visible { get; set; }
        /// <summary>
        /// Holds the caller's own instance, not a copy: the text boxes write into it as the user
        /// types, so Cancel leaves any edits already made on it.
        /// </summary>
        private LabelledWhitelistEntry WhitelistEntry { get; set; }
        /// <summary>
        /// Null until the first ShowWindow call. The content fragment checks it so the form is
        /// never built against a missing entry.
        /// </summary>
        private EditContext EditContext { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals tied to each code position so Blazor's diff can
            // match frames across renders. Keep them constant and unique when adding attributes
            // rather than computing them.
            builder.OpenComponent<TelerikWindow>(0);
            builder.AddAttribute(1, "Width", "450px");
            builder.AddAttribute(2, "Centered", true);
            builder.AddAttribute(3, "Modal", true);
            builder.AddAttribute(4, "Draggable", false);
            builder.AddAttribute(5, "Resizable", false);
            builder.AddAttribute(6, "Visible", Visible);
            // Two-way binding for Visible: when the window's Close action closes it, this writes
            // false back. Without it, the next render would pass true again and reopen the window.
            builder.AddAttribute(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { Visible = value; }));
            builder.AddAttribute(8, "WindowTitle", (RenderFragment)(title =>
            {
                title.OpenElement(9, "h3");
                title.AddContent(10, Header);
                title.CloseElement();
            }));
            builder.AddAttribute(11, "WindowActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<WindowAction>(12);
                actions.AddAttribute(13, "Name", "Close");
                actions.CloseComponent();
            }));
            builder.AddAttribute(14, "WindowContent", (RenderFragment)(content =>
            {
                if (EditContext != null)
                {
                    content.OpenComponent<TelerikForm>(15);
                    content.AddAttribute(16, "EditContext", EditContext);
                    // Wraps the parameterless Save callback to fit OnValidSubmit's EditContext
                    // signature; the EditContext argument is dropped.
                    content.AddAttribute(17, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Save));
                    content.AddAttribute(18, "FormValidation", (RenderFragment)(validation =>
                    {
                        validation.OpenComponent<DataAnnotationsValidator>(19);
                        validation.CloseComponent();
                    }));
                    content.AddAttribute(20, "FormItems", (RenderFragment)(items =>
                    {
                        items.OpenComponent<FormItem>(21);
                        items.AddAttribute(22, "Template", (RenderFragment)(item =>
                        {
                            item.OpenComponent<TelerikFloatingLabel>(23);
                            item.AddAttribute(24, "Text", "Label");
                            item.AddAttribute(25, "ChildContent", (RenderFragment)(label =>
                            {
                                label.OpenComponent<TelerikTextBox>(26);
                                label.AddAttribute(27, "Value", WhitelistEntry.Label);
                                label.AddAttribute(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { WhitelistEntry.Label = value; }));
                                // ValueExpression lets the form build a field identifier for
                                // Label, which validation uses to attach messages to this input.
                                // It must name the same property as the For expression of the
                                // validation message below.
                                label.AddAttribute(29, "ValueExpression", (Expression<Func<string>>)(() => WhitelistEntry.Label));
                                label.CloseComponent();
                            }));
                            item.CloseComponent();
                            item.OpenComponent<TelerikValidationMessage<string>>(31);
                            item.AddAttribute(32, "For", (Expression<Func<string>>)(() => WhitelistEntry.Label));
                            item.CloseComponent();
                        }));
                        items.CloseComponent();
                        items.OpenComponent<FormItem>(34);
                        items.AddAttribute(35, "Template", (RenderFragment)(item =>
                        {
                            item.OpenComponent<TelerikFloatingLabel>(36);
                            item.AddAttribute(37, "Text", "Address");
                            item.AddAttribute(38, "ChildContent", (RenderFragment)(label =>
                            {
                                label.OpenComponent<TelerikTextBox>(39);
                                label.AddAttribute(40, "Value", WhitelistEntry.Address);
                                label.AddAttribute(41, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { WhitelistEntry.Address = value; }));
                                label.AddAttribute(42, "ValueExpression", (Expression<Func<string>>)(() => WhitelistEntry.Address));
                                label.CloseComponent();
                            }));
                            item.CloseComponent();
                            item.OpenComponent<TelerikValidationMessage<string>>(44);
                            item.AddAttribute(45, "For", (Expression<Func<string>>)(() => WhitelistEntry.Address));
                            item.CloseComponent();
                        }));
                        items.CloseComponent();
                    }));
                    content.AddAttribute(46, "FormButtons", (RenderFragment)(buttons =>
                    {
                        buttons.OpenElement(47, "div");
                        buttons.AddAttribute(48, "class", "ms-auto");
                        buttons.OpenComponent<TelerikButton>(49);
                        buttons.AddAttribute(50, "Icon", "fa-duotone fa-floppy-disk fa-swap-opacity");
                        // A Submit button makes the form validate first. Save runs only if no
                        // validation messages result.
                        buttons.AddAttribute(51, "ButtonType", ButtonType.Submit);
                        buttons.AddAttribute(52, "ThemeColor", "success");
                        buttons.AddAttribute(53, "ChildContent", (RenderFragment)(text => text.AddContent(54, "Submit")));
                        buttons.CloseComponent();
                        buttons.OpenComponent<TelerikButton>(56);
                        // Invoked through an EventCallback whose receiver is this component, so
                        // Blazor re-renders after Cancel and it needs no StateHasChanged of its
                        // own.
                        buttons.AddAttribute(57, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                        buttons.AddAttribute(58, "ButtonType", ButtonType.Button);
                        buttons.AddAttribute(59, "Icon", "fa-solid fa-square-xmark");
                        buttons.AddAttribute(60, "ThemeColor", "error");
                        buttons.AddAttribute(61, "ChildContent", (RenderFragment)(text => text.AddContent(62, "Cancel")));
                        buttons.CloseComponent();
                        buttons.CloseElement();
                    }));
                    content.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
        
        public void ShowWindow(LabelledWhitelistEntry whitelistEntry)
        {
            WhitelistEntry = whitelistEntry;
            // A new EditContext on each call drops validation messages and modified-field state
            // left over from the previous entry.
            EditContext = new EditContext(WhitelistEntry);
            Visible = true;
            // ShowWindow is called from outside this component's own event handling, so the
            // re-render must be requested explicitly. HideWindow does the same for the same
            // reason.
            StateHasChanged();
        }

        public void HideWindow()
        {
            Visible = false;
            StateHasChanged();
        }
        
        private void Cancel()
        {
            Visible = false;
        }
    }
}
