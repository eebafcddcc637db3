/*
 * Renders the site's landing page at "/". It sets the page title and description through
 * PageMetaData, shows a heading, shows the stored content entry keyed "HomeIntro" through
 * ContentSkeleton, and ends with three links: browse domains, wrap a domain, and claim a
 * subdomain. It has no parameters or state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PinguApps.BlazorComponents.Controls;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Home;

/// <summary>
/// The landing page the logo, the 404 page and the access gate link to: the site's welcome text from the
/// content store and the ways in.
/// </summary>
[Route("/")]
public class Home : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageMetaData>(0);
        builder.AddAttribute(1, "Title", "ZenmeLin");
        builder.AddAttribute(2, "Description", "Mint subdomains of wrapped Ethereum names, wrap your own ENS domain, or claim a subdomain with an NFT you hold.");
        builder.CloseComponent();
        builder.OpenElement(3, "section");
        builder.AddAttribute(4, "class", "container py-5 text-center");
        builder.AddMarkupContent(5, "<h1 class=\"display-4 fw-bold\">ZenmeLin</h1>");
        builder.OpenComponent<ContentSkeleton>(6);
        builder.AddAttribute(7, "Key", "HomeIntro");
        builder.AddAttribute(8, "Quantity", 2);
        builder.CloseComponent();
        // These are plain anchors in static markup. Blazor's router handles clicks on these in-app
        // hrefs as client-side navigation.
        builder.AddMarkupContent(9,
            "<div class=\"d-flex flex-wrap justify-content-center gap-2 mt-4\">" +
            "<a class=\"btn btn-primary\" href=\"/domains\">Browse Domains</a>" +
            "<a class=\"btn btn-outline-light\" href=\"/wrap\">Wrap Domain</a>" +
            "<a class=\"btn btn-outline-light\" href=\"/linked/claim\">Claim Subdomain</a></div>");
        builder.CloseElement();
    }
}
