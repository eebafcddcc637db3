// Stand-in for the site's API server: the endpoints of IApiClient, POST /api/Public/{Method}.
using ZenmeLin.Common.Models.Api;

namespace ApiServer;

public static class PublicApi
{
    public static void MapPublicApi(this IEndpointRouteBuilder app)
    {
        var api = app.MapApi("Public");

        api.MapPost("/Authenticate", (Call c) => c.Arg<AuthenticationInformation>("authenticationInformation") is { } info && Auth.Verify(info.Address, info.Challenge, info.Signature)
            ? Api.Ok(c.Store.WalletFor(info.Address!)) : Api.Fail(Auth.NotAuthenticated));
        api.MapPost("/GetContentByKeys", (Call c) => Api.Ok(c.Store.Contents.Where(x => c.Arg<List<string>>("keys")?.Contains(x.Key) == true).ToList()));
        api.MapPost("/GetFaqs", (Call c) => Api.Ok(c.Store.Faqs.OrderBy(x => x.Order).ToList()));
        api.MapPost("/GetAddressEnsOrPrettyNames", (Call c) => Api.Ok((c.Arg<List<string>>("addresses") ?? new()).Distinct().ToDictionary(a => a, c.Store.EnsOrPrettyName)));
    }
}
