/*
 * Shows one piece of content from the UI state's content cache, found by Key, and shows Telerik
 * skeleton placeholders until it arrives. When parameters are set and the key is not cached, it
 * asks the inherited retriever to fetch it. The content is read from the injected UI state each
 * time the component renders.
 */
using ZenmeLin.Common.Models.Database;
using ZenmeLin.BlazorWasm.Features.Stores;
using Fluxor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Components;

public partial class ContentSkeleton : ContentRetrieverBase
{
    #region Parameters

    [Parameter]
    [EditorRequired]
    public string Key { get; set; }

    [Parameter]
    public SkeletonAnimationType AnimationType { get; set; } = SkeletonAnimationType.Pulse;

    [Parameter]
    public SkeletonShapeType ShapeType { get; set; }

    [Parameter]
    public string Width { get; set; } = "100%";

    [Parameter]
    public string Height { get; set; } = "100%";

    [Parameter]
    public string Class { get; set; }

    [Parameter]
    public int Quantity { get; set; } = 1;

    #endregion

    #region Properties

    Content Content
    {
        get
        {
            // The check is made first so that a missing key returns null instead of throwing, and
            // null is what selects the skeleton branch.
            if (!_uiState.Value.ContentCache.ContainsKey(Key))
                return null;
            else
                return _uiState.Value.ContentCache[Key];
        }
    }

    string ActualHeight
    {
        get
        {
            // With the Pulse animation the height is passed as an empty string, so Height is used
            // only by other animation types.
            if (AnimationType == SkeletonAnimationType.Pulse)
                return "";
            else
                return Height;
        }
    }

    #endregion

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column");
        builder.AddAttribute(2, "data-content-key", Key);

        if (Content is null)
        {
            // Draws Quantity skeletons in a column. With zero or a negative value, only the empty
            // outer div is rendered.
            for (var i = 0; i < Quantity; i++)
            {
                builder.OpenComponent<TelerikSkeleton>(3);
                builder.AddAttribute(4, "AnimationType", AnimationType);
                builder.AddAttribute(5, "ShapeType", ShapeType);
                builder.AddAttribute(6, "Class", Class);
                builder.AddAttribute(7, "Width", Width);
                builder.AddAttribute(8, "Height", ActualHeight);
                builder.CloseComponent();
            }
        }
        else
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", Class);
            // The cached content's MarkupString is added without escaping and wrapped in a div
            // that carries Class.
            builder.AddContent(11, Content.MarkupString);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    #endregion

    #region Events/Actions

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();

        // The request is made only while the key is missing, so later parameter sets for cached
        // content do not fetch again.
        if (Content is null)
            await RequestContent(Key);
    }

    #endregion

    #region Injections

    [Inject]
    IState<UIState> _uiState { get; set; }

    #endregion
}
