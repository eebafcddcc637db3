/*
 * Describes one drawer entry with its text, icon class, URL, header flag and link matching.
 */
using Microsoft.AspNetCore.Components.Routing;

namespace ZenmeLin.BlazorWasm.Features.Admin.Models;

public class DrawerItem
{
    public string? Text { get; set; }
    public string? IconClass { get; set; }
    public string? Url { get; set; }
    public bool Header { get; set; }
    /// <summary>
    /// All marks the link active only when the whole URL matches.
    /// </summary>
    public NavLinkMatch NavLinkMatch { get; set; } = NavLinkMatch.All;
}
