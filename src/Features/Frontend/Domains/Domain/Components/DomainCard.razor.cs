/*
 * Declares the parameters of a card component whose markup does the rendering: child content,
 * header and dialog text, and CSS class names for its parts. Only the container and background
 * classes have defaults, "col" and "bg-dark". Every other parameter stays null unless a parent
 * sets it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Components
{
    public partial class DomainCard : ComponentBase
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public string DialogContentKey { get; set; }

        [Parameter]
        public string DialogContentHeader { get; set; }

        [Parameter]
        public string Header { get; set; }

        [Parameter]
        public string ChildContainerClass { get; set; }

        [Parameter]
        public string HeaderClass { get; set; }

        [Parameter]
        public string ContainerClass { get; set; } = "col";

        [Parameter]
        public string BackgroundClass { get; set; } = "bg-dark";

        [Parameter]
        public string CardClass { get; set; }
    }
}
