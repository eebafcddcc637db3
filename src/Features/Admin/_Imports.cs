/*
 * Declares an empty component class in the Admin feature namespace.
 */
using Microsoft.AspNetCore.Components;

namespace ZenmeLin.BlazorWasm.Features.Admin
{
    public class _Imports : ComponentBase
    {
    }
}
