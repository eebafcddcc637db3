/*
 * Declares an empty ComponentBase subclass in the Subdomains namespace, together with using
 * directives for forms, routing, JS interop and UI component libraries.
 */
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ZenmeLin.BlazorWasm;
using PinguApps.BlazorComponents.Controls;
using Telerik.Blazor.Components;
using Fluxor.Blazor.Web.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Models;
using Microsoft.AspNetCore.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Subdomains
{
    /// <summary>
    /// Declares no members, so it adds nothing beyond being a component type in this namespace.
    /// </summary>
    public class _Imports : ComponentBase
    {
    }
}
