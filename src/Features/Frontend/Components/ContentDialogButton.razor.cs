/*
 * Holds the settings for a content dialog and, through OpenDialog, asks the referenced
 * ContentDialog instance to show itself.
 */
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Components;

public partial class ContentDialogButton : FluxorComponent
{
    [Parameter, EditorRequired]
    public string ContentKey { get; set; }
    [Parameter]
    public string Header { get; set; }
    [Parameter]
    public string ButtonClass { get; set; }

    /// <summary>
    /// Assigned outside this code; OpenDialog throws a NullReferenceException if it is still null.
    /// </summary>
    private ContentDialog _contentDialogRef { get; set; }
    private ContentDialog ContentDialogRef => _contentDialogRef;

    private void OpenDialog()
    {
        this.ContentDialogRef.Show();
    }
}
