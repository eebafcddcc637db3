// Stand-in for the site's API server: GetTopLevelDomainByLabel, written here until the domains area's endpoints land (drop this file then).
namespace ApiServer;

public static class SharedDomainApi
{
    public static void MapSharedDomainApi(this IEndpointRouteBuilder app)
        => app.MapApi("Public").MapPost("/GetTopLevelDomainByLabel", (Call c) =>
            Api.Ok(c.Store.Domains.FirstOrDefault(d => d.Label.Equals(c.Arg<string>("label"), StringComparison.OrdinalIgnoreCase))));
}
