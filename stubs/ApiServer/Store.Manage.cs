// Stand-in for the site's database and the chain's state: what the manage pages add (owners' sale funds, resolver text records).
using System.Numerics;

namespace ApiServer;

public partial class Store
{
    /// <summary>Primary sale funds in wei that the main contract holds for each domain owner (address → wei).</summary>
    public Dictionary<string, BigInteger> OwnerFunds { get; set; } = new();
    /// <summary>Resolver text records of names (e.g. a subdomain's "avatar").</summary>
    public List<TextRecord> TextRecords { get; set; } = new();

    public BigInteger FundsOf(string address) => OwnerFunds.FirstOrDefault(f => SameAddress(f.Key, address)).Value;

    public string? TextOf(string name, string key) => TextRecords.FirstOrDefault(t => t.Key == key && t.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Value;
}

public class TextRecord
{
    public string Name { get; set; } = "";
    public string Key { get; set; } = "";
    public string Value { get; set; } = "";
}
