// Stand-in for the site's API server: a domain's stored allowlists (paging, duplicates, Merkle roots, revert), POST /api/Authenticated/{Method}.
using System.ComponentModel.DataAnnotations;
using System.Numerics;
using Nethereum.Hex.HexConvertors.Extensions;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Common.Models.Interfaces;

namespace ApiServer;

public static class AllowlistApi
{
    /// <summary>One kind of allowlist: its stored and finalised rows, its leaf, and when two entries are the same.</summary>
    public sealed record Kind<T>(Func<Store, List<T>> Rows, Func<Store, List<T>> Final, Func<T, int> Domain, Action<T, int, int> Place, Func<T, byte[]> Leaf, Func<T, T, bool> Same) where T : IHasId
    {
        public string Root(Store store, int domainId) => Merkle.Root(Rows(store).Where(e => Domain(e) == domainId).Select(Leaf)).ToHex(true);

        /// <summary>After a submit: the chain holds the domain's stored list when it was of this kind, else none of this kind.</summary>
        public void Finalise(Store store, int domainId, bool submitted)
        {
            Final(store).RemoveAll(e => Domain(e) == domainId);
            if (submitted) Final(store).AddRange(Rows(store).Where(e => Domain(e) == domainId));
        }
    }

    public static readonly Kind<LabelledWhitelistEntry> Labelled = new(s => s.LabelledWhitelist, s => s.FinalLabelledWhitelist, e => e.TopLevelDomainId, (e, domainId, id) => (e.TopLevelDomainId, e.Id) = (domainId, id),
        e => Merkle.LabelledLeaf(e.Address, e.Label), (a, b) => a.Label.Equals(b.Label, StringComparison.OrdinalIgnoreCase) && Store.SameAddress(a.Address, b.Address));
    public static readonly Kind<MaxQuantityWhitelistEntry> MaxQuantity = new(s => s.MaxQuantityWhitelist, s => s.FinalMaxQuantityWhitelist, e => e.TopLevelDomainId, (e, domainId, id) => (e.TopLevelDomainId, e.Id) = (domainId, id),
        e => Merkle.MaxQuantityLeaf(e.Address), (a, b) => Store.SameAddress(a.Address, b.Address));

    public static void MapAllowlistApi(this IEndpointRouteBuilder app)
    {
        var api = app.MapApi("Authenticated").RequireWallet();
        api.MapPost("/SetTopLevelDomainWhitelistType", (Call c) => { Owned(c, c.Arg<int>("domainId")).WhitelistType = c.Arg<WhitelistType>("whitelistType"); return Api.Ok(); });
        api.MapPost("/GetMerkleRootForDomain", (Call c) => Api.Ok(c.Store.Domains.First(d => d.TokenId == c.Arg<BigInteger>("tokenId")).MerkleRoot.HexToByteArray()));
        api.MapKind("Labelled", Labelled);
        api.MapKind("MaxQuantity", MaxQuantity);
    }

