// Stand-in for Telerik UI for Blazor: TelerikQRCode, the value drawn as an SVG image by ZXing.Net.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ZXing;

namespace Telerik.Blazor.Components
{
    public class TelerikQRCode : ComponentBase
    {
        [Parameter] public string? Value { get; set; }
        [Parameter] public string? Width { get; set; }
        [Parameter] public string? Height { get; set; }
        [Parameter] public string? Color { get; set; }
        [Parameter] public string? Background { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
            => ZxingImage.Render(builder, BarcodeFormat.QR_CODE, Value ?? "", Width, Height, Color, Background);
    }
}
