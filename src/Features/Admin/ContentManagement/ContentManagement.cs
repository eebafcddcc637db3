/*
 * Admin page at /admin/content that lists Content records in a Telerik grid, built in code through
 * BuildRenderTree and shown only through an AccessLevelGate set to the Admin flag. The grid loads
 * each page on demand from the admin content API via GetContents, which also keeps the latest page
 * in LastOnReadResult for "Copy All". Grid layout is written to local storage under one key on
 * every state change, restored on init and removed by Reset. Creating and editing go through two
 * window host components whose ContentSaved callback reloads the grid. Paste, copy and delete use
 * the API client or the browser clipboard directly, and every outcome is reported by dispatching a
 * Notify action to the Fluxor store.
 */
using System.Linq.Expressions;
using System.Text.Json;
using Blazored.LocalStorage;
using ZenmeLin.BlazorWasm.Features.Admin.ContentManagement.Components;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.ApiClient;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using PinguApps.BlazorComponents.Controls;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Admin.ContentManagement;

[Route("/admin/content")]
public class ContentManagement : FluxorComponent
{
    [Inject] private IJSRuntime _jsRuntime { get; set; }
    [Inject] private ILocalStorageService _localStorageService { get; set; }
    [Inject] private IState<WalletState> _walletState { get; set; }
    [Inject] private IAdminContentApiClient _adminContentApiClient { get; set; }
    [Inject] private IDispatcher _dispatcher { get; set; }
    [CascadingParameter] public DialogFactory DialogFactory { get; set; }

    /// <summary>
    /// Starts at 10; the PageSizeChanged callback writes the user's choice back here, so a later
    /// re-render passes that size to the grid instead of 10.
    /// </summary>
    private int PageSize { get; set; } = 10;

    /// <summary>
    /// Handed to GridPagerSettings as the page size choices offered in the pager.
    /// </summary>
    private List<int?> PageSizes { get; set; } = new() { 5, 10, 25, 50, null }; //Null = All


    /// <summary>
    /// Filled by the component reference capture in RenderPageContent, so it stays null until the
    /// grid has rendered; RefreshGrid and ResetState depend on it.
    /// </summary>
    private TelerikGrid<Content> _gridRef { get; set; }

    private TelerikGrid<Content> GridRef => _gridRef;

    private CreateContentWindowHost _createContentWindowHostRef { get; set; }

    private CreateContentWindowHost CreateContentWindowHostRef => _createContentWindowHostRef;

    private EditContentWindowHost _editContentWindowHostRef { get; set; }

    private EditContentWindowHost EditContentWindowHostRef => _editContentWindowHostRef;

    /// <summary>
    /// Holds only the rows of the most recent successful read, meaning the current page and not the
    /// whole table; null before the first success and left unchanged when a read fails.
    /// </summary>
    private List<Content> LastOnReadResult { get; set; }

    /// <summary>
    /// The page body is passed as a RenderFragment so that AccessLevelGate, not this method,
    /// decides whether it renders for the required Admin flag.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageMetaData>(0);
        builder.AddAttribute(1, "Title", "Content Management");
        builder.AddAttribute(2, "Description", "Content management portal.");
        builder.CloseComponent();

