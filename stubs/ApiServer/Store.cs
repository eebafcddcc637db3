// Stand-in for the site's API server database and the chain's state: everything in memory, seeded from seed.json.
using System.Numerics;
using System.Text.Json;
using Nethereum.Hex.HexConvertors.Extensions;
using Nethereum.Util;
using ZenmeLin.Common;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Database;

namespace ApiServer;

/// <summary>
/// The whole state, one list per kind of row; seed.json has one property per list (camelCase, read with
/// ApiJson.Options, so enums are numbers and BigIntegers strings). An area adds its kind as a property here
/// (or in a `partial class Store` in its own file) and its rows to seed.json. API endpoints and chain handlers
/// run under `lock (store.Sync)`; other code that reads or writes takes it too.
/// </summary>
public partial class Store
{
    public List<Wallet> Wallets { get; set; } = new();
    public List<Content> Contents { get; set; } = new();
    public List<Faq> Faqs { get; set; } = new();
    /// <summary>Wrapped domains: the site's TopLevelDomain rows plus their token's on-chain data.</summary>
    public List<DomainRow> Domains { get; set; } = new();
    public List<Subdomain> Subdomains { get; set; } = new();
    public List<LabelledWhitelistEntry> LabelledWhitelist { get; set; } = new();
    public List<MaxQuantityWhitelistEntry> MaxQuantityWhitelist { get; set; } = new();
    /// <summary>
    /// The allowlist entries each domain's on-chain Merkle root was built from (what the chain holds); the two
    /// lists above are the owner's stored, possibly changed, lists. The seed's stored lists count as submitted.
    /// </summary>
    public List<LabelledWhitelistEntry> FinalLabelledWhitelist { get; set; } = new();
    public List<MaxQuantityWhitelistEntry> FinalMaxQuantityWhitelist { get; set; } = new();
    public List<LinkedDomain> LinkedDomains { get; set; } = new();
    /// <summary>The ENS registry: every .eth name with its owner (a wrapped one is held by the contract).</summary>
    public List<EnsName> EnsNames { get; set; } = new();
    /// <summary>ENS reverse records: an address's primary name.</summary>
    public List<ReverseRecord> ReverseRecords { get; set; } = new();
    /// <summary>NFTs of the linked collections, per owner.</summary>
    public List<Nft> Nfts { get; set; } = new();

    public Lock Sync { get; } = new();

    public static Store Load(string path)
    {
        var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), ApiJson.Options)!;
        // Token ids follow from the names, so the seed may leave them out.
        foreach (var d in store.Domains.Where(d => d.TokenId.IsZero)) d.TokenId = LabelHash(d.Label);
        foreach (var s in store.Subdomains.Where(s => s.TokenId is null || s.TokenId.Value.IsZero)) s.TokenId = NameHash(s.FullDomain);
        foreach (var l in store.LinkedDomains.Where(l => l.EnsId.IsZero)) l.EnsId = LabelHash(l.DomainName[..^4]);
        store.FinalLabelledWhitelist = store.LabelledWhitelist.ToList();
        store.FinalMaxQuantityWhitelist = store.MaxQuantityWhitelist.ToList();
        foreach (var d in store.Domains) d.MerkleRoot = store.FinalMerkleRoot(d);
        return store;
    }

    /// <summary>seed.json from the content root, else from the build output.</summary>
    public static Store Load(IWebHostEnvironment env) => Load(new[] { env.ContentRootPath, AppContext.BaseDirectory }
        .Select(d => Path.Combine(d, "seed.json")).FirstOrDefault(File.Exists) ?? throw new FileNotFoundException("seed.json not found"));

    public static bool SameAddress(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    public static int NextId<T>(IEnumerable<T> rows) where T : ZenmeLin.Common.Models.Interfaces.IHasId => rows.Select(r => r.Id).DefaultIfEmpty().Max() + 1;
    /// <summary>ENS token id of a .eth label (uint256 of keccak(label)).</summary>
    public static BigInteger LabelHash(string label) => new BigInteger(Sha3Keccack.Current.CalculateHash(System.Text.Encoding.UTF8.GetBytes(label)), isUnsigned: true, isBigEndian: true);
    public static BigInteger NameHash(string name) => new BigInteger(new Nethereum.Contracts.Standards.ENS.EnsUtil().GetNameHash(name).HexToByteArray(), isUnsigned: true, isBigEndian: true);

    public Wallet? FindWallet(string address) => Wallets.FirstOrDefault(w => SameAddress(w.Address, address));

    /// <summary>The stored wallet of an address; an unknown one is stored with AccessLevel.Default.</summary>
    public Wallet WalletFor(string address)
    {
        lock (Sync)
        {
            if (FindWallet(address) is { } known) return known;
            var wallet = new Wallet { Id = NextId(Wallets), Address = Utils.ToChecksumAddress(address), AccessLevel = AccessLevel.Default, Created = DateTime.UtcNow, Updated = DateTime.UtcNow };
            Wallets.Add(wallet);
            return wallet;
        }
    }

    /// <summary>The root of a domain's finalised allowlist, by its finalised type (zero when it has none).</summary>
    public string FinalMerkleRoot(DomainRow domain) => Merkle.Root(domain.FinalisedWhitelistType switch
    {
        WhitelistType.Labelled => FinalLabelledWhitelist.Where(e => e.TopLevelDomainId == domain.Id).Select(e => Merkle.LabelledLeaf(e.Address, e.Label)),
        WhitelistType.MaxQuantity => FinalMaxQuantityWhitelist.Where(e => e.TopLevelDomainId == domain.Id).Select(e => Merkle.MaxQuantityLeaf(e.Address)),
        _ => Enumerable.Empty<byte[]>()
    }).ToHex(true);

    public string? ReverseName(string? address) => ReverseRecords.FirstOrDefault(r => SameAddress(r.Address, address))?.Name;

    /// <summary>The primary ENS name of an address, else the shortened address.</summary>
    public string EnsOrPrettyName(string? address) => ReverseName(address) ?? address.ToPrettyName();

    /// <summary>The owner of a full name: a wrapped domain's owner, a .eth name's owner in the ENS registry, or a subdomain's owner.</summary>
    public string? OwnerOf(string name) =>
        Domains.FirstOrDefault(d => !d.Withdrawn && (d.Label + ".eth").Equals(name, StringComparison.OrdinalIgnoreCase))?.Owner
        ?? FindEnsName(name)?.Owner
        ?? Subdomains.FirstOrDefault(s => s.FullDomain.Equals(name, StringComparison.OrdinalIgnoreCase))?.Owner;
}

/// <summary>A wrapped domain: the site's row plus what only the chain holds.</summary>
public class DomainRow : TopLevelDomain
{
    /// <summary>Allowlist Merkle root on the registration rules contract (0x hex, 32 bytes; zero when none); at load, the root of the finalised allowlist.</summary>
    public string MerkleRoot { get; set; } = "0x" + new string('0', 64);
    /// <summary>Mints per allowlisted address for a MaxQuantity allowlist.</summary>
    public int MaxMint { get; set; }
}

/// <summary>A .eth name in the ENS registry. Expiry in unix seconds.</summary>
public class EnsName
{
    public string Name { get; set; } = "";
    public string Owner { get; set; } = "";
    public string? Controller { get; set; }
    public string? ResolvedAddress { get; set; }
    public long Expiry { get; set; }
}

public class ReverseRecord
{
    public string Address { get; set; } = "";
    public string Name { get; set; } = "";
}

public class Nft
{
    public string Contract { get; set; } = "";
    public BigInteger TokenId { get; set; }
    public string Owner { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Image { get; set; }
}
