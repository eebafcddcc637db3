// Stand-in for the site's API server: the filter, sort and page step every paged endpoint shares.
using System.Reflection;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Database;

namespace ApiServer;

public static class Paging
{
    /// <summary>
    /// Keeps rows with a string property containing Search (case-insensitive), sorts by the named properties in
    /// order, and cuts the 1-based page (PageSize &lt;= 0: all rows). Count is taken before paging.
    /// </summary>
    public static DataSourceResponse<T> ToPage<T>(this IEnumerable<T> rows, PageRequest? request)
    {
        request ??= new PageRequest();
        var props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var text = props.Where(p => p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0).ToList();
            rows = rows.Where(r => text.Any(p => (p.GetValue(r) as string)?.Contains(request.Search, StringComparison.OrdinalIgnoreCase) == true));
        }
        IOrderedEnumerable<T>? sorted = null;
        foreach (var sort in request.Sorts ?? new())
        {
            var prop = props.FirstOrDefault(p => p.Name.Equals(sort.Member, StringComparison.OrdinalIgnoreCase));
            if (prop is null) continue;
            Func<T, object?> key = r => prop.GetValue(r);
            sorted = sorted is null
                ? (sort.Descending ? rows.OrderByDescending(key, Comparer<object?>.Default) : rows.OrderBy(key, Comparer<object?>.Default))
                : (sort.Descending ? sorted.ThenByDescending(key, Comparer<object?>.Default) : sorted.ThenBy(key, Comparer<object?>.Default));
        }
        var list = (sorted ?? rows).ToList();
        var page = request.PageSize <= 0 ? list : list.Skip((Math.Max(request.Page, 1) - 1) * request.PageSize).Take(request.PageSize).ToList();
        return new DataSourceResponse<T> { Results = page, Count = list.Count };
    }
}
