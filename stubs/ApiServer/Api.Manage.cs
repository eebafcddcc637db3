// Stand-in for the site's API server: the endpoints of the manage pages (the caller's wrapped domains and subdomains).
using System.Numerics;
using Nethereum.Contracts.Standards.ENS;
using Nethereum.Hex.HexTypes;
using Nethereum.Util;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Contract;
using ZenmeLin.Web3Lib;

namespace ApiServer;

public static class ManageApi
{
    private const string DefaultSubdomainImage = "https://ipfs.io/ipfs/QmYWSU93qnqDvAwHGEpJbEEghGa7w7RbsYo9mYYroQnr1D";

    public static void MapManageApi(this IEndpointRouteBuilder app)
    {
        var api = app.MapApi("Authenticated").RequireWallet();

        api.MapPost("/GetTokenInfosForUser", (Call c, EthChainConfig config) => Api.Ok(c.Store.Domains.Where(d => !d.Withdrawn && Store.SameAddress(d.Owner, c.Wallet.Address)).Select(d => c.Store.TokenInfoOf(d, config.ContractAddress)).ToList()));
        api.MapPost("/ResolveEnsBulk", (Call c) => Api.Ok((c.Arg<List<TokenInfo>>("tokenInfos") ?? new()).Select(t => t.Domain).Distinct().ToDictionary(d => d, d => Resolve(c.Store, d + ".eth"))));
        api.MapPost("/GetDomainsRegistrationRules", (Call c) => Api.Ok((c.Arg<List<BigInteger>>("tokenIds") ?? new()).Distinct().Where(id => c.Store.FindByTokenId(id) != null)
            .ToDictionary(id => new HexBigInteger(id).HexValue, id => c.Store.FindByTokenId(id)!.RegistrationRules)));
        api.MapPost("/GetOwnerFunds", (Call c) => Api.Ok(c.Store.FundsOf(c.Wallet.Address)));
        api.MapPost("/ResolveEns", (Call c) => Api.Ok(Resolve(c.Store, c.Arg<string>("fullName") ?? "")));
        api.MapPost("/GetSubdomainsForOwner", (Call c) => Api.Ok(c.Store.Subdomains.Where(s => Store.SameAddress(s.Owner, c.Wallet.Address)).ToList()));
        api.MapPost("/GetSubdomainsImageAndPrettyNames", (Call c) =>
        {
            var request = c.Arg<GetSubdomainsImageAndPrettyNamesRequest>("request");
            var result = new SubdomainsImageAndPrettyNamesResult { PrettyNames = request.Addresses.Distinct().ToDictionary(a => a, c.Store.EnsOrPrettyName) };
            result.PrettyNames["NAN"] = "";
            // Its avatar, else its domain's default image, else the default image the app itself falls back to.
            result.ImageUris = request.Subdomains.DistinctBy(s => s.FullDomain).ToDictionary(s => s.FullDomain, s => c.Store.TextOf(s.FullDomain, "avatar")
                ?? c.Store.Domains.FirstOrDefault(d => d.Id == s.TopLevelDomainId)?.DefaultImage ?? DefaultSubdomainImage);
            return Api.Ok(result);
        });
    }

    /// <summary>The address a name resolves to: a subdomain's redirect, else its owner; a .eth name's resolved address.</summary>
    public static string? Resolve(Store store, string name) => store.Subdomains.FirstOrDefault(s => s.FullDomain.Equals(name, StringComparison.OrdinalIgnoreCase)) is { } sub
        ? sub.RedirectAddress ?? sub.Owner
        : store.FindEnsName(name)?.ResolvedAddress;
}
