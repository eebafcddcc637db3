// Stand-in for the site's API server: the endpoints of IAdminContentApiClient, POST /api/AdminContent/{Method}.
namespace ApiServer;

public static class AdminContentApi
{
    public static void MapAdminContentApi(this IEndpointRouteBuilder app)
    {
        // Content endpoints add .RequireWallet(AccessLevel.Admin), FAQ endpoints .RequireWallet(AccessLevel.SiteAdmin).
        var api = app.MapApi("AdminContent").RequireWallet();
    }
}
