/*
 * Shows a paged table of top level domains at /domains, with rows loaded from the API client one
 * page at a time. When the grid needs data it calls GetTlds with its current request; GetTlds
 * fetches a page, and TransformPagedTopLevelDomains then looks up display names for the owner
 * addresses and wraps each row in TopLevelDomainExt. BuildRenderTree builds the markup by hand and
 * hands the toolbar, export, pager settings and columns to separate fragment methods. Column
 * widths, column visibility and toolbar content follow the shared media query state, which
 * FluxorComponent re-renders on. The grid reference captured at render lets the toolbar buttons
 * reload or reset the grid.
 */
using ZenmeLin.BlazorWasm.Features.Frontend.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Domains.Models;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Common;
using ZenmeLin.Web3Lib;
using Fluxor.Blazor.Web.Components;
using Fluxor;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using PinguApps.BlazorComponents.Controls;
using PinguApps.BlazorComponents.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telerik.Blazor.Components;
using Telerik.Blazor;
using ZenmeLin.ApiClient;
using ZenmeLin.Common.Models.Api;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains
{
    [Route("/domains")]
    public class Domains : FluxorComponent
    {
        #region Variables
        /// <summary>
        /// Attribute name written onto every element built here, so the page's scoped CSS selectors
        /// match them; changing it breaks the link to those styles.
        /// </summary>
        private const string CssScope = "b-c1fy957v5i";

        /// <summary>
        /// Set by the reference capture in BuildRenderTree and null until the grid has rendered
        /// once; RefreshGrid and ResetState rely on the buttons that call them living inside the
        /// grid.
        /// </summary>
        TelerikGrid<TopLevelDomainExt>? _gridRef;

        TelerikGrid<TopLevelDomainExt>? GridRef => _gridRef;

        [Inject]
        IEthChainConfig _ethChainConfig { get; set; } = default!;

        [Inject]
        IDispatcher _dispatcher { get; set; } = default!;

        [Inject]
        IApiClient _apiClient { get; set; } = default!;

        /// <summary>
        /// Breakpoint flags from this state decide widths, visible columns, toolbar buttons and
        /// pager style; FluxorComponent re-renders the page when the state changes.
        /// </summary>
        [Inject]
        private IState<MediaQueryState> _mediaQueryState { get; set; } = default!;

        /// <summary>
        /// Bound to the loader overlay's Visible; GetTlds sets it around each fetch.
        /// </summary>
        private bool Loading { get; set; }

        /// <summary>
        /// Kept in step with the grid through PageSizeChanged; the default of 10 is one of the
        /// PageSizes options.
        /// </summary>
        private int PageSize { get; set; } = 10;

        /// <summary>
        /// Choices offered in the pager's page size selector.
        /// </summary>
        private List<int?> PageSizes = new()
        {
            5,
            10,
            25,
            50
        };

        /// <summary>
        /// Shared by the Domain and Owner columns: a fixed 140px below the XL breakpoint, otherwise
        /// "auto" so the columns share the spare width.
        /// </summary>
        private string DomainOwnerWidth
        {
            get
            {
                if (!_mediaQueryState.Value.IsXlOrLarger)
                {
                    return "140px";
                }
                else
                {
                    return "auto";
                }
            }
        }
        private string SubdomainPriceWidth
        {
            get
            {
                if (!_mediaQueryState.Value.IsMdOrLarger)
                {
                    return "90px";
                }
                else
                {
                    return "210px";
                }
            }
        }
        #endregion

        #region Rendering
        /// <summary>
        /// Sequence numbers are fixed literals at each call site, and Blazor's diffing needs them
        /// to stay unique and stable within a method. The order is page metadata, heading, loading
        /// overlay, then the grid.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageMetaData>(0);
            builder.AddAttribute(1, "Title", "Get a Subdomain from Your Favorite Domain Name | SELTETEC Tools");
            builder.AddAttribute(2, "Description", "Need an ENS domain for your Ethereum wallet? Look no further! SELTETEC Tools offers an easy way to get a subdomain from your favorite domain name. Check out our website now to learn more!");
            builder.CloseComponent();

            builder.AddMarkupContent(3, $"<h1 {CssScope}>Domains</h1>");

            builder.OpenComponent<TelerikLoaderContainer>(4);
            builder.AddAttribute(5, "LoaderPosition", LoaderPosition.Top);
            builder.AddAttribute(6, "LoaderType", LoaderType.ConvergingSpinner);
            builder.AddAttribute(7, "Size", "lg");
            builder.AddAttribute(8, "Text", "Loading...");
            builder.AddAttribute(9, "ThemeColor", "info");
            builder.AddAttribute(10, "Visible", Loading);
            builder.AddAttribute(11, "OverlayThemeColor", "dark");
            builder.CloseComponent();

            builder.OpenComponent<TelerikGrid<TopLevelDomainExt>>(12);
            // The grid holds no data of its own; every paging, sorting, filtering or search
            // change, and every Rebind, calls GetTlds with the grid's request.
            builder.AddAttribute(13, "OnRead", EventCallback.Factory.Create<GridReadEventArgs>(this, GetTlds));
            builder.AddAttribute(14, "Class", "overflow-auto");
            builder.AddAttribute(15, "FilterMode", GridFilterMode.FilterMenu);
            builder.AddAttribute(16, "Pageable", true);
            builder.AddAttribute(17, "Sortable", true);
            builder.AddAttribute(18, "Resizable", true);
            builder.AddAttribute(19, "PageSize", PageSize);
            // Writes the chosen size back, so the next render passes the same value; without it
            // the grid would return to PageSize on each re-render.
            builder.AddAttribute(20, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => PageSize = value));
            builder.AddAttribute(21, "GridToolBarTemplate", (RenderFragment)RenderToolBar);
            builder.AddAttribute(22, "GridExport", (RenderFragment)RenderExport);
            builder.AddAttribute(23, "GridSettings", (RenderFragment)RenderSettings);
            builder.AddAttribute(24, "GridColumns", (RenderFragment)RenderColumns);
            // Captures the grid instance for RefreshGrid and ResetState.
            builder.AddComponentReferenceCapture(25, value => _gridRef = (TelerikGrid<TopLevelDomainExt>)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Sequence numbers jump to 10, 20, 30 and 40 so the optional export buttons keep the same
        /// numbers whether or not the breakpoint block emits them.
        /// </summary>
        private void RenderToolBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridCommandButton>(0);
            builder.AddAttribute(1, "Icon", "fa-duotone fa-arrows-rotate");
            builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<GridCommandEventArgs>(this, RefreshGrid));
            builder.AddAttribute(3, "ThemeColor", "primary");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Refresh Data")));
            builder.CloseComponent();

            // The export buttons appear only at md or larger; their Command strings start the
            // grid's export, which RenderExport configures.
            if (_mediaQueryState.Value.IsMdOrLarger)
            {
                builder.OpenComponent<GridCommandButton>(10);
                builder.AddAttribute(11, "Command", "ExcelExport");
                builder.AddAttribute(12, "Icon", "fa-duotone fa-file-excel");
                builder.AddAttribute(13, "ThemeColor", "secondary");
                builder.AddAttribute(14, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Export .xlsx")));
                builder.CloseComponent();

                builder.OpenComponent<GridCommandButton>(20);
                builder.AddAttribute(21, "Command", "CsvExport");
                builder.AddAttribute(22, "Icon", "fa-duotone fa-file-csv");
                builder.AddAttribute(23, "ThemeColor", "secondary");
                builder.AddAttribute(24, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Export .csv")));
                builder.CloseComponent();
            }

            // Toolbar spacer that pushes the search box and reset button to the far end.
            builder.AddMarkupContent(30, $"<span class=\"k-toolbar-spacer\" {CssScope}></span>");

            builder.OpenComponent<GridSearchBox>(31);
            builder.CloseComponent();

            builder.OpenComponent<GridCommandButton>(40);
            builder.AddAttribute(41, "Icon", "fa-duotone fa-rotate-left");
            builder.AddAttribute(42, "OnClick", EventCallback.Factory.Create<GridCommandEventArgs>(this, ResetState));
            builder.AddAttribute(43, "ThemeColor", "light");
            builder.AddAttribute(44, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Reset Filters")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Both exports use the same base file name and differ only in format.
        /// </summary>
        private void RenderExport(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridExcelExport>(0);
            builder.AddAttribute(1, "FileName", "SELTETEC - TopLevelDomains");
            builder.AddAttribute(2, "AllPages", true);
            builder.CloseComponent();

            builder.OpenComponent<GridCsvExport>(3);
            builder.AddAttribute(4, "FileName", "SELTETEC - TopLevelDomains");
            builder.AddAttribute(5, "AllPages", true);
            builder.CloseComponent();
        }

        private void RenderSettings(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridPagerSettings>(0);
            builder.AddAttribute(1, "PageSizes", PageSizes);
            // Full page buttons at md or larger; smaller screens get a numeric page input instead.
            builder.AddAttribute(2, "InputType", _mediaQueryState.Value.IsMdOrLarger ? PagerInputType.Buttons : PagerInputType.Input);
            builder.CloseComponent();
        }

        /// <summary>
        /// Each Field must name a property of TopLevelDomainExt, because sorting and filtering go
        /// into the grid request by that name. Sequence numbers step by ten per column so every
        /// column keeps its own range.
        /// </summary>
        private void RenderColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridColumn>(0);
            builder.AddAttribute(1, "Field", "Label");
            builder.AddAttribute(2, "TextAlign", ColumnTextAlign.Center);
            builder.AddAttribute(3, "Title", "Domain");
            builder.AddAttribute(4, "Width", DomainOwnerWidth);
            builder.AddAttribute(5, "HeaderTemplate", ColumnHeader("TopLevelDomainDialog", "Top Level Domains", "Domain"));
            // Renders the label as a link to the domain page with ".eth" appended as plain text,
            // for example Label "abc" gives href "/domains/abc" and the text "abc.eth".
            builder.AddAttribute(6, "Template", (RenderFragment<object>)(context => cell =>
            {
                TopLevelDomainExt domain = (TopLevelDomainExt)context;
                cell.OpenElement(0, "a");
                cell.AddAttribute(1, "href", "/domains/" + domain.Label);
                cell.AddAttribute(2, "class", "grid-link");
                cell.AddAttribute(3, CssScope);
                cell.OpenElement(4, "span");
                cell.AddAttribute(5, CssScope);
                cell.AddContent(6, domain.Label);
                cell.CloseElement();
                cell.AddContent(7, ".eth");
                cell.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(10);
            builder.AddAttribute(11, "Field", "RegistrationRules");
            builder.AddAttribute(12, "TextAlign", ColumnTextAlign.Center);
            builder.AddAttribute(13, "Title", "Type");
            builder.AddAttribute(14, "Filterable", false);
            builder.AddAttribute(15, "HeaderTemplate", ColumnHeader("RegistrationRulesTypeDialog", "Type", "Type"));
            builder.AddAttribute(16, "Template", (RenderFragment<object>)(context => cell =>
            {
                TopLevelDomainExt domain = (TopLevelDomainExt)context;
                // The rules text is compared without case against the configured default first,
                // then the whitelist value; any other value, including one matching neither, shows
                // as Custom.
                if (domain.RegistrationRules.Equals(_ethChainConfig.DefaultRegistrationRules, StringComparison.OrdinalIgnoreCase))
                {
                    cell.AddMarkupContent(0, IconLabel("fa-duotone fa-circle-s me-1", "Standard"));
                }
                else if (domain.RegistrationRules.Equals(_ethChainConfig.WhitelistRegistrationRules, StringComparison.OrdinalIgnoreCase))
                {
                    cell.AddMarkupContent(1, IconLabel("fa-duotone fa-list-check me-1", "Whitelist"));
                }
                else
                {
                    cell.AddMarkupContent(2, IconLabel("fa-duotone fa-circle-question me-1", "Custom"));
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(20);
            builder.AddAttribute(21, "Field", "Locked");
            builder.AddAttribute(22, "TextAlign", ColumnTextAlign.Center);
            builder.AddAttribute(23, "Title", "State");
            builder.AddAttribute(24, "Width", "120px");
            builder.AddAttribute(25, "HeaderTemplate", ColumnHeader("StatusLockDialog", "Status", "State"));
            builder.AddAttribute(26, "Template", (RenderFragment<object>)(context => cell =>
            {
                // Locked rows show a lock icon tinted with the success color; unlocked rows show
                // an open lock tinted with the danger color.
                if (((TopLevelDomainExt)context).Locked)
                {
                    cell.AddMarkupContent(0, IconLabel("fa-duotone fa-lock me-1", "Locked", "--fa-primary-color: var(--bs-success);"));
                }
                else
                {
                    cell.AddMarkupContent(1, IconLabel("fa-duotone fa-lock-open me-1", "Unlocked", "--fa-primary-color: var(--bs-danger);"));
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(30);
            builder.AddAttribute(31, "Field", "MintPrice");
            builder.AddAttribute(32, "TextAlign", ColumnTextAlign.Center);
            builder.AddAttribute(33, "Title", "Default Price");
            builder.AddAttribute(34, "Sortable", false);
            builder.AddAttribute(35, "Filterable", false);
            builder.AddAttribute(36, "DisplayFormat", "Ξ #,##0.00##");
            builder.AddAttribute(37, "Width", "177px");
            builder.AddAttribute(38, "HeaderTemplate", ColumnHeader("DefaultPriceDialog", "Default Price", "Default Price"));
            builder.AddAttribute(39, "Template", (RenderFragment<object>)(context => cell =>
            {
                TopLevelDomainExt domain = (TopLevelDomainExt)context;
                // Whitelist domains show WhitelistMintPrice and all others show MintPrice. The
                // format groups thousands and keeps two to four decimals under the current
                // culture, for example 1234.5 gives "1,234.50" and 0.125 gives "0.125".
                string price = string.Equals(domain.RegistrationRules, _ethChainConfig.WhitelistRegistrationRules, StringComparison.OrdinalIgnoreCase)
                    ? domain.WhitelistMintPrice.ToString("#,##0.00##")
                    : domain.MintPrice.ToString("#,##0.00##");
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, CssScope);
                cell.AddContent(2, "Ξ " + price);
                cell.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(40);
            builder.AddAttribute(41, "Field", "Royalty");
            builder.AddAttribute(42, "TextAlign", ColumnTextAlign.Center);
            builder.AddAttribute(43, "Title", "Secondary Royalties");
            // Shows the raw royalty value with a percent sign, for example 5 gives "5%"; the
            // column is visible only at XL or larger.
            builder.AddAttribute(44, "DisplayFormat", "{0}%");
            builder.AddAttribute(45, "Width", "230px");
            builder.AddAttribute(46, "Visible", _mediaQueryState.Value.IsXlOrLarger);
            builder.AddAttribute(47, "HeaderTemplate", ColumnHeader("SecondaryRoyaltiesDialog", "Secondary Royalties", "Secondary Royalties"));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(50);
            builder.AddAttribute(51, "Field", "SubdomainsCount");
            builder.AddAttribute(52, "TextAlign", ColumnTextAlign.Center);
            builder.AddAttribute(53, "Title", "Subdomains");
            // Whole number with thousands grouping, for example 12345 gives "12,345".
            builder.AddAttribute(54, "DisplayFormat", "{0:N0}");
            builder.AddAttribute(55, "Width", "175px");
            builder.AddAttribute(56, "Visible", _mediaQueryState.Value.IsMdOrLarger);
            builder.AddAttribute(57, "HeaderTemplate", ColumnHeader("SubdomainsCountDialog", "Subdomains", "Subdomains"));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(60);
            builder.AddAttribute(61, "Field", "Owner");
            builder.AddAttribute(62, "TextAlign", ColumnTextAlign.Center);
            builder.AddAttribute(63, "Title", "Owner");
            builder.AddAttribute(64, "Sortable", false);
            builder.AddAttribute(65, "Width", DomainOwnerWidth);
            // Owner is shown only at lg or larger. The cell displays OwnerPrettyName, while the
            // copy action uses OwnerCopyName.
            builder.AddAttribute(66, "Visible", _mediaQueryState.Value.IsLgOrLarger);
            builder.AddAttribute(67, "HeaderTemplate", ColumnHeader("TldOwnerDialogKey", "Domain Owner", "Owner"));
            builder.AddAttribute(68, "Template", (RenderFragment<object>)(context => cell =>
            {
                TopLevelDomainExt domain = (TopLevelDomainExt)context;
                cell.OpenComponent<CopyText>(0);
                cell.AddAttribute(1, "Text", domain.OwnerCopyName);
                cell.AddAttribute(2, "DisplayText", domain.OwnerPrettyName);
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            // A column with no Field holds only a view button linking to the same page as the
            // Domain link, so it takes part in no sorting or filtering.
            builder.OpenComponent<GridColumn>(70);
            builder.AddAttribute(71, "TextAlign", ColumnTextAlign.Center);
            builder.AddAttribute(72, "Width", "65px");
            builder.AddAttribute(73, "Visible", _mediaQueryState.Value.IsMdOrLarger);
            builder.AddAttribute(74, "Template", (RenderFragment<object>)(context => cell =>
            {
                TopLevelDomainExt domain = (TopLevelDomainExt)context;
                cell.OpenElement(0, "a");
                cell.AddAttribute(1, "href", "/domains/" + domain.Label);
                cell.AddAttribute(2, "class", "btn btn-info");
                cell.AddAttribute(3, "role", "button");
                cell.AddAttribute(4, CssScope);
                cell.AddMarkupContent(5, $"<i class=\"fa-duotone fa-eye\" {CssScope}></i>");
                cell.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds a header with a dialog button keyed by contentKey, followed by the column text.
        /// The inner span stops click propagation, so a click on the dialog button is not also
        /// handled by the header cell's own click handling.
        /// </summary>
        private static RenderFragment ColumnHeader(string contentKey, string header, string text) => builder =>
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "d-flex align-items-center");
            builder.AddAttribute(2, CssScope);
            builder.OpenElement(3, "span");
            builder.AddEventStopPropagationAttribute(4, "onclick", true);
            builder.AddAttribute(5, CssScope);
            builder.OpenComponent<ContentDialogButton>(6);
            builder.AddAttribute(7, "ContentKey", contentKey);
            builder.AddAttribute(8, "Header", header);
            builder.AddAttribute(9, "ButtonClass", "ps-0 pe-1");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddContent(10, text);
            builder.CloseElement();
        };

        /// <summary>
        /// Returns raw markup for AddMarkupContent, so iconClass, text and style go into the HTML
        /// as given. A style attribute is added only when style is not null; for example
        /// IconLabel("x", "Standard") yields a span whose icon has class "x" and no style
        /// attribute.
        /// </summary>
        private static string IconLabel(string iconClass, string text, string? style = null)
        {
            string styleAttribute = style == null ? "" : $" style=\"{style}\"";
            return $"<span {CssScope}><i class=\"{iconClass}\"{styleAttribute} {CssScope}></i>\n                        {text}\n                    </span>";
        }
        #endregion

        #region Methods
        /// <summary>
        /// Loading is set before the fetch and cleared after it, on both the success and the
        /// failure path. On success, Total takes the response count, which the pager uses for the
        /// full number of matches. On failure, Data and Total are left unset and an error Notify
        /// action carrying the API error message is dispatched.
        /// </summary>
        private async Task GetTlds(GridReadEventArgs args)
        {
            Loading = true;
            ApiResult<DataSourceResponse<TopLevelDomain>> result = await _apiClient.GetPagedTopLevelDomains(args.Request);
            if (result.Success)
            {
                args.Data = await TransformPagedTopLevelDomains(result.Result);
                args.Total = result.Result.Count;
            }
            else
            {
                _dispatcher.Dispatch(new Notify(
                      "error",
                      $"There was an issue retrieving top level domains: {result.ErrorMessage}",
                      null,
                      true,
                      true,
                      15000
                ));
            }
            Loading = false;
        }

        /// <summary>
        /// Returns null when the page has no Results list, which leaves the grid with no rows.
        /// Otherwise it sends every row's owner, in row order, for a single name lookup.
        /// </summary>
        private async Task<List<TopLevelDomainExt>?> TransformPagedTopLevelDomains(DataSourceResponse<TopLevelDomain> pagedDomains)
        {
            if (pagedDomains.Results == null)
            {
                return null;
            }

            ApiResult<Dictionary<string, string>> result = await _apiClient.GetAddressEnsOrPrettyNames(
                pagedDomains.Results
                    .Select(x => x.Owner)
                    .ToList()
            );

            // On success each row takes its name from the returned map by owner address; the
            // dictionary indexer throws if an owner is missing from the map. If the lookup fails,
            // rows are wrapped without a name.
            if (result.Success)
            {
                return pagedDomains.Results.ConvertAll(x => new TopLevelDomainExt(x, result.Result[x.Owner]));
            }
            else
            {
                return pagedDomains.Results.ConvertAll(x => new TopLevelDomainExt(x));
            }
        }

        private void RefreshGrid()
        {
            // Rebind makes the grid request data again, which calls GetTlds with the current page,
            // sort and filters.
            GridRef!.Rebind();
        }

        private async Task ResetState()
        {
            // Passing null resets the grid's state, so sorting, filters, search and paging go back
            // to their defaults and the grid reads the data again.
            await GridRef!.SetStateAsync(null);
        }
        #endregion
    }
}
