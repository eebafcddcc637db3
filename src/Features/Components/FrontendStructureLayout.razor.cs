/*
 * The page frame, nested inside BaseLayout. It renders a Bootstrap navbar with the logo, a
 * collapsible menu built from MenuItems and the ConnectButton, then the routed page Body, then the
 * Footer. Each menu entry goes to MenuLink, and entries with Items hold child links.
 */
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ZenmeLin.BlazorWasm.Features.Models;

namespace ZenmeLin.BlazorWasm.Features.Components;

/// <summary>
/// The site's frame: a header menu over the routes the footer lists, then the page, then the footer.
/// </summary>
[Layout(typeof(BaseLayout))]
public partial class FrontendStructureLayout : FluxorLayout
{
    /// <summary>
    /// A static list shared by every layout instance, built once. Entries with Items render child
    /// links under their own Url.
    /// </summary>
    private static readonly List<MenuItem> MenuItems = new()
    {
        new() { Text = "Domains", Url = "/domains", IconClass = "fa-solid fa-globe" },
        new() { Text = "Wrap Domain", Url = "/wrap", IconClass = "fa-solid fa-box" },
        new()
        {
            Text = "Linked", Url = "/linked", IconClass = "fa-solid fa-link", Items = new()
            {
                new() { Text = "Link Ens", Url = "/linked/link-ens" },
                new() { Text = "Claim Subdomain", Url = "/linked/claim" }
            }
        },
        new()
        {
            Text = "Manage", Url = "/manage", IconClass = "fa-solid fa-gear", Items = new()
            {
                new() { Text = "Manage Wrapped Domains", Url = "/manage/wrapped" },
                new() { Text = "Manage Subdomains", Url = "/manage/subdomains" }
            }
        },
        new() { Text = "FAQ", Url = "/faq", IconClass = "fa-solid fa-circle-question" }
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "navbar navbar-expand-lg navbar-dark bg-black mb-3");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "container-fluid");
        builder.AddMarkupContent(4, "<a class=\"navbar-brand\" href=\"/\"><img src=\"/img/logo-transparent.png\" width=\"40\" class=\"me-2\">ZenmeLin</a>");
        // The toggler's data-bs-target "#main-menu" must match the id set on the collapse div
        // below, or the menu can no longer be opened on narrow screens.
        builder.AddMarkupContent(5, "<button class=\"navbar-toggler\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#main-menu\"><span class=\"navbar-toggler-icon\"></span></button>");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "collapse navbar-collapse");
        builder.AddAttribute(8, "id", "main-menu");
        builder.OpenElement(9, "ul");
        builder.AddAttribute(10, "class", "navbar-nav me-auto");
        // Each MenuLink reuses sequence 11 inside the loop. Without keys, Blazor matches them by
        // position.
        foreach (var item in MenuItems)
        {
            builder.OpenComponent<MenuLink>(11);
            builder.AddAttribute(12, "Item", item);
            builder.CloseComponent();
        }
        builder.CloseElement();
        // ConnectButton sits inside the collapse div, after the menu list, so it is hidden along
        // with the menu when collapsed.
        builder.OpenComponent<ConnectButton>(13);
        builder.CloseComponent();
        // These closes end, in order, the collapse div, the container div and the nav. Body comes
        // after the nav.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddContent(14, Body);
        builder.OpenComponent<Footer>(15);
        builder.CloseComponent();
    }
}
