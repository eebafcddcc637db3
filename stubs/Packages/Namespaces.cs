// Stand-in for namespaces of Telerik UI for Blazor, PinguApps.BlazorComponents and Web3Modal that the app imports
// but takes nothing from; each holds only a marker so the using compiles.
namespace Telerik.Blazor.Components.ButtonGroup { internal static class NamespaceMarker { } }
namespace Telerik.Blazor.Components.Card { internal static class NamespaceMarker { } }
namespace PinguApps.BlazorComponents.Components { internal static class NamespaceMarker { } }
namespace PinguApps.BlazorComponents.ContentDialogService { internal static class NamespaceMarker { } }
namespace Web3Modal.Blazor { internal static class NamespaceMarker { } }
namespace Blazor.Web3Modal { internal static class NamespaceMarker { } }
