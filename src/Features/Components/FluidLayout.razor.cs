/*
 * Places the page body in a full-width container and a main element with no padding, nested inside
 * FrontendStructureLayout.
 */
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZenmeLin.BlazorWasm.Features.Components;

[Layout(typeof(FrontendStructureLayout))]
public partial class FluidLayout : FluxorLayout
{
    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container-fluid p-0");
        builder.OpenElement(2, "main");
        builder.AddAttribute(3, "class", "p-0");
        builder.AddContent(4, Body);
        builder.CloseElement();
        builder.CloseElement();
    }

    #endregion
}
