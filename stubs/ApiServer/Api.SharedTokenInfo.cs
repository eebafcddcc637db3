// Stand-in for the site's API server: GetTokenInfos and GetWhitelistDomainMintPrice, which the manage windows poll
// (owned by the domains area; this file goes when that area's endpoints land).
using System.Numerics;
using Nethereum.Util;

namespace ApiServer;

public static class SharedTokenInfoApi
{
    public static void MapSharedTokenInfoApi(this IEndpointRouteBuilder app)
    {
        app.MapApi("Public").MapPost("/GetTokenInfos", (Call c) => Api.Ok((c.Arg<List<BigInteger>>("tokenIds") ?? new())
            .Select(id => ManageApi.DomainByToken(c.Store, id)).OfType<DomainRow>().Select(d => ManageApi.TokenInfoOf(c.Store, d)).ToList()));
        app.MapApi("Authenticated").RequireWallet().MapPost("/GetWhitelistDomainMintPrice", (Call c) => ManageApi.DomainByToken(c.Store, c.Arg<BigInteger>("tokenId")) is { } d
            ? Api.Ok(UnitConversion.Convert.ToWei(d.WhitelistMintPrice)) : Api.Fail("Unknown domain"));
    }
}
