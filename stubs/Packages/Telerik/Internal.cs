// Stand-in for Telerik UI for Blazor: shared helpers of the stand-in components (theme colours, input base, deferred rendering).
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components
{
    internal static class Theme
    {
        /// <summary>Telerik theme colour name to the Bootstrap colour name.</summary>
        public static string Bs(string? color) => color switch
        {
            null or "" or "base" => "secondary",
            "error" => "danger",
            "tertiary" => "info",
            "inverse" => "dark",
            _ => color,
        };

        public static string Button(string? color, string? fillMode) => fillMode switch
        {
            "outline" => "btn-outline-" + Bs(color),
            "flat" or "link" => "btn-link link-" + Bs(color),
            _ => "btn-" + Bs(color),
        };

        /// <summary>The named property of an item, or the item itself when no field is named.</summary>
        public static object? Field(object? item, string? field)
            => field == null ? item : item?.GetType().GetProperty(field)?.GetValue(item);

        public static string? Style(string? width, string? height = null)
        {
            var s = (string.IsNullOrEmpty(width) ? "" : $"width:{width};") + (string.IsNullOrEmpty(height) ? "" : $"height:{height};");
            return s == "" ? null : s;
        }
    }

    /// <summary>Two-way bound editor taking part in the surrounding EditContext's validation.</summary>
    public abstract class TelerikInputBase<TValue> : ComponentBase
    {
        [CascadingParameter] protected EditContext? EditContext { get; set; }
        [Parameter] public TValue Value { get; set; } = default!;
        [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
        [Parameter] public Expression<Func<TValue>>? ValueExpression { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public string? Id { get; set; }
        [Parameter] public string? Class { get; set; }

        protected async Task SetValueAsync(TValue value)
        {
            Value = value;
            await ValueChanged.InvokeAsync(value);
            if (EditContext != null && ValueExpression != null)
                EditContext.NotifyFieldChanged(FieldIdentifier.Create(ValueExpression));
        }

        /// <summary>"is-invalid" while the bound field has validation messages.</summary>
        protected string InvalidClass => EditContext != null && ValueExpression != null
            && EditContext.GetValidationMessages(FieldIdentifier.Create(ValueExpression)).Any() ? "is-invalid" : "";
    }
}

namespace StubPackages
{
    /// <summary>Renders its content after the parent's other children got their parameters,
    /// so content that lists registered children (columns, steps) sees their current values.</summary>
    public sealed class Deferred : ComponentBase
    {
        [Parameter] public RenderFragment? ChildContent { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
    }
}
