/*
 * Describes one navigation menu entry with optional nested Items; by default the link opens in the
 * same tab and is highlighted only on an exact URL match.
 */
using Microsoft.AspNetCore.Components.Routing;

namespace ZenmeLin.BlazorWasm.Features.Models
{
    public class MenuItem
    {
        public string Text { get; set; }
        public string IconClass { get; set; }
        public string Url { get; set; }
        public string Target { get; set; } = "_self";
        public NavLinkMatch NavLinkMatch { get; set; } = NavLinkMatch.All;
        public string HoverMessage { get; set; }
        public bool Disabled { get; set; }
        public bool Separator { get; set; }

        public List<MenuItem> Items { get; set; }
    }
}
