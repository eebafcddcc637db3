/*
 * Renders one navigation menu entry as an li holding a NavLink: either a plain link, or a dropdown
 * toggle followed by a menu of sub-links and dividers, optionally paired with a Telerik hover
 * tooltip. OnInitialized fixes a per-instance CSS selector built from a random Guid.
 * OnParametersSet rebuilds the link's class string whenever Item changes. BuildRenderTree emits
 * the markup by hand and reuses LinkContent for the icon and text of every link.
 */
using ZenmeLin.BlazorWasm.Features.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using System;
using System.Text;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Components;

public class MenuLink : ComponentBase
{
    [Inject]
    private NavigationManager _navManager { get; set; } = null!;

    [Parameter, EditorRequired]
    public MenuItem Item { get; set; } = null!;

    /// <summary>
    /// Any non-null Items list makes this a dropdown, even an empty one, which then renders a
    /// toggle over an empty menu.
    /// </summary>
    private bool IsDropdown => Item.Items != null;

    private string LiClass =>
        IsDropdown
            ? "nav-item dropdown"
            : "nav-item";

    private string LinkClass { get; set; } = null!;

    /// <summary>
    /// Created once per component instance and written onto the li as data-copy-tooltip, so each
    /// MenuLink's tooltip targets only its own element.
    /// </summary>
    private Guid Guid { get; set; } = Guid.NewGuid();

    private string TargetSelector { get; set; } = null!;

    protected override void OnInitialized()
    {
        base.OnInitialized();

        // Must stay in step with the data-copy-tooltip attribute written in BuildRenderTree, or
        // the tooltip matches no element.
        TargetSelector = $"li[data-copy-tooltip=\"{Guid}\"]";
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        StringBuilder builder = new StringBuilder();
        builder.Append("nav-link");

        if (IsDropdown)
        {
            builder.Append(" dropdown-toggle");
            if (Item.Url is not null && (_navManager.Uri.Contains(Item.Url)))
                builder.Append(" active");
        }
        if (Item.Disabled)
            builder.Append(" disabled");

        // For example, a disabled dropdown yields "nav-link dropdown-toggle disabled", and a plain
        // enabled link yields just "nav-link".
        LinkClass = builder.ToString();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The tooltip is emitted as a sibling before the li and finds it through TargetSelector.
        if (Item.HoverMessage != null)
        {
            RenderFragment<TooltipTemplateContext> tooltipTemplate = context => tooltipBuilder =>
            {
                tooltipBuilder.OpenElement(5, "span");
                tooltipBuilder.AddContent(6, Item.HoverMessage);
                tooltipBuilder.CloseElement();
            };

            builder.OpenComponent<TelerikTooltip>(0);
            builder.AddAttribute(1, "TargetSelector", TargetSelector);
            builder.AddAttribute(2, "Position", TooltipPosition.Bottom);
            builder.AddAttribute(3, "ShowOn", TooltipShowEvent.Hover);
            builder.AddAttribute(4, "Template", tooltipTemplate);
            builder.CloseComponent();
        }

        builder.OpenElement(7, "li");
        builder.AddAttribute(8, "class", LiClass);
        builder.AddAttribute(9, "data-copy-tooltip", Guid);

        if (IsDropdown)
        {
            builder.OpenComponent<NavLink>(10);
            builder.AddAttribute(11, "class", LinkClass);
            builder.AddAttribute(12, "data-bs-toggle", "dropdown");
            builder.AddAttribute(13, "href", Item.Url);
            builder.AddAttribute(14, "role", "button");
            builder.AddAttribute(15, "aria-haspopup", "true");
            builder.AddAttribute(16, "aria-expanded", "false");
            builder.AddAttribute(17, "Match", Item.NavLinkMatch);
            builder.AddAttribute(18, "ChildContent", LinkContent(Item));
            builder.CloseComponent();

            builder.AddMarkupContent(22, "\n        ");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "dropdown-menu");

            // Each sub-item reuses the same sequence numbers 25 to 31, because sequence numbers
            // identify call sites in the code rather than loop iterations.
            foreach (MenuItem subItem in Item.Items!)
            {
                if (subItem.Separator)
                {
                    builder.AddMarkupContent(25, "<div class=\"dropdown-divider\"></div>");
                    continue;
                }

                builder.OpenComponent<NavLink>(26);
                builder.AddAttribute(27, "class", "dropdown-item");
                builder.AddAttribute(28, "href", subItem.Url);
                builder.AddAttribute(29, "target", subItem.Target);
                builder.AddAttribute(30, "Match", subItem.NavLinkMatch);
                builder.AddAttribute(31, "ChildContent", LinkContent(subItem));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<NavLink>(35);
            builder.AddAttribute(36, "class", LinkClass);
            builder.AddAttribute(37, "href", Item.Url);
            builder.AddAttribute(38, "target", Item.Target);
            builder.AddAttribute(39, "Match", Item.NavLinkMatch);
            builder.AddAttribute(40, "ChildContent", LinkContent(Item));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Static and given the item explicitly, so the top-level link and each sub-link share it;
    /// "me-2 " is prepended to the item's own icon classes.
    /// </summary>
    private static RenderFragment LinkContent(MenuItem item) => contentBuilder =>
    {
        if (item.IconClass != null)
        {
            contentBuilder.OpenElement(0, "i");
            contentBuilder.AddAttribute(1, "class", "me-2 " + item.IconClass);
            contentBuilder.CloseElement();
        }
        contentBuilder.AddContent(2, item.Text);
    };
}
