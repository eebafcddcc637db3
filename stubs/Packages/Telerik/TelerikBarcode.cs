// Stand-in for Telerik UI for Blazor: TelerikBarcode, the value drawn as an SVG image by ZXing.Net.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

namespace Telerik.Blazor.Components
{
    public class TelerikBarcode : ComponentBase
    {
        [Parameter] public string? Value { get; set; }
        [Parameter] public BarcodeType Type { get; set; }
        /// <summary>UPC-A always carries its check digit.</summary>
        [Parameter] public bool Checksum { get; set; }
        [Parameter] public string? Width { get; set; }
        [Parameter] public string? Height { get; set; }

        // UPC-A encodes 11 digits and its check digit: a shorter number is padded with leading zeros.
        protected override void BuildRenderTree(RenderTreeBuilder builder)
            => ZxingImage.Render(builder, BarcodeFormat.UPC_A, (Value ?? "").PadLeft(11, '0'), Width, Height, null, null);
    }

    /// <summary>An img whose source is the SVG ZXing.Net draws of the value, in the given colours (CSS hex or "transparent").</summary>
    internal static class ZxingImage
    {
        public static void Render(RenderTreeBuilder builder, BarcodeFormat format, string value, string? width, string? height, string? color, string? background)
        {
            var writer = new BarcodeWriterSvg
            {
                Format = format,
                Options = new EncodingOptions { Width = Pixels(width, 300), Height = Pixels(height, 130) },
                Renderer = new SvgRenderer { Foreground = Parse(color, SvgRenderer.Color.Black), Background = Parse(background, SvgRenderer.Color.White) },
            };
            var svg = writer.Write(value).Content;
            builder.OpenElement(0, "img");
            builder.AddAttribute(1, "src", "data:image/svg+xml;base64," + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(svg)));
            builder.AddAttribute(2, "alt", value);
            builder.AddAttribute(3, "style", Theme.Style(width, height));
            builder.CloseElement();
        }

        private static int Pixels(string? size, int fallback)
            => int.TryParse(size?.Replace("px", ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out var px) ? px : fallback;

        private static SvgRenderer.Color Parse(string? css, SvgRenderer.Color fallback) => css switch
        {
            null or "" => fallback,
            "transparent" => new SvgRenderer.Color(0, 255, 255, 255),
            _ => new SvgRenderer.Color(unchecked((int)0xFF000000) | int.Parse(css.TrimStart('#'), NumberStyles.HexNumber)),
        };
    }
}
