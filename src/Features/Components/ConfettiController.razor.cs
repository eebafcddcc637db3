/*
 * Shows a Blafettis component pinned to the bottom centre of the viewport and fires it whenever a
 * Confetti action is dispatched through Fluxor. The component reference is captured at render
 * time, and the action handler calls RaiseConfetti on it.
 */
using System.Threading.Tasks;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZenmeLin.BlazorWasm.Features.Components;

public partial class ConfettiController : FluxorComponent
{

    #region Properties

    private BlafettisLib.Blafettis? _blafettisRef;

    private BlafettisLib.Blafettis BlafettisRef => _blafettisRef;

    #endregion

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "position-fixed bottom-0 start-50 translate-middle-x");
        builder.OpenComponent<BlafettisLib.Blafettis>(2);
        // These fixed settings control every burst; changing them affects every dispatch of
        // Confetti.
        builder.AddAttribute(3, "elementCount", 150);
        builder.AddAttribute(4, "spread", 85d);
        builder.AddAttribute(5, "duration", 5000L);
        builder.AddAttribute(6, "stagger", 1d);
        builder.AddAttribute(7, "startVelocity", 60d);
        builder.AddComponentReferenceCapture(8, value => _blafettisRef = (BlafettisLib.Blafettis)value);
        builder.CloseComponent();
        builder.CloseElement();
    }

    #endregion

    #region Events/Actions

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        
        // The action's own data is not read; its arrival alone triggers the burst.
        SubscribeToAction(
            (Confetti action) =>
            {
                OnConfetti();
            });
    }

    #endregion

    #region Methods

    private void OnConfetti()
    {
        BlafettisRef.RaiseConfetti();
    }

    #endregion
}
