// Stand-in for the chain's state that wrapping and linking need: ENS approvals, the wrap fee and the mapper's flags.
using System.Numerics;
using ZenmeLin.Common.Models.Database;

namespace ApiServer;

public partial class Store
{
    /// <summary>The addresses that approved the main contract as operator of their ENS names.</summary>
    public List<string> EnsApprovals { get; set; } = new();
    /// <summary>The main contract's fee for wrapping a domain, in wei.</summary>
    public BigInteger DepositCost { get; set; } = BigInteger.Pow(10, 16);

    /// <summary>The .eth name with that token id (label hash).</summary>
    public EnsName? FindEnsName(BigInteger tokenId) => EnsNames.FirstOrDefault(e => LabelHash(e.Name[..^4]) == tokenId);
    public EnsName? FindEnsName(string? name) => EnsNames.FirstOrDefault(e => e.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
    public LinkedDomain? LinkedDomainOf(string? name) => LinkedDomains.FirstOrDefault(l => l.DomainName.Equals(name, StringComparison.OrdinalIgnoreCase));
}
