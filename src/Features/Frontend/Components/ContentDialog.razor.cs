/*
 * A dialog that starts hidden and becomes visible when code calls Show.
 */
using Microsoft.AspNetCore.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Components;

public partial class ContentDialog
{
    [Parameter, EditorRequired]
    public string ContentKey { get; set; }
    [Parameter]
    public string Header { get; set; }

    public bool Visible { get; set; } = false;

    public void Show()
    {
        this.Visible = true;
        // Show is called from outside rendering, so a re-render is requested explicitly.
        this.StateHasChanged();
    }
}
