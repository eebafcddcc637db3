// Stand-in for the site's database and the chain's state: what the domain pages read and the subdomain mints change.
using System.Numerics;
using Nethereum.Util;
using ZenmeLin.Common;
using ZenmeLin.Common.Models.Contract;
using ZenmeLin.Common.Models.Database;

namespace ApiServer;

public partial class Store
{
    /// <summary>The shortest ENS registration or renewal, in days.</summary>
    public const int EnsMinDurationInDays = 28;

    /// <summary>Allowlist mints each address has made on a max-quantity domain (the contract's count against MaxMint).</summary>
    public List<WhitelistMintCount> WhitelistMints { get; set; } = new();

    public static BigInteger Wei(decimal ether) => UnitConversion.Convert.ToWei(ether);

    public DomainRow DomainById(int id) => Domains.FirstOrDefault(d => d.Id == id) ?? throw new InvalidOperationException($"There is no domain {id}");
    /// <summary>The domain row of a token (a wrapped row before an earlier, withdrawn one).</summary>
    public DomainRow? FindByTokenId(BigInteger tokenId) => Domains.Where(d => d.TokenId == tokenId).OrderBy(d => d.Withdrawn).FirstOrDefault();
    public DomainRow DomainByTokenId(BigInteger tokenId) => FindByTokenId(tokenId) ?? throw new InvalidOperationException($"There is no domain with token id {tokenId}");
    public EnsName? EnsNameOf(string label) => FindEnsName(label + ".eth");
    public bool SubdomainTaken(string fullName) => Subdomains.Any(s => s.FullDomain.Equals(fullName, StringComparison.OrdinalIgnoreCase));

    /// <summary>The domain's token as the main contract reports it; the current holder is the ENS registry's owner of the name.</summary>
    public TokenInfo TokenInfoOf(DomainRow d, string contract) => new()
    {
        Id = d.TokenId, Domain = d.Label, Owner = d.Owner, Royalty = d.Royalty, Locked = d.Locked, Price = Wei(d.MintPrice), Image = d.DefaultImage,
        DomainHash = new Nethereum.Contracts.Standards.ENS.EnsUtil().GetNameHash(d.Label + ".eth"),
        CurrentAddress = EnsNameOf(d.Label)?.Owner ?? (d.Withdrawn ? d.Owner : contract), Expiry = EnsNameOf(d.Label)?.Expiry ?? 0,
    };

    /// <summary>ENS rent in wei for a .eth label: a yearly price by length (3, 4, 5+ characters) pro rata per day.</summary>
    public static BigInteger RentPrice(string label, int days) => Wei(label.Length switch { <= 3 => 0.2m, 4 => 0.05m, _ => 0.002m }) * days / 365;

    public int WhitelistMintsOf(int domainId, string address) => WhitelistMints.FirstOrDefault(m => m.TopLevelDomainId == domainId && SameAddress(m.Address, address))?.Count ?? 0;

    /// <summary>Mints label.domain.eth to owner and credits the paid value to the domain owner's funds.</summary>
    public void AddSubdomain(DomainRow d, string label, string owner, BigInteger paid)
    {
        var fullName = $"{label}.{d.Label}.eth";
        Subdomains.Add(new Subdomain { Id = NextId(Subdomains), Label = label, FullDomain = fullName, TokenId = NameHash(fullName), Owner = Utils.ToChecksumAddress(owner), TopLevelDomainId = d.Id, Created = DateTime.UtcNow, Updated = DateTime.UtcNow });
        d.SubdomainsCount++;
        var key = OwnerFunds.Keys.FirstOrDefault(k => SameAddress(k, d.Owner)) ?? d.Owner;
        OwnerFunds[key] = OwnerFunds.GetValueOrDefault(key) + paid;
    }
}

public class WhitelistMintCount
{
    public int TopLevelDomainId { get; set; }
    public string Address { get; set; } = "";
    public int Count { get; set; }
}
