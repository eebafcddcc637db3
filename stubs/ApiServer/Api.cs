// Stand-in for the site's API server: what every API endpoint shares (request arguments, ApiResult answers, groups).
using System.Text.Json;
using System.Text.Json.Nodes;
using ZenmeLin.Common;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Database;

namespace ApiServer;

/// <summary>
/// One API call: its JSON body, whose properties are the client method's parameter names in camelCase, and
/// the caller. Endpoints take it as their only parameter: `(Call c) => Api.Ok(...c.Arg&lt;int&gt;("domainId")...)`.
/// </summary>
public sealed class Call
{
    private readonly string _body;
    private JsonObject? _args;

    private Call(HttpContext http, string body) { Http = http; _body = body; }

    public HttpContext Http { get; }
    public Store Store => Http.RequestServices.GetRequiredService<Store>();
    /// <summary>The verified caller; set on endpoints under RequireWallet.</summary>
    public Wallet Wallet => Http.Items[nameof(Wallet)] as Wallet ?? throw new InvalidOperationException("The endpoint lacks RequireWallet()");

    /// <summary>The argument of that parameter name (camelCase or not), read with ApiJson.Options; default when absent.</summary>
    public T Arg<T>(string name)
    {
        _args ??= string.IsNullOrWhiteSpace(_body) ? new JsonObject()
            : JsonNode.Parse(_body, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject ?? throw new JsonException("The body is not a JSON object");
        return _args.TryGetPropertyValue(name, out var node) && node is not null ? node.Deserialize<T>(ApiJson.Options)! : default!;
    }

    public static async ValueTask<Call> BindAsync(HttpContext http)
        => new(http, await new StreamReader(http.Request.Body).ReadToEndAsync());
}

public static class Api
{
    public static IResult Ok() => Results.Json(ApiResult.Ok(), ApiJson.Options);
    public static IResult Ok<T>(T result) => Results.Json(ApiResult<T>.Ok(result), ApiJson.Options);
    public static IResult Fail(string message) => Results.Json(ApiResult.Fail(message), ApiJson.Options);

    /// <summary>
    /// The group "/api/{iface}" for one client interface: `app.MapApi("Public").MapPost("/GetFaqs", ...)`.
    /// Endpoints run under the Store's lock (so they stay synchronous); an exception answers ApiResult
    /// Success=false with its message.
    /// </summary>
    public static RouteGroupBuilder MapApi(this IEndpointRouteBuilder app, string iface)
    {
        var group = app.MapGroup($"/api/{iface}");
        group.AddEndpointFilter(async (ctx, next) =>
        {
            try
            {
                ValueTask<object?> run;
                lock (ctx.HttpContext.RequestServices.GetRequiredService<Store>().Sync) run = next(ctx);
                return await run;
            }
            catch (Exception e) { return Fail(e.Message); }
        });
        return group;
    }

    /// <summary>An unknown method still answers an ApiResult, as the wire contract asks.</summary>
    public static void MapUnknownApi(this IEndpointRouteBuilder app)
        => app.MapPost("/api/{**method}", (string method) => Fail($"Unknown API method {method}"));
}
