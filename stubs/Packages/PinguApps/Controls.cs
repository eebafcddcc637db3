// Stand-in for PinguApps.BlazorComponents: DynamicHeaderSizer, the Colour names, and PinguAppsLayout.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace PinguApps.BlazorComponents.Controls
{
    /// <summary>Renders Header as a heading of level Size (1-6).</summary>
    public class DynamicHeaderSizer : ComponentBase
    {
        [Parameter] public int Size { get; set; } = 1;
        [Parameter] public string? Header { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, $"h{Math.Clamp(Size, 1, 6)}");
            builder.AddContent(1, Header);
            builder.CloseElement();
        }
    }
}

namespace PinguApps.BlazorComponents.Extensions
{
    /// <summary>Theme colour names, as given to a notification's ThemeColor.</summary>
    public static class Colour
    {
        public const string Error = "error";
        public const string Success = "success";
    }
}

namespace PinguApps.BlazorComponents.Layouts
{
    /// <summary>The outermost layout: renders the page's Body.</summary>
    public class PinguAppsLayout : LayoutComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, Body);
    }
}
