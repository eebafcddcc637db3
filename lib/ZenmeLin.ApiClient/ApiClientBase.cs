/*
 * Sends every API call as a POST of an argument object to api/{area}/{method} and always returns
 * an ApiResult instead of throwing. Derived clients pass only the body, because the method segment
 * defaults to the calling member's name. Send attaches the shared credentials before each request.
 * It turns a non-success status, an empty body or any exception into a failed result that carries
 * ErrorMessage. ToPageRequest turns a grid request into the wire PageRequest.
 */
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using Telerik.DataSource;
using ZenmeLin.Common;
using ZenmeLin.Common.Models.Api;

namespace ZenmeLin.ApiClient;

/// <summary>Every call is POST api/{area}/{method} with a JSON object of the arguments, answered by an ApiResult.</summary>
public abstract class ApiClientBase(HttpClient http, ApiCredentials credentials, string area)
{
    protected ApiCredentials Credentials => credentials;

    /// <summary>
    /// CallerMemberName fills the route segment, so AddContent posts to
    /// api/AdminContent/AddContent, and renaming a client method changes the endpoint it calls.
    /// </summary>
    protected Task<ApiResult> Post(object body, [CallerMemberName] string method = "") => Send<ApiResult>(body, method);

    protected Task<ApiResult<T>> Post<T>(object body, [CallerMemberName] string method = "") => Send<ApiResult<T>>(body, method);

    private async Task<TResult> Send<TResult>(object body, string method) where TResult : ApiResult, new()
    {
        try
        {
            // body.GetType() makes the serializer write the runtime anonymous type's properties,
            // not the members of the declared object type.
            using var request = new HttpRequestMessage(HttpMethod.Post, $"api/{area}/{method}")
            {
                Content = JsonContent.Create(body, body.GetType(), options: ApiJson.Options)
            };
            credentials.Apply(request);
            using var response = await http.SendAsync(request);
            // Any non-2xx status becomes a failed result before the body is read, e.g. "The server
            // answered 401 Unauthorized.".
            if (!response.IsSuccessStatusCode)
                return new TResult { ErrorMessage = $"The server answered {(int)response.StatusCode} {response.ReasonPhrase}." };
            return await response.Content.ReadFromJsonAsync<TResult>(ApiJson.Options)
                ?? new TResult { ErrorMessage = "The server sent an empty answer." };
        }
        catch (Exception e)
        {
            // Every exception, from transport or from deserialization, becomes a failed result, so
            // callers only check Success.
            return new TResult { ErrorMessage = e.Message };
        }
    }

    /// <summary>The grid's request as the wire's PageRequest; Search is the first filter value found.</summary>
    protected static PageRequest ToPageRequest(DataSourceRequest? request) => new()
    {
        Page = Math.Max(request?.Page ?? 1, 1),
        PageSize = request?.PageSize ?? 0,
        Sorts = request?.Sorts?.Select(s => new PageSort { Member = s.Member, Descending = s.SortDirection == ListSortDirection.Descending }).ToList() ?? new(),
        Search = FirstFilterValue(request?.Filters),
    };

    /// <summary>
    /// Searches depth-first and returns the first non-null value, going into composite filters. For
    /// example, a composite holding "abc" then "def" gives "abc", and a filter with a null Value is
    /// skipped.
    /// </summary>
    private static string? FirstFilterValue(IEnumerable<IFilterDescriptor>? filters)
    {
        foreach (var filter in filters ?? [])
        {
            var value = filter switch
            {
                FilterDescriptor f => f.Value?.ToString(),
                CompositeFilterDescriptor c => FirstFilterValue(c.FilterDescriptors),
                _ => null,
            };
            if (value is not null) return value;
        }
        return null;
    }
}
