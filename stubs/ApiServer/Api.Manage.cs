// Stand-in for the site's API server: the endpoints of the manage pages (the caller's wrapped domains and subdomains).
using System.Numerics;
using Nethereum.Contracts.Standards.ENS;
using Nethereum.Hex.HexTypes;
using Nethereum.Util;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Contract;

namespace ApiServer;

public static class ManageApi
{
    public static void MapManageApi(this IEndpointRouteBuilder app)
    {
        var api = app.MapApi("Authenticated").RequireWallet();

        api.MapPost("/GetTokenInfosForUser", (Call c) => Api.Ok(c.Store.Domains.Where(d => !d.Withdrawn && Store.SameAddress(d.Owner, c.Wallet.Address)).Select(d => TokenInfoOf(c.Store, d)).ToList()));
        api.MapPost("/ResolveEnsBulk", (Call c) => Api.Ok((c.Arg<List<TokenInfo>>("tokenInfos") ?? new()).Select(t => t.Domain).Distinct().ToDictionary(d => d, d => Resolve(c.Store, d + ".eth"))));
        api.MapPost("/GetDomainsRegistrationRules", (Call c) => Api.Ok((c.Arg<List<BigInteger>>("tokenIds") ?? new()).Distinct().Where(id => DomainByToken(c.Store, id) != null)
            .ToDictionary(id => new HexBigInteger(id).HexValue, id => DomainByToken(c.Store, id)!.RegistrationRules)));
        api.MapPost("/GetOwnerFunds", (Call c) => Api.Ok(c.Store.FundsOf(c.Wallet.Address)));
        api.MapPost("/ResolveEns", (Call c) => Api.Ok(Resolve(c.Store, c.Arg<string>("fullName") ?? "")));
        api.MapPost("/GetSubdomainsForOwner", (Call c) => Api.Ok(c.Store.Subdomains.Where(s => Store.SameAddress(s.Owner, c.Wallet.Address)).ToList()));
        api.MapPost("/GetSubdomainsImageAndPrettyNames", (Call c) =>
        {
            var request = c.Arg<GetSubdomainsImageAndPrettyNamesRequest>("request");
            var result = new SubdomainsImageAndPrettyNamesResult { PrettyNames = request.Addresses.Distinct().ToDictionary(a => a, c.Store.EnsOrPrettyName) };
            result.PrettyNames["NAN"] = "";
            result.ImageUris = request.Subdomains.DistinctBy(s => s.FullDomain).ToDictionary(s => s.FullDomain, s => c.Store.TextOf(s.FullDomain, "avatar")
                ?? c.Store.Domains.FirstOrDefault(d => d.Id == s.TopLevelDomainId)?.DefaultImage ?? "");
            return Api.Ok(result);
        });
    }

    /// <summary>The domain a token id names: the wrapped one, else the last unwrapped one.</summary>
    public static DomainRow? DomainByToken(Store store, BigInteger tokenId) => store.Domains.Where(d => d.TokenId == tokenId).OrderBy(d => d.Withdrawn).FirstOrDefault();

    /// <summary>A domain as the main contract reports it; CurrentAddress is who holds its ENS token.</summary>
    public static TokenInfo TokenInfoOf(Store store, DomainRow d)
    {
        var ens = store.EnsNames.FirstOrDefault(e => e.Name.Equals(d.Label + ".eth", StringComparison.OrdinalIgnoreCase));
        return new TokenInfo
        {
            Id = d.TokenId, Domain = d.Label, Owner = d.Owner, Royalty = d.Royalty, Locked = d.Locked, Price = UnitConversion.Convert.ToWei(d.MintPrice),
            Image = d.DefaultImage, DomainHash = new EnsUtil().GetNameHash(d.Label + ".eth"), CurrentAddress = ens?.Owner, Expiry = ens?.Expiry ?? 0
        };
    }

    /// <summary>The address a name resolves to: a subdomain's redirect, else its owner; a .eth name's resolved address.</summary>
    public static string? Resolve(Store store, string name) => store.Subdomains.FirstOrDefault(s => s.FullDomain.Equals(name, StringComparison.OrdinalIgnoreCase)) is { } sub
        ? sub.RedirectAddress ?? sub.Owner
        : store.EnsNames.FirstOrDefault(e => e.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.ResolvedAddress;
}
