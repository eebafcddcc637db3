/*
 * Renders the not-found page: it sets the page title and description through PageMetaData, then
 * shows one static block with the error text and a button linking to the root path.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PinguApps.BlazorComponents.Controls;

namespace ZenmeLin.BlazorWasm.Features.Components;

public partial class _404 : ComponentBase
{
    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageMetaData>(0);
        builder.AddAttribute(1, "Title", "Page not found - ZenmeLin");
        builder.AddAttribute(2, "Description", "There is no content here!");
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        // The whole body is one fixed markup string, so no part of it depends on state or
        // parameters.
        builder.AddMarkupContent(4,
            "<section class=\"py-5\"><div class=\"container text-center\">" +
            "<h1 class=\"display-4 fw-bold text-white mb-3\">Page not found</h1>\n" +
            "        <span class=\"text-white\">Error 404</span>\n" +
            "        <p class=\"mb-5 mt-3 text-white\">Sorry! We are unable to find the page you are looking for</p>\n" +
            "        <div class=\"d-flex flex-wrap justify-content-center\"><a class=\"btn btn-primary me-2 mb-2 mb-sm-0\" href=\"/\"><i class=\"fa-duotone fa-home me-2\"></i>\n" +
            "                Go back to Homepage\n" +
            "            </a></div></div></section>");
    }

    #endregion
}
