// Stand-in for Telerik UI for Blazor: the small layout pieces (loader, skeleton, card parts, stack layout, toolbar,
// floating label, validation message, animation container) as plain Bootstrap markup.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components
{
    /// <summary>A div with a class around child content: the base of the card parts and similar wrappers.</summary>
    public abstract class DivWrapper : ComponentBase
    {
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public string? Class { get; set; }
        protected abstract string BaseClass { get; }
        protected virtual string? Style => null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", $"{BaseClass} {Class}".Trim());
            builder.AddAttribute(2, "style", Style);
            builder.AddContent(3, ChildContent);
            builder.CloseElement();
        }
    }

    public class TelerikCard : DivWrapper { protected override string BaseClass => "card"; }
    public class CardHeader : DivWrapper { protected override string BaseClass => "card-header"; }
    public class CardTitle : DivWrapper { protected override string BaseClass => "card-title mb-0"; }
    public class CardBody : DivWrapper { protected override string BaseClass => "card-body"; }
    public class CardActions : DivWrapper { protected override string BaseClass => "card-footer d-flex"; }
    public class TelerikToolBar : DivWrapper { protected override string BaseClass => "d-flex flex-wrap align-items-center gap-2 mb-2"; }
    public class ToolBarTemplateItem : DivWrapper { protected override string BaseClass => "d-flex align-items-center"; }

    public class CardSeparator : ComponentBase
    {
        [Parameter] public string? Class { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "hr");
            builder.AddAttribute(1, "class", Class);
            builder.CloseElement();
        }
    }

    public class ToolBarSpacer : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "flex-grow-1");
            builder.CloseElement();
        }
    }

    public class ToolBarButton : ComponentBase
    {
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public string? Icon { get; set; }
        [Parameter] public string? ThemeColor { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikButton>(0);
            builder.AddAttribute(1, "Icon", Icon);
            builder.AddAttribute(2, "ThemeColor", ThemeColor);
            builder.AddAttribute(3, "OnClick", OnClick);
            builder.AddAttribute(4, "ChildContent", ChildContent);
            builder.CloseComponent();
        }
    }

    public class TelerikStackLayout : DivWrapper
    {
        [Parameter] public StackLayoutOrientation Orientation { get; set; }
        [Parameter] public string? Spacing { get; set; }
        protected override string BaseClass => Orientation == StackLayoutOrientation.Vertical ? "d-flex flex-column" : "d-flex flex-row";
        protected override string? Style => string.IsNullOrEmpty(Spacing) ? null : $"gap:{Spacing}";
    }

    public class TelerikFloatingLabel : ComponentBase
    {
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public string? Text { get; set; }
        [Parameter] public string? Class { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", $"d-flex flex-column mb-2 {Class}".Trim());
            // The label always sits above the child content; Telerik's floating label rests inside
            // an empty, unfocused input and moves up on focus or once the input has a value.
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "form-label");
            builder.AddContent(4, Text);
            builder.CloseElement();
            builder.AddContent(5, ChildContent);
            builder.CloseElement();
        }
    }

    public class TelerikValidationMessage<TValue> : ComponentBase
    {
        [Parameter] public Expression<Func<TValue>>? For { get; set; }
        [Parameter] public string? Class { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ValidationMessage<TValue>>(0);
            builder.AddAttribute(1, "For", For);
            builder.AddAttribute(2, "class", $"text-danger small {Class}".Trim());
            builder.CloseComponent();
        }
    }

    public class TelerikLoader : ComponentBase
    {
        [Parameter] public string? Size { get; set; }
        [Parameter] public string? ThemeColor { get; set; }
        [Parameter] public LoaderType Type { get; set; }
        [Parameter] public string? Class { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Only Pulsing changes the look: Telerik's InfiniteSpinner and ConvergingSpinner both
            // draw as the same Bootstrap spinner here, and any Size but "sm", "lg" included, gives
            // the default size.
            var kind = Type == LoaderType.Pulsing ? "spinner-grow" : "spinner-border";
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", $"{kind} {(Size == "sm" ? kind + "-sm" : "")} text-{Theme.Bs(ThemeColor)} {Class}");
            builder.AddAttribute(2, "role", "status");
            builder.CloseElement();
        }
    }

    /// <summary>An overlay with a loader over the nearest positioned parent, shown while Visible.</summary>
    public class TelerikLoaderContainer : ComponentBase
    {
        [Parameter] public bool Visible { get; set; } = true;
        [Parameter] public LoaderType LoaderType { get; set; }
        [Parameter] public LoaderPosition LoaderPosition { get; set; }
        [Parameter] public string? Size { get; set; }
        [Parameter] public string? Text { get; set; }
        [Parameter] public string? ThemeColor { get; set; }
        [Parameter] public string? OverlayThemeColor { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!Visible) return;
            // LoaderPosition is never read, so the loader always stands above the text, and a null
            // Text shows nothing where Telerik shows its default loading text.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", $"position-absolute top-0 start-0 w-100 h-100 z-3 d-flex flex-column align-items-center justify-content-start pt-5 bg-{Theme.Bs(OverlayThemeColor ?? "light")} bg-opacity-50");
            builder.OpenComponent<TelerikLoader>(2);
            builder.AddAttribute(3, "Type", LoaderType);
            builder.AddAttribute(4, "Size", Size);
            builder.AddAttribute(5, "ThemeColor", ThemeColor);
            builder.CloseComponent();
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", $"text-{Theme.Bs(ThemeColor)} mt-2");
            builder.AddContent(8, Text);
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    public class TelerikSkeleton : ComponentBase
    {
        [Parameter] public string? Width { get; set; }
        [Parameter] public string? Height { get; set; }
        [Parameter] public string? Class { get; set; }
        [Parameter] public SkeletonAnimationType AnimationType { get; set; }
        [Parameter] public SkeletonShapeType ShapeType { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var shape = ShapeType switch { SkeletonShapeType.Circle => "rounded-circle", SkeletonShapeType.Rectangle => "", _ => "rounded" };
            builder.OpenElement(0, "span");
            // Wave gives no animation here, unlike Telerik, which runs a wave across the shape.
            builder.AddAttribute(1, "class", $"{(AnimationType == SkeletonAnimationType.Pulse ? "placeholder-glow" : "")} d-block {Class}");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", $"placeholder d-block {shape}");
            builder.AddAttribute(4, "style", Theme.Style(Width ?? "100%", Height));
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>Child content hidden until ShowAsync; HideAsync hides it again.</summary>
    public class TelerikAnimationContainer : ComponentBase
    {
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public int AnimationDuration { get; set; }
        [Parameter] public AnimationType AnimationType { get; set; }
        [Parameter] public string? ParentInlineStyle { get; set; }
        private bool _shown;

        /// <summary>
        /// Showing and hiding take effect at once: AnimationDuration and AnimationType are never
        /// read, unlike Telerik, which animates the content in and out.
        /// </summary>
        public Task ShowAsync() { _shown = true; StateHasChanged(); return Task.CompletedTask; }
        public Task HideAsync() { _shown = false; StateHasChanged(); return Task.CompletedTask; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", ParentInlineStyle);
            if (_shown) builder.AddContent(2, ChildContent);
            builder.CloseElement();
        }
    }
}