        builder.OpenComponent<AccessLevelGate>(3);
        builder.AddAttribute(4, "RequiredFlags", AccessLevel.Admin);
        builder.AddAttribute(5, "Content", (RenderFragment)RenderPageContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Because OnRead is set, the grid holds no full data set: every paging, sorting, filtering or
    /// search change calls GetContents for just the rows it needs.
    /// </summary>
    private void RenderPageContent(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h1>Content Management</h1>\n\n");

        builder.OpenComponent<TelerikGrid<Content>>(1);
        builder.AddAttribute(2, "OnRead", EventCallback.Factory.Create<GridReadEventArgs>(this, GetContents));
        builder.AddAttribute(3, "OnStateInit", EventCallback.Factory.Create<GridStateEventArgs<Content>>(this, OnGridInit));
        builder.AddAttribute(4, "OnStateChanged", EventCallback.Factory.Create<GridStateEventArgs<Content>>(this, OnGridChanged));
        builder.AddAttribute(5, "Class", "overflow-auto");
        builder.AddAttribute(6, "FilterMode", GridFilterMode.FilterMenu);
        builder.AddAttribute(7, "Pageable", true);
        builder.AddAttribute(8, "Sortable", true);
        builder.AddAttribute(9, "Resizable", true);
        builder.AddAttribute(10, "PageSize", PageSize);
        builder.AddAttribute(11, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => PageSize = value));
        builder.AddAttribute(12, "GridToolBarTemplate", (RenderFragment)RenderToolBar);
        builder.AddAttribute(13, "GridExport", (RenderFragment)RenderExport);
        builder.AddAttribute(14, "GridSettings", (RenderFragment)RenderSettings);
        builder.AddAttribute(15, "GridColumns", (RenderFragment)RenderColumns);
        builder.AddComponentReferenceCapture(16, value => _gridRef = (TelerikGrid<Content>)value);
        builder.CloseComponent();

        builder.OpenComponent<CreateContentWindowHost>(17);
        // Both window hosts call RefreshGrid after a save, so the current page reloads with its
        // filters and sort intact.
        builder.AddAttribute(18, "ContentSaved", EventCallback.Factory.Create(this, RefreshGrid));
        builder.AddComponentReferenceCapture(19, value => _createContentWindowHostRef = (CreateContentWindowHost)value);
        builder.CloseComponent();

        builder.OpenComponent<EditContentWindowHost>(20);
        builder.AddAttribute(21, "ContentSaved", EventCallback.Factory.Create(this, RefreshGrid));
        builder.AddComponentReferenceCapture(22, value => _editContentWindowHostRef = (EditContentWindowHost)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// The two export buttons pass no click handler but a Command name, which the grid handles
    /// itself using the GridExcelExport and GridCsvExport components set up in RenderExport.
    /// </summary>
    private void RenderToolBar(RenderTreeBuilder builder)
    {
        RenderCommandButton(builder, 0, "Create", "fa-solid fa-plus", "success",
            EventCallback.Factory.Create<GridCommandEventArgs>(this, CreateContent));
        RenderCommandButton(builder, 1, "Refresh", "fa-duotone fa-arrows-rotate", "primary",
            EventCallback.Factory.Create<GridCommandEventArgs>(this, RefreshGrid));
        RenderCommandButton(builder, 2, "Copy All", "fa-duotone fa-copy", "info",
            EventCallback.Factory.Create<GridCommandEventArgs>(this, CopyAll));
        RenderCommandButton(builder, 3, "Paste", "fa-duotone fa-paste", "info",
            EventCallback.Factory.Create<GridCommandEventArgs>(this, PasteContent));
        // A default EventCallback has no delegate, so RenderCommandButton leaves OnClick off and
        // only the Command attribute drives the button.
        RenderCommandButton(builder, 4, "Export .xlsx", "fa-duotone fa-file-excel", "primary", default, "ExcelExport");
        RenderCommandButton(builder, 5, "Export .csv", "fa-duotone fa-file-csv", "primary", default, "CsvExport");
        builder.AddMarkupContent(6, "<span class=\"k-toolbar-spacer\"></span>");
        builder.OpenComponent<GridSearchBox>(7);
        builder.CloseComponent();
        RenderCommandButton(builder, 8, "Reset", "fa-duotone fa-rotate-left", "secondary",
            EventCallback.Factory.Create<GridCommandEventArgs>(this, ResetState));
    }

    private void RenderExport(RenderTreeBuilder builder)
    {
        // AllPages asks the export for every page rather than only the visible one; both exports
        // use the same base file name.
        builder.OpenComponent<GridExcelExport>(0);
        builder.AddAttribute(1, "FileName", "Content");
        builder.AddAttribute(2, "AllPages", true);
        builder.CloseComponent();

        builder.OpenComponent<GridCsvExport>(3);
        builder.AddAttribute(4, "FileName", "Content");
        builder.AddAttribute(5, "AllPages", true);
        builder.CloseComponent();
    }

    private void RenderSettings(RenderTreeBuilder builder)
    {
        builder.OpenComponent<GridPagerSettings>(0);
        builder.AddAttribute(1, "PageSizes", PageSizes);
        builder.CloseComponent();
    }

    private void RenderColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<GridColumn>(0);
        builder.AddAttribute(1, "Field", "Id");
        builder.AddAttribute(2, "Width", "70px");
        builder.AddAttribute(3, "DisplayFormat", "{0:N0}");
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(4);
        builder.AddAttribute(5, "Field", "Key");
        builder.AddAttribute(6, "Width", "200px");
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(7);
        builder.AddAttribute(8, "Field", "Value");
        // The row arrives as object and is cast to Content; if the cast fails, the
        // null-conditional renders an empty cell instead of throwing. The nested text-truncate
        // divs keep long values to a single line.
        builder.AddAttribute(9, "Template", (RenderFragment<object>)(context => valueBuilder =>
        {
            var content = context as Content;
            valueBuilder.OpenElement(0, "div");
            valueBuilder.AddAttribute(1, "class", "text-truncate");
            valueBuilder.OpenElement(2, "div");
            valueBuilder.AddAttribute(3, "class", "text-truncate");
            valueBuilder.AddContent(4, content?.Value);
            valueBuilder.CloseElement();
            valueBuilder.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<GridCommandColumn>(10);
        builder.AddAttribute(11, "Width", "393px");
        builder.AddAttribute(12, "ChildContent", (RenderFragment<object>)(context => commandBuilder =>
        {
            RenderCommandButton(commandBuilder, 0, "Edit", "fa-duotone fa-pen-to-square", "primary",
                EventCallback.Factory.Create<GridCommandEventArgs>(this, args => EditContent(args.Item as Content)));
            RenderCommandButton(commandBuilder, 1, "Copy", "fa-duotone fa-copy", "info",
                EventCallback.Factory.Create<GridCommandEventArgs>(this, args => CopyContent(args.Item as Content)));
            RenderCommandButton(commandBuilder, 2, "Delete", "fa-duotone fa-trash", "error",
                EventCallback.Factory.Create<GridCommandEventArgs>(this, args => DeleteContent(args.Item as Content)));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// OpenRegion gives each button its own sequence scope, so the fixed inner numbers 0 to 5 can
    /// repeat across buttons placed in one builder. Command and OnClick are each added only when
    /// supplied, so a button gets a handler, a grid command, or both.
    /// </summary>
    private static void RenderCommandButton(RenderTreeBuilder builder, int sequence, string text, string icon,
        string themeColor, EventCallback<GridCommandEventArgs> onClick, string command = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<GridCommandButton>(0);
        if (command != null)
        {
            builder.AddAttribute(1, "Command", command);
        }
        builder.AddAttribute(2, "Icon", icon);
        if (onClick.HasDelegate)
        {
            builder.AddAttribute(3, "OnClick", onClick);
        }
        builder.AddAttribute(4, "ThemeColor", themeColor);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The grid's request (page, sort, filters) goes to the API unchanged; Total is the full count
    /// the API reports, which the pager uses, while Data is only the current page.
    /// </summary>
    private async Task GetContents(GridReadEventArgs args)
    {
        var result = await _adminContentApiClient.GetPagedContents(args.Request);
        if (result.Success)
        {
            LastOnReadResult = result.Result.Results;
            args.Data = result.Result.Results;
            args.Total = result.Result.Count;
        }
        else
        {
            // On failure args.Data is left unset and LastOnReadResult keeps the previous page.
            _dispatcher.Dispatch(new Notify("error", $"Error getting contents: {result.ErrorMessage}"));
        }
    }

    private async Task OnGridInit(GridStateEventArgs<Content> args)
    {
        // Uses the same key that OnGridChanged writes and ResetState removes; when nothing is
        // stored, the grid keeps its defaults.
        var state = await _localStorageService.GetItemAsync<GridState<Content>>("ContentManagementGridState");
        if (state != null)
        {
            args.GridState = state;
        }
    }

    private async Task OnGridChanged(GridStateEventArgs<Content> args)
    {
        await _localStorageService.SetItemAsync("ContentManagementGridState", args.GridState);
    }

    private void CreateContent()
    {
        // A new, empty Content is handed to the create window as the starting record.
        CreateContentWindowHostRef.ShowWindow(new Content());
    }

    private async Task RefreshGrid()
    {
        // Applying the grid's own current state again makes it raise OnRead, which reloads the
        // data without changing page, sort or filters.
        await GridRef.SetStateAsync(GridRef.GetState());
    }

    private async Task CopyAll()
    {
        // Copies only the currently loaded page, serialized as a JSON array, which is the form
        // that the list branch of PasteContent reads back.
        if (LastOnReadResult != null && LastOnReadResult.Count > 0)
        {
            var parsed = JsonSerializer.Serialize(LastOnReadResult);
            await _jsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", parsed);
            _dispatcher.Dispatch(new Notify("success", "Copied content to clipboard."));
        }
        else
        {
            _dispatcher.Dispatch(new Notify("error", $"There are no contents to copy."));
        }
    }

    private async Task PasteContent()
    {
        // The clipboard text is read outside the try blocks, so only JsonException from parsing is
        // caught below. A single object is tried first; a JSON array fails that parse and falls
        // through to the list attempt. For example, "[{...},{...}]" throws on the Content parse,
        // then yields a list of two that goes to AddOrUpdateContents.
        var json = await _jsRuntime.InvokeAsync<string>("navigator.clipboard.readText");
        try
        {
            var content = JsonSerializer.Deserialize<Content>(json);
            if (content != null)
            {
                var result = await _adminContentApiClient.AddOrUpdateContent(content);
                if (result.Success)
                {
                    await RefreshGrid();
                    _dispatcher.Dispatch(new Notify("success", $"Pasted content."));
                    // After the server accepts the record it is also added to the store under its
                    // Key, so state held in the store matches what was saved.
                    _dispatcher.Dispatch(new AddContent(content.Key, content));
                }
                else
                    _dispatcher.Dispatch(new Notify("error", $"Error pasting content: {result.ErrorMessage}"));
                // Returns after both success and an API failure, so a rejected single item never
                // falls through to the list attempt or the parse warning.
                return;
            }
        }
        catch (JsonException)
        {
        }
        try
        {
            var contents = JsonSerializer.Deserialize<List<Content>>(json);
            if (contents != null && contents.Count > 0)
            {
                var result = await _adminContentApiClient.AddOrUpdateContents(contents);
                if (result.Success)
                {
                    await RefreshGrid();
                    _dispatcher.Dispatch(new Notify("success", $"Pasted contents."));
                    // The whole pasted list is added to the store only after the server accepts
                    // it.
                    _dispatcher.Dispatch(new AddContents(contents));
                }
                else
                    _dispatcher.Dispatch(new Notify("error", $"Error pasting contents: {result.ErrorMessage}"));
                return;
            }
        }
        catch (JsonException)
        {

        }
        // Reached when neither parse gives a usable result, whether from a JsonException, a null
        // result or an empty list.
        _dispatcher.Dispatch(new Notify("warning", $"Unable to parse Content(s)."));
    }

    private async Task ResetState()
    {
        // The stored layout is removed first, then the grid is reset to its default state.
        await _localStorageService.RemoveItemAsync("ContentManagementGridState");
        await GridRef.SetStateAsync(null);
    }

    private void EditContent(Content content)
    {
        if (content != null)
        {
            // The row object from the grid is passed directly to the edit window.
            EditContentWindowHostRef.ShowWindow(content);
        }
        else
        {
            _dispatcher.Dispatch(new Notify("error", "Content you want to edit cannot be null."));
        }
    }

    private async Task CopyContent(Content content)
    {
        if (content != null)
        {
            // A single object is serialized, matching the first, single-item branch of
            // PasteContent.
            var parsed = JsonSerializer.Serialize(content);
            await _jsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", parsed);
            _dispatcher.Dispatch(new Notify("success", "Copied content to clipboard."));
        }
        else
        {
            _dispatcher.Dispatch(new Notify("error", "Content you want to copy cannot be null."));
        }
    }

    private async Task DeleteContent(Content content)
    {
        if (content != null)
        {
            // Uses the cascaded DialogFactory; if the user declines, nothing is sent and no
            // notification appears.
            if (await DialogFactory.ConfirmAsync($"Are you sure you want to delete this piece of content?",
                    "Delete Content?"))
            {
                // Deletion goes by Id only, and the grid reloads only when the server reports
                // success.
                var result = await _adminContentApiClient.DeleteContent(content.Id);
                if (result.Success)
                {
                    _dispatcher.Dispatch(new Notify("success", "Content removed."));
                    await RefreshGrid();
                }
                else
                {
                    _dispatcher.Dispatch(new Notify("error", $"Error removing content: {result.ErrorMessage}"));
                }
            }
        }
        else
        {
            _dispatcher.Dispatch(new Notify("error", "Content you want to delete cannot be null."));
        }
    }
}
