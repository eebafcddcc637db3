/*
 * Shows a fixed-size modal Telerik window whose form edits only the Address of a
 * MaxQuantityWhitelistEntry, writing straight into the object it is given. ShowWindow stores the
 * caller's entry, builds a fresh EditContext and re-renders. Until that first call the content
 * area stays empty. A submit is checked by the data-annotation validator, and Save is invoked only
 * when it passes. The window closes only through its Close action, Cancel or HideWindow.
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
    public class ModifyMaxQuantityWhitelistEntryWindow : ComponentBase
    {
        [Parameter, EditorRequired] public string Header { get; set; } 
        /// <summary>
        /// Fires only after a valid submit and carries no arguments, so the parent works from the
        /// entry it handed to ShowWindow. The window is not hidden by this path.
        /// </summary>
        [Parameter] public EventCallback Save { get; set; }

        private bool Visible { get; set; }
        /// <summary>
        /// Holds the same object the caller passed in, so Address changes land on it immediately
        /// and are not undone by Cancel.
        /// </summary>
        private MaxQuantityWhitelistEntry WhitelistEntry { get; set; }
        /// <summary>
        /// Stays null before ShowWindow. The content fragment checks it so the Address box never
        /// reads from a missing entry.
        /// </summary>
        private EditContext EditContext { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The numeric sequence arguments must stay hard-coded and unique per code position for
            // Blazor's render diffing to match frames correctly.
            builder.OpenComponent<TelerikWindow>(0);
            builder.AddAttribute(1, "Width", "450px");
            builder.AddAttribute(2, "Centered", true);
            builder.AddAttribute(3, "Modal", true);
            builder.AddAttribute(4, "Draggable", false);
            builder.AddAttribute(5, "Resizable", false);
            builder.AddAttribute(6, "Visible", Visible);
            // Writes back Visible when the window's own Close action hides it. Without this, the
            // next render would reapply true and show the window again.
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
                    // Adapts the argument-less Save callback to OnValidSubmit, which supplies an
                    // EditContext that is then ignored.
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
                            item.AddAttribute(24, "Text", "Address");
                            item.AddAttribute(25, "ChildContent", (RenderFragment)(label =>
                            {
                                label.OpenComponent<TelerikTextBox>(26);
                                label.AddAttribute(27, "Value", WhitelistEntry.Address);
                                label.AddAttribute(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { WhitelistEntry.Address = value; }));
                                // Gives validation a field identifier for Address. It has to match
                                // the For expression below or the message will not appear under
                                // this box.
                                label.AddAttribute(29, "ValueExpression", (Expression<Func<string>>)(() => WhitelistEntry.Address));
                                label.CloseComponent();
                            }));
                            item.CloseComponent();
                            item.OpenComponent<TelerikValidationMessage<string>>(31);
                            item.AddAttribute(32, "For", (Expression<Func<string>>)(() => WhitelistEntry.Address));
                            item.CloseComponent();
                        }));
                        items.CloseComponent();
                    }));
                    content.AddAttribute(33, "FormButtons", (RenderFragment)(buttons =>
                    {
                        buttons.OpenElement(34, "div");
                        buttons.AddAttribute(35, "class", "ms-auto");
                        buttons.OpenComponent<TelerikButton>(36);
                        buttons.AddAttribute(37, "Icon", "fa-duotone fa-floppy-disk fa-swap-opacity");
                        // Submit type routes the click through form validation, so invalid input
                        // shows messages instead of invoking Save.
                        buttons.AddAttribute(38, "ButtonType", ButtonType.Submit);
                        buttons.AddAttribute(39, "ThemeColor", "success");
                        buttons.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddContent(41, "Submit")));
                        buttons.CloseComponent();
                        buttons.OpenComponent<TelerikButton>(43);
                        // Because this callback is created with this component as receiver, Blazor
                        // re-renders once Cancel returns, so setting Visible alone is enough.
                        buttons.AddAttribute(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                        buttons.AddAttribute(45, "ButtonType", ButtonType.Button);
                        buttons.AddAttribute(46, "Icon", "fa-solid fa-square-xmark");
                        buttons.AddAttribute(47, "ThemeColor", "error");
                        buttons.AddAttribute(48, "ChildContent", (RenderFragment)(text => text.AddContent(49, "Cancel")));
                        buttons.CloseComponent();
                        buttons.CloseElement();
                    }));
                    content.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
        
        public void ShowWindow(MaxQuantityWhitelistEntry whitelistEntry)
        {
            WhitelistEntry = whitelistEntry;
            // Each opening gets a new EditContext, clearing validation and modified-field state
            // from any earlier entry.
            EditContext = new EditContext(WhitelistEntry);
            Visible = true;
            // Needed because a parent calls this method outside this component's event pipeline.
            // HideWindow requests the re-render for the same reason.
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
