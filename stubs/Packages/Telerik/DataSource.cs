// Stand-in for Telerik.DataSource (Telerik UI for Blazor): the grid's data request and its descriptors.
using System.Collections;

namespace Telerik.DataSource
{
    public enum ListSortDirection { Ascending, Descending }

    /// <summary>
    /// Only Contains exists here, and every filter is applied as a case-insensitive substring test
    /// on the value's string form; Telerik's FilterOperator also has IsEqualTo, StartsWith,
    /// IsGreaterThan and others.
    /// </summary>
    public enum FilterOperator { Contains }

    public enum FilterCompositionLogicalOperator { And, Or }

    public interface IFilterDescriptor { }

    public class FilterDescriptor : IFilterDescriptor
    {
        public FilterDescriptor() { }
        public FilterDescriptor(string member, FilterOperator filterOperator, object? value)
            => (Member, Operator, Value) = (member, filterOperator, value);

        public string Member { get; set; } = "";
        public FilterOperator Operator { get; set; }
        public object? Value { get; set; }
    }

    public class CompositeFilterDescriptor : IFilterDescriptor
    {
        public FilterCompositionLogicalOperator LogicalOperator { get; set; }
        public List<IFilterDescriptor> FilterDescriptors { get; set; } = new();
    }

    public class SortDescriptor
    {
        public SortDescriptor() { }
        public SortDescriptor(string member, ListSortDirection sortDirection) => (Member, SortDirection) = (member, sortDirection);

        public string Member { get; set; } = "";
        public ListSortDirection SortDirection { get; set; }
    }

    public class GroupDescriptor { }

    /// <summary>Page is 1-based; PageSize 0 means all rows.</summary>
    public class DataSourceRequest
    {
        public int Page { get; set; } = 1;
        public int PageSize { get; set; }
        public List<SortDescriptor> Sorts { get; set; } = new();
        public List<IFilterDescriptor> Filters { get; set; } = new();
        public List<GroupDescriptor> Groups { get; set; } = new();
    }

    public class DataSourceResult
    {
        public IEnumerable Data { get; set; } = Array.Empty<object>();
        public int Total { get; set; }
    }
}

namespace Telerik.DataSource.Extensions
{
    /// <summary>Applies a request to rows held in memory: filters, then sorts, then pages.</summary>
    public static class QueryableExtensions
    {
        public static DataSourceResult ToDataSourceResult<T>(this IEnumerable<T> source, DataSourceRequest request)
        {
            IEnumerable<T> rows = source.Where(row => request.Filters.All(f => Matches(row, f)));
            var list = rows.ToList();
            IOrderedEnumerable<T>? ordered = null;
            foreach (var sort in request.Sorts)
            {
                // A member is looked up as a single property name, so a nested path such as
                // "Customer.Name" finds nothing and its sort is skipped, while Telerik resolves
                // nested members.
                var prop = typeof(T).GetProperty(sort.Member);
                if (prop is null) continue;
                Func<T, object?> key = row => prop.GetValue(row);
                bool desc = sort.SortDirection == ListSortDirection.Descending;
                ordered = ordered is null
                    ? (desc ? list.OrderByDescending(key) : list.OrderBy(key))
                    : (desc ? ordered.ThenByDescending(key) : ordered.ThenBy(key));
            }
            IEnumerable<T> result = ordered ?? (IEnumerable<T>)list;
            if (request.PageSize > 0)
                result = result.Skip((Math.Max(request.Page, 1) - 1) * request.PageSize).Take(request.PageSize);
            return new DataSourceResult { Data = result.ToList(), Total = list.Count };
        }

        static bool Matches(object? row, IFilterDescriptor filter) => filter switch
        {
            CompositeFilterDescriptor c when c.FilterDescriptors.Count == 0 => true,
            CompositeFilterDescriptor c => c.LogicalOperator == FilterCompositionLogicalOperator.Or
                ? c.FilterDescriptors.Any(f => Matches(row, f))
                : c.FilterDescriptors.All(f => Matches(row, f)),
            FilterDescriptor f => Compare(row?.GetType().GetProperty(f.Member)?.GetValue(row), f),
            _ => true,
        };

        static bool Compare(object? value, FilterDescriptor f)
            => (Convert.ToString(value) ?? "").Contains(Convert.ToString(f.Value) ?? "", StringComparison.OrdinalIgnoreCase);
    }
}
