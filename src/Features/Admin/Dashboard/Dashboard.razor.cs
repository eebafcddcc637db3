/*
 * Renders the admin page at the /admin route. It sets page metadata through PageMetaData with a
 * fixed title and description, then writes a static Dashboard heading; it has no injected
 * services, parameters or state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.ApiClient;
using ZenmeLin.Common.Constants;
using Telerik.Blazor.Components;
using Fluxor;
using Nethereum.Web3;

namespace ZenmeLin.BlazorWasm.Features.Admin.Dashboard
{
    [Route("/admin")]
    public class Dashboard : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers 0 to 4 stay fixed so the renderer can match each node across
            // renders when it diffs the tree.
            builder.OpenComponent<PageMetaData>(0);
            builder.AddAttribute(1, "Title", "Admin dashboard");
            builder.AddAttribute(2, "Description", "The admin dashboard.");
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");
            builder.AddMarkupContent(4, "<h1>Dashboard</h1>");
        }
    }
}
