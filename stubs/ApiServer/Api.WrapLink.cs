// Stand-in for the site's API server: the endpoints of wrapping a domain, linking it to NFT collections and claiming subdomains.
using System.Numerics;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.NftApi;

namespace ApiServer;

public static class WrapLinkApi
{
    public static void MapWrapLinkApi(this IEndpointRouteBuilder app)
    {
        var pub = app.MapApi("Public");
        pub.MapPost("/GetPagedLinkedDomains", (Call c) =>
        {
            var request = c.Arg<PageRequest>("request") ?? new PageRequest();
            request.Search = c.Arg<string>("search") ?? request.Search;
            return Api.Ok(c.Store.LinkedDomains.ToPage(request));
        });
        pub.MapPost("/GetLinkedDomainByDomainName", (Call c) =>
            c.Store.LinkedDomainOf(c.Arg<string>("label") + ".eth") is { } linked ? Api.Ok(linked) : Api.Fail("No linked domain has that name"));
        pub.MapPost("/GetNftsForOwner", (Call c) =>
        {
            var contracts = c.Arg<List<string>>("contracts") ?? new();
            return Api.Ok(c.Store.Nfts
                .Where(n => Store.SameAddress(n.Owner, c.Arg<string>("owner")) && contracts.Any(a => Store.SameAddress(a, n.Contract)))
                .Select(n => new NftInfo { Contract = new() { Address = n.Contract }, Id = new() { TokenId = "0x" + n.TokenId.ToString("x") }, Title = n.Name, Image = n.Image })
                .ToList());
        });

        var api = app.MapApi("Authenticated").RequireWallet();
        api.MapPost("/IsEnsApproved", (Call c) => Api.Ok(c.Store.EnsApprovals.Any(a => Store.SameAddress(a, c.Wallet.Address))));
        api.MapPost("/GetDepositCost", (Call c) => Api.Ok(c.Store.DepositCost));
        api.MapPost("/GetDomainOwner", (Call c) =>
            c.Store.FindEnsName(c.Arg<BigInteger>("tokenId")) is { } name ? Api.Ok(name.Owner) : Api.Fail("Unknown domain"));
        api.MapPost("/GetDomainController", (Call c) =>
            c.Store.FindEnsName(c.Arg<string>("domain")) is { } name ? Api.Ok(name.Controller ?? "") : Api.Fail("Unknown domain"));
        api.MapPost("/GetOfferedDomainConfig", (Call c) => Api.Ok(c.Store.LinkedDomainOf(c.Arg<string>("domain")) is { } linked
            ? new OfferedDomainConfigResult { Initialised = true, EnsId = linked.EnsId, NftContracts = linked.Contracts.Select(x => x.Address).ToList(), NumericOnly = linked.NumericOnly }
            : new OfferedDomainConfigResult()));
        api.MapPost("/GetEnsDomainsForUser", (Call c) => Api.Ok(c.Store.EnsNames.Where(e => Store.SameAddress(e.Owner, c.Wallet.Address))
            .Select(e => new DomainInfo { Domain = e.Name, Label = e.Name[..^4], TokenId = Store.LabelHash(e.Name[..^4]) }).ToList()));
        api.MapPost("/GetLinkedDomainsForUser", (Call c) => Api.Ok(c.Store.LinkedDomains.Where(l => Store.SameAddress(c.Store.FindEnsName(l.DomainName)?.Owner, c.Wallet.Address)).ToList()));
    }
}
