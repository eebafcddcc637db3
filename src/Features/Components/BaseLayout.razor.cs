/*
 * Wraps every page body in a shared layout with a hidden div that carries the assembly version and
 * host environment, a Telerik notification area at the bottom right and a confetti controller.
 * Notify actions dispatched anywhere are passed to the notification component through a reference
 * captured at render time. Configuration of the Web3 modal waits until after the first render,
 * when the page exists in the browser.
 */
using Blazored.LocalStorage;
using Blazor_Web3Modal;
using ZenmeLin.Web3Lib;
using Fluxor.Blazor.Web.Components;
using ZenmeLin.BlazorWasm.Features.Stores;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using PinguApps.BlazorComponents.Layouts;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;

namespace ZenmeLin.BlazorWasm.Features.Components;

[Layout(typeof(PinguAppsLayout))]
public partial class BaseLayout : FluxorLayout
{
    #region Fields

    TelerikNotification? _notificationRef;

    #endregion

    #region Injections

    [Inject]
    IWeb3ModalInterop _web3ModalInterop { get; set; }

    [Inject]
    IWebAssemblyHostEnvironment _hostEnv { get; set; }
    #endregion

    #region Properties

    TelerikNotification NotificationRef => _notificationRef;

    #endregion

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The div has no content; the version of the running assembly and the environment name can
        // be read from its data attributes.
        builder.AddAttribute(1, "data-version", Assembly.GetExecutingAssembly().GetName().Version);
        builder.AddAttribute(2, "data-environment", _hostEnv.Environment);
        builder.CloseElement();
        builder.AddMarkupContent(3, "\n\n");
        builder.AddContent(4, Body);
        builder.AddMarkupContent(5, "\n\n");
        builder.OpenComponent<TelerikNotification>(6);
        builder.AddAttribute(7, "HorizontalPosition", NotificationHorizontalPosition.Right);
        builder.AddAttribute(8, "VerticalPosition", NotificationVerticalPosition.Bottom);
        builder.AddAttribute(9, "AnimationType", AnimationType.ZoomOut);
        // The reference is set once the notification component has been rendered, and
        // ShowNotification relies on it.
        builder.AddComponentReferenceCapture(10, value => _notificationRef = (TelerikNotification)value);
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\n\n");
        builder.OpenComponent<ConfettiController>(12);
        builder.CloseComponent();
    }

    #endregion

    #region Events/Actions

    protected override void OnInitialized()
    {
        base.OnInitialized();
        // Each Notify action goes to ShowNotification for as long as this layout exists.
        SubscribeToAction<Notify>(ShowNotification);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender)
        {
            // This runs only on the first render, so the modal is set up once for each layout
            // instance and not again on later renders.
            await _web3ModalInterop.Configure();
        }
    }

    #endregion

    #region Methods
    void ShowNotification(Notify action)
        => NotificationRef.Show(action);

    #endregion
}
