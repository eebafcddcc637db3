// Stand-in for the site's API server: the endpoints of IAdminUsersApiClient, POST /api/AdminUsers/{Method}, for Admin wallets.
using ZenmeLin.Common;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Common.Validation;

namespace ApiServer;

public static class AdminUsersApi
{
    public static void MapAdminUsersApi(this IEndpointRouteBuilder app)
    {
        var api = app.MapApi("AdminUsers").RequireWallet(AccessLevel.Admin);

        api.MapPost("/GetPagedWallets", (Call c) => Api.Ok(c.Store.Wallets.ToPage(c.Arg<PageRequest>("request"))));
        api.MapPost("/GetWallet", (Call c) => Api.Ok(Find(c, "userId")));
        api.MapPost("/CreateWallet", (Call c) =>
        {
            var address = c.Arg<string>("address");
            if (!AddressIsValidAttribute.IsValidAddress(address)) return Api.Fail($"{address} is not a valid address");
            if (c.Store.FindWallet(address) is not null) return Api.Fail($"A wallet with address {address} already exists");
            c.Store.WalletFor(address);
            return Api.Ok();
        });
        // Mocking: from now on the calling admin's signed-in (non-admin) calls are answered as this user; mocking oneself ends it.
        api.MapPost("/MockUser", (Call c) =>
        {
            var wallet = Find(c, "userId");
            if (wallet == c.Wallet) c.Store.MockedUsers.Remove(c.Wallet.Address);
            else c.Store.MockedUsers[c.Wallet.Address] = wallet.Id;
            return Api.Ok();
        });
        api.MapPost("/UpdateWalletAccessLevel", (Call c) =>
        {
            var wallet = Find(c, "walletId");
            var level = c.Arg<AccessLevel>("accessLevel");
            // As the app's form: only levels the caller holds may be added or removed.
            if (((wallet.AccessLevel ^ level) & ~c.Wallet.AccessLevel) != AccessLevel.None) return Api.Fail("You can only add or remove access levels which you already own.");
            wallet.AccessLevel = level;
            wallet.Updated = DateTime.UtcNow;
            return Api.Ok();
        });
        api.MapPost("/UpdateWalletNotes", (Call c) =>
        {
            var wallet = Find(c, "walletId");
            wallet.Notes = c.Arg<string?>("notes");
            wallet.Updated = DateTime.UtcNow;
            return Api.Ok();
        });
    }

    private static Wallet Find(Call c, string arg)
        => c.Store.Wallets.FirstOrDefault(w => w.Id == c.Arg<int>(arg)) ?? throw new InvalidOperationException($"Wallet {c.Arg<int>(arg)} not found");
}
