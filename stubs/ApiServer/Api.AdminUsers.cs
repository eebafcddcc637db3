// Stand-in for the site's API server: the endpoints of IAdminUsersApiClient, POST /api/AdminUsers/{Method}, for Admin wallets.
using ZenmeLin.Common.Enums;

namespace ApiServer;

public static class AdminUsersApi
{
    public static void MapAdminUsersApi(this IEndpointRouteBuilder app)
    {
        var api = app.MapApi("AdminUsers").RequireWallet(AccessLevel.Admin);
    }
}