    private static void MapKind<T>(this RouteGroupBuilder api, string name, Kind<T> kind) where T : IHasId
    {
        api.MapPost($"/GetPaged{name}WhitelistEntries", (Call c) => Api.Ok(kind.Rows(c.Store).Where(e => kind.Domain(e) == c.Arg<int>("domainId")).ToPage(c.Arg<PageRequest>("request"))));
        // The new entry's id, 0 for a duplicate; in bulk, how many were added.
        api.MapPost($"/Add{name}WhitelistEntry", (Call c) => c.Arg<T>("entry") is { } entry ? Api.Ok(Add(c, kind, [entry], kind.Domain(entry)).FirstOrDefault()?.Id ?? 0) : Api.Fail("No entry"));
        api.MapPost($"/AddBulk{name}WhitelistEntries", (Call c) => Api.Ok(Add(c, kind, c.Arg<List<T>>("entries") ?? [], c.Arg<int>("topLevelDomainId")).Count));
        api.MapPost($"/Edit{name}WhitelistEntry", (Call c) =>
        {
            var entry = c.Arg<T>("entry");
            var rows = kind.Rows(c.Store);
            var index = rows.FindIndex(r => r.Id == entry.Id && kind.Domain(r) == kind.Domain(entry));
            if (index < 0) return Api.Fail("Whitelist entry not found");
            Owned(c, kind.Domain(entry));
            Validator.ValidateObject(entry, new ValidationContext(entry), true);
            if (rows.Any(r => r.Id != entry.Id && kind.Domain(r) == kind.Domain(entry) && kind.Same(r, entry))) return Api.Fail("This whitelist entry already exists");
            rows[index] = entry; // replaced, not changed: the finalised lists share the rows
            return Api.Ok();
        });
        api.MapPost($"/Remove{name}WhitelistEntry", (Call c) =>
        {
            var entry = kind.Rows(c.Store).FirstOrDefault(r => r.Id == c.Arg<int>("entryId"));
            if (entry == null) return Api.Fail("Whitelist entry not found");
            Owned(c, kind.Domain(entry));
            kind.Rows(c.Store).Remove(entry);
            return Api.Ok();
        });
        api.MapPost($"/RemoveAll{name}WhitelistEntriesForTopLevelDomain", (Call c) => Replace(c, kind, []));
        api.MapPost($"/Revert{name}WhitelistData", (Call c) => Replace(c, kind, kind.Final(c.Store)));
        api.MapPost($"/GetMerkleRootFor{name}WhitelistEntries", (Call c) => Api.Ok(kind.Root(c.Store, c.Arg<int>("domainId"))));
        api.MapPost($"/GetCurrentAndProposedMerkleRootFor{name}WhitelistEntries", (Call c) => Api.Ok(new CurrentAndProposedMerkleRootsResult
        {
            CurrentMerkleRoot = c.Store.Domains.First(d => d.Id == c.Arg<int>("domainId")).MerkleRoot,
            ProposedMerkleRoot = kind.Root(c.Store, c.Arg<int>("domainId")),
        }));
    }

    /// <summary>The domain, when the caller owns it: only the owner may change its allowlists.</summary>
    private static DomainRow Owned(Call c, int domainId)
    {
        var domain = c.Store.Domains.FirstOrDefault(d => d.Id == domainId) ?? throw new InvalidOperationException($"Domain {domainId} not found");
        return Store.SameAddress(domain.Owner, c.Wallet.Address) ? domain : throw new InvalidOperationException($"{c.Wallet.Address} does not own {domain.Label}.eth");
    }

    /// <summary>Adds the entries the domain does not list yet (all must be valid) and answers those added.</summary>
    private static List<T> Add<T>(Call c, Kind<T> kind, List<T> entries, int domainId) where T : IHasId
    {
        Owned(c, domainId);
        entries.ForEach(e => Validator.ValidateObject(e, new ValidationContext(e), true));
        var rows = kind.Rows(c.Store);
        var added = new List<T>();
        foreach (var entry in entries.Where(e => !rows.Any(r => kind.Domain(r) == domainId && kind.Same(r, e))))
        {
            // Ids stay unique across both lists, as a reverted row comes back with its own.
            kind.Place(entry, domainId, Store.NextId(rows.Concat(kind.Final(c.Store))));
            rows.Add(entry);
            added.Add(entry);
        }
        return added;
    }

    /// <summary>The domain's stored entries become its entries in source.</summary>
    private static IResult Replace<T>(Call c, Kind<T> kind, List<T> source) where T : IHasId
    {
        var domainId = Owned(c, c.Arg<int>("domainId")).Id;
        var rows = kind.Rows(c.Store);
        rows.RemoveAll(e => kind.Domain(e) == domainId);
        rows.AddRange(source.Where(e => kind.Domain(e) == domainId));
        return Api.Ok();
    }
}
