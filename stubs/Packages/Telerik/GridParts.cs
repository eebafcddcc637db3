// Stand-in for Telerik UI for Blazor: the parts a TelerikGrid is declared with (columns, command column and buttons,
// search box, export and pager settings), registered with the grid they sit in.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components
{
    internal interface IGrid
    {
        void Add(object part);
        void Remove(object part);
        string? SearchText { get; }
        Task SearchAsync(string text);
        Task ExportAsync(bool excel);
    }

    /// <summary>The row a command column cell is drawn for.</summary>
    internal sealed record GridRow(object Item);

    public abstract class GridPart : ComponentBase, IDisposable
    {
        [CascadingParameter] internal IGrid? Grid { get; set; }
        protected override void OnInitialized() => Grid?.Add(this);
        public void Dispose() => Grid?.Remove(this);
    }

    public abstract class GridColumnBase : GridPart
    {
        [Parameter] public string? Width { get; set; }
        internal virtual bool Shown => true;
        internal virtual string AlignClass => "";
        internal virtual string? SortField => null;
        internal abstract RenderFragment Header();
        internal abstract RenderFragment Cell(object row);
    }

    public class GridColumn : GridColumnBase
    {
        [Parameter] public string? Field { get; set; }
        [Parameter] public string? Title { get; set; }
        [Parameter] public string? DisplayFormat { get; set; }
        [Parameter] public ColumnTextAlign TextAlign { get; set; }
        [Parameter] public RenderFragment<object>? Template { get; set; }
        [Parameter] public RenderFragment? HeaderTemplate { get; set; }
        [Parameter] public bool Filterable { get; set; } = true;
        [Parameter] public bool Sortable { get; set; } = true;
        [Parameter] public bool Visible { get; set; } = true;

        internal override bool Shown => Visible;
        internal override string AlignClass => TextAlign switch { ColumnTextAlign.Right => "text-end", ColumnTextAlign.Center => "text-center", _ => "" };
        internal override string? SortField => Sortable ? Field : null;
        internal string HeaderText => Title ?? Field ?? "";

        internal object? Value(object row) => Theme.Field(row, Field ?? "");

        /// <summary>The field's value with DisplayFormat: a composite format ("{0:N0}") or a plain one ("#,##0.00").</summary>
        internal string Text(object row)
        {
            var value = Value(row);
            if (string.IsNullOrEmpty(DisplayFormat) || value == null) return Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";
            if (DisplayFormat.Contains("{0")) return string.Format(CultureInfo.CurrentCulture, DisplayFormat, value);
            // A format without "{0" is used as the value's own format string; Telerik takes
            // DisplayFormat only as a composite format, so there "#,##0.00" would be shown as it
            // is written.
            return value is IFormattable f ? f.ToString(DisplayFormat, CultureInfo.CurrentCulture) : value.ToString() ?? "";
        }

        internal override RenderFragment Header() => HeaderTemplate ?? (b => b.AddContent(0, HeaderText));
        internal override RenderFragment Cell(object row) => Template?.Invoke(row) ?? (b => b.AddContent(0, Text(row)));
        protected override void BuildRenderTree(RenderTreeBuilder builder) { }
    }

    public class GridCommandColumn : GridColumnBase
    {
        [Parameter] public RenderFragment<object>? ChildContent { get; set; }

        internal override RenderFragment Header() => _ => { };
        internal override RenderFragment Cell(object row) => b =>
        {
            b.OpenComponent<CascadingValue<GridRow>>(0);
            b.AddAttribute(1, "Value", new GridRow(row));
            b.AddAttribute(2, "ChildContent", ChildContent?.Invoke(row));
            b.CloseComponent();
        };
        protected override void BuildRenderTree(RenderTreeBuilder builder) { }
    }

    /// <summary>A toolbar or row button: OnClick gets the row's item; without OnClick, Command "ExcelExport"/"CsvExport" exports.</summary>
    public class GridCommandButton : ComponentBase
    {
        [CascadingParameter] internal IGrid? Grid { get; set; }
        [CascadingParameter] internal GridRow? Row { get; set; }
        [Parameter] public string? Command { get; set; }
        [Parameter] public string? Icon { get; set; }
        [Parameter] public string? ThemeColor { get; set; }
        [Parameter] public EventCallback<GridCommandEventArgs> OnClick { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }

        private async Task ClickAsync()
        {
            // Without OnClick only the two export commands act here; Telerik's built-in Add, Edit,
            // Save, Cancel and Delete commands do nothing in this stub.
            if (OnClick.HasDelegate) await OnClick.InvokeAsync(new GridCommandEventArgs { Item = Row?.Item });
            else if (Grid != null && Command is "ExcelExport" or "CsvExport") await Grid.ExportAsync(Command == "ExcelExport");
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikButton>(0);
            builder.AddAttribute(1, "Icon", Icon);
            builder.AddAttribute(2, "ThemeColor", ThemeColor);
            builder.AddAttribute(3, "Class", "me-1");
            builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClickAsync));
            builder.AddAttribute(5, "ChildContent", ChildContent);
            builder.CloseComponent();
        }
    }

    /// <summary>Searches the grid's string columns for the typed text.</summary>
    public class GridSearchBox : GridPart
    {
        /// <summary>Drawn again at each read, so a reset state clears the box.</summary>
        internal void Refresh() => StateHasChanged();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "search");
            builder.AddAttribute(2, "class", "form-control form-control-sm w-auto");
            builder.AddAttribute(3, "placeholder", "Search...");
            builder.AddAttribute(4, "value", Grid?.SearchText ?? "");
            // Every keystroke searches at once; Telerik's GridSearchBox waits for its
            // DebounceDelay before it searches.
            builder.AddAttribute(5, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Grid?.SearchAsync(e.Value?.ToString() ?? "") ?? Task.CompletedTask));
            builder.CloseElement();
        }
    }

    public abstract class GridExportBase : GridPart
    {
        [Parameter] public string? FileName { get; set; }
        [Parameter] public bool AllPages { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder) { }
    }

    public class GridExcelExport : GridExportBase { }
    public class GridCsvExport : GridExportBase { }

    public class GridPagerSettings : GridPart
    {
        /// <summary>A null entry offers all rows (page size 0).</summary>
        [Parameter] public List<int?>? PageSizes { get; set; }
        [Parameter] public PagerInputType InputType { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder) { }
    }
}
