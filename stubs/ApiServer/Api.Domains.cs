// Stand-in for the site's API server: the endpoints of the domain pages (browse, mint, allowlist mint, renew).
using System.Numerics;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Web3Lib;

namespace ApiServer;

public static class DomainsApi
{
    public static void MapDomainsApi(this IEndpointRouteBuilder app)
    {
        var api = app.MapApi("Public");
        api.MapPost("/GetPagedTopLevelDomains", (Call c) => Api.Ok(c.Store.Domains.Where(d => !d.Withdrawn).Cast<TopLevelDomain>().ToPage(c.Arg<PageRequest>("request"))));
        api.MapPost("/GetTokenInfos", (Call c, EthChainConfig config) => Api.Ok((c.Arg<List<BigInteger>>("tokenIds") ?? new()).Distinct()
            .Select(c.Store.FindByTokenId).OfType<DomainRow>().Select(d => c.Store.TokenInfoOf(d, config.ContractAddress)).ToList()));
        api.MapPost("/GetDomainsRegistrationRules", (Call c) => Api.Ok(c.Store.DomainByTokenId(c.Arg<BigInteger>("tokenId")).RegistrationRules));
        api.MapPost("/GetPagedSubdomainsForTopLevelDomain", (Call c) =>
        {
            var domain = c.Store.DomainByTokenId(c.Arg<BigInteger>("tokenId"));
            return Api.Ok(c.Store.Subdomains.Where(s => s.TopLevelDomainId == domain.Id).ToPage(c.Arg<PageRequest>("request")));
        });
        api.MapPost("/GetTopLevelDomainByLabel", (Call c) => Api.Ok<TopLevelDomain>(c.Store.Domains.FirstOrDefault(d => d.Label.Equals(c.Arg<string>("label"), StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException($"There is no domain {c.Arg<string>("label")}")));
        api.MapPost("/GetEthTLSMinDurationInDays", () => Api.Ok(Store.EnsMinDurationInDays));

        var auth = app.MapApi("Authenticated").RequireWallet();
        auth.MapPost("/CalculateEnsRentPrice", (Call c) => Api.Ok(Store.RentPrice(c.Arg<string>("domain"), c.Arg<int>("totalDays"))));
        auth.MapPost("/CheckSubdomainAvailability", (Call c) => Api.Ok(!c.Store.SubdomainTaken(c.Arg<string>("fullName"))));
        auth.MapPost("/CheckSubdomainAvailabilityAndPrice", (Call c, EthChainConfig config) =>
        {
            var request = c.Arg<CheckSubdomainAvailabilityAndPriceRequest>("request");
            var domain = c.Store.DomainByTokenId(request.TokenId);
            // Allowlist domains sell at their allowlist price (the max-quantity window pays this price).
            var whitelist = Store.SameAddress(domain.RegistrationRules, config.WhitelistRegistrationRules);
            return Api.Ok(new SubdomainAvailabilityAndPriceResult
            {
                Available = !c.Store.SubdomainTaken($"{request.Subdomain}.{domain.Label}.eth"),
                Price = Store.Wei(whitelist ? domain.WhitelistMintPrice : domain.MintPrice),
            });
        });
        auth.MapPost("/CheckEnsAvailable", (Call c) => Api.Ok(c.Store.OwnerOf(c.Arg<string>("fullName")) is null));
        auth.MapPost("/CheckEnsAvailableBulk", (Call c) => Api.Ok((c.Arg<List<string>>("names") ?? new()).Distinct().ToDictionary(n => n, n => c.Store.OwnerOf(n + ".eth") is null)));
        auth.MapPost("/GetWhitelistDomainMintPrice", (Call c) => Api.Ok(Store.Wei(c.Store.DomainByTokenId(c.Arg<BigInteger>("tokenId")).WhitelistMintPrice)));
        auth.MapPost("/GetFinalLabelledWhitelistEntriesForAddressAndDomain", (Call c) =>
            Api.Ok(c.Store.FinalLabelledWhitelist.Where(e => e.TopLevelDomainId == c.Arg<int>("domainId") && Store.SameAddress(e.Address, c.Wallet.Address)).ToList()));
        auth.MapPost("/GetFinalMaxQuantityWhitelistEntriesForAddressAndDomain", (Call c) =>
        {
            var domain = c.Store.DomainById(c.Arg<int>("domainId"));
            var listed = c.Store.FinalMaxQuantityWhitelist.Any(e => e.TopLevelDomainId == domain.Id && Store.SameAddress(e.Address, c.Wallet.Address));
            return Api.Ok(new MaxQuantityWhitelistEntryStateForAddressAndDomain
            {
                IsWhitelisted = listed,
                MaxMints = listed ? domain.MaxMint : 0,
                MintsRemaining = listed ? Math.Max(domain.MaxMint - c.Store.WhitelistMintsOf(domain.Id, c.Wallet.Address), 0) : 0,
            });
        });
        auth.MapPost("/GetProofsForLabelledWhitelistEntry", (Call c) => Proof(c.Store.FinalLabelledWhitelist.Where(e => e.TopLevelDomainId == c.Arg<int>("domainId")).Select(e => Merkle.LabelledLeaf(e.Address, e.Label)),
            Merkle.LabelledLeaf(c.Wallet.Address, c.Arg<string>("label") ?? "")));
        auth.MapPost("/GetProofsForMaxQuantityWhitelistEntry", (Call c) => Proof(c.Store.FinalMaxQuantityWhitelist.Where(e => e.TopLevelDomainId == c.Arg<int>("domainId")).Select(e => Merkle.MaxQuantityLeaf(e.Address)),
            Merkle.MaxQuantityLeaf(c.Wallet.Address)));
    }

    private static IResult Proof(IEnumerable<byte[]> leaves, byte[] leaf)
        => Merkle.Proof(leaves, leaf) is { } proof ? Api.Ok(proof) : Api.Fail("There is no whitelist entry for that address");
}
