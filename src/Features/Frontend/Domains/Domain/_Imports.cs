#pragma warning disable 1591

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Net.Http;
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.AspNetCore.Components.Forms;
    using global::Microsoft.AspNetCore.Components.Routing;
    using global::Microsoft.AspNetCore.Components.Web;
    using global::Microsoft.JSInterop;
    /// <summary>
    /// Gives every component in this namespace the same framework usings; the class itself renders
    /// nothing, so the empty render tree is intended.
    /// </summary>
    public class _Imports : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
        }
    }
}
#pragma warning restore 1591
