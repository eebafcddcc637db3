// Stand-in for Telerik UI for Blazor: PanelBarBinding, the header and content templates of a TelerikPanelBar.
using Microsoft.AspNetCore.Components;

namespace Telerik.Blazor.Components
{
    public class PanelBarBinding : ComponentBase
    {
        [CascadingParameter] private TelerikPanelBar? PanelBar { get; set; }
        [Parameter] public RenderFragment<object>? HeaderTemplate { get; set; }
        [Parameter] public RenderFragment<object>? ContentTemplate { get; set; }

        protected override void OnParametersSet()
        {
            if (PanelBar != null) PanelBar.Binding = this;
        }
    }
}
