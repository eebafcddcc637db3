// Stand-in for the site's API server: the endpoints of IAuthenticatedApiClient, POST /api/Authenticated/{Method}; the caller is c.Wallet.
namespace ApiServer;

public static class AuthenticatedApi
{
    public static void MapAuthenticatedApi(this IEndpointRouteBuilder app)
    {
        var api = app.MapApi("Authenticated").RequireWallet();

        api.MapPost("/ReverseResolve", (Call c) => Api.Ok(c.Store.EnsOrPrettyName(c.Arg<string>("address"))));
    }
}
