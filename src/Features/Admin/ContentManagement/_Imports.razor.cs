/*
 * Component with an empty render tree; rendering it produces no output at all.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZenmeLin.BlazorWasm.Features.Admin.ContentManagement;

public class _Imports : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
    }
}
