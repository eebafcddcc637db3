/*
 * Declares an empty component class in the whitelist namespace, with no members.
 */
using Microsoft.AspNetCore.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Whitelist
{
    public class _Imports : ComponentBase
    {
    }
}
