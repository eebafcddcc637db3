// Stand-in for Telerik UI for Blazor: the enums, models and event arguments the app's code names.
using System.Collections;
using Telerik.DataSource;

namespace Telerik.Blazor
{
    public enum ButtonType { Button, Submit, Reset }
    public enum EditorEditMode { Div, Iframe }
    /// <summary>
    /// Only None and Incell here; Telerik's GridEditMode also has Inline and Popup.
    /// </summary>
    public enum GridEditMode { None, Incell }
    public enum GridFilterMode { None, FilterMenu }
    public enum PagerInputType { Buttons, Input }
    public enum ColumnTextAlign { Left, Right, Center }
    public enum AnimationType { None, ZoomOut }
    public enum SkeletonAnimationType { None, Pulse }
    public enum SkeletonShapeType { Text, Circle, Rectangle }
    public enum TooltipPosition { Top, Bottom }
    public enum TooltipShowEvent { Hover }
    public enum NotificationHorizontalPosition { Right, Center }
    public enum NotificationVerticalPosition { Bottom, Top }
    public enum FormEditorType { Default, Switch }
    public enum DialogButtonsLayout { End }
    public enum PanelBarExpandMode { Single, Multiple }
    public enum StackLayoutOrientation { Horizontal, Vertical }

    public static class ThemeConstants
    {
        public static class Button
        {
            public static class ThemeColor
            {
                public const string Error = "error";
                public const string Success = "success";
            }
        }
    }
}

namespace Telerik.Blazor.Components
{
    public enum LoaderType { ConvergingSpinner, InfiniteSpinner, Pulsing }
    public enum LoaderPosition { Top }

    public class NotificationModel
    {
        public string Text { get; set; } = "";
        public string? ThemeColor { get; set; }
        public string? Icon { get; set; }
        public bool ShowIcon { get; set; } = true;
        public bool Closable { get; set; } = true;
        /// <summary>Milliseconds until the message closes; 0 keeps it until closed.</summary>
        public int CloseAfter { get; set; } = 5000;
    }

    public class GridReadEventArgs
    {
        public GridReadEventArgs(DataSourceRequest request) => Request = request;
        public DataSourceRequest Request { get; }
        public IEnumerable? Data { get; set; }
        public int Total { get; set; }
    }

    /// <summary>What a grid keeps between visits: page, page size, sorts and the search box text.</summary>
    public class GridState<TItem>
    {
        public int? Page { get; set; }
        public int? PageSize { get; set; }
        public List<SortDescriptor>? SortDescriptors { get; set; }
        public string? SearchText { get; set; }
    }

    public class GridStateEventArgs<TItem>
    {
        public GridState<TItem> GridState { get; set; } = new();
    }

    public class GridCommandEventArgs
    {
        public object? Item { get; set; }
    }

    public class WizardStepChangeEventArgs
    {
        public bool IsCancelled { get; set; }
    }

    public class FileSelectFileInfo
    {
        public bool InvalidExtension { get; set; }
        public Stream Stream { get; set; } = Stream.Null;
    }

    public class FileSelectEventArgs
    {
        public List<FileSelectFileInfo> Files { get; set; } = new();
    }

    public class TooltipTemplateContext
    {
        /// <summary>The target's data-* attributes, keyed without the "data-" prefix.</summary>
        public Dictionary<string, string> DataAttributes { get; set; } = new();
    }

    /// <summary>Cascaded by TelerikRootComponent; asks the user through the root's dialog.</summary>
    public class DialogFactory
    {
        /// <summary>
        /// Offers only ConfirmAsync, where Telerik's DialogFactory also has AlertAsync and
        /// PromptAsync.
        /// </summary>
        private readonly TelerikRootComponent _root;
        internal DialogFactory(TelerikRootComponent root) => _root = root;

        public Task<bool> ConfirmAsync(string text, string? title = null) => _root.AskAsync(text, title ?? "Confirm");
    }
}

namespace Telerik.Blazor.Components.Editor
{
    public static class EditorToolSets
    {
        /// <summary>
        /// A string array here, where Telerik's EditorToolSets.All is a list of editor tool
        /// objects.
        /// </summary>
        public static readonly string[] All = { "all" };
    }
}
