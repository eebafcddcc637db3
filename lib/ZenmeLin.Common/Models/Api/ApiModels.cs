using System.Numerics;

namespace ZenmeLin.Common.Models.Api;

/// <summary>A signed sign-in challenge; Address is the checksum address that signed it.</summary>
public record AuthenticationInformation(bool IsAuthenticated, string? Address, string? Challenge, string? Signature);

/// <summary>An ENS .eth domain of the wallet: Domain is the full name ("name.eth"), Label the bare name, TokenId its label hash.</summary>
public class DomainInfo
{
    public string Domain { get; set; } = "";
    public string Label { get; set; } = "";
    public BigInteger TokenId { get; set; }
}

/// <summary>A page of a list: Page is 1-based; PageSize &lt;= 0 means all rows; Search filters string properties.</summary>
public class PageRequest
{
    public int Page { get; set; } = 1;
    public int PageSize { get; set; }
    public List<PageSort> Sorts { get; set; } = new();
    public string? Search { get; set; }
}

public class PageSort
{
    public string Member { get; set; } = "";
    public bool Descending { get; set; }
}

public record CheckSubdomainAvailabilityAndPriceRequest(string Subdomain, string DomainLabel, BigInteger TokenId);

/// <summary>Answer to CheckSubdomainAvailabilityAndPrice; Price in wei.</summary>
public class SubdomainAvailabilityAndPriceResult
{
    public bool Available { get; set; }
    public BigInteger Price { get; set; }
}

public record SubdomainAndDomainId(string FullDomain, int TopLevelDomainId);

public record GetSubdomainsImageAndPrettyNamesRequest(List<string> Addresses, List<SubdomainAndDomainId> Subdomains);

/// <summary>PrettyNames: address (and "NAN") to ENS or shortened name; ImageUris: full subdomain name to image URI.</summary>
public class SubdomainsImageAndPrettyNamesResult
{
    public Dictionary<string, string> PrettyNames { get; set; } = new();
    public Dictionary<string, string> ImageUris { get; set; } = new();
}

/// <summary>Roots as 0x hex: Current is the one on chain, Proposed the one built from the stored allowlist.</summary>
public class CurrentAndProposedMerkleRootsResult
{
    public string? CurrentMerkleRoot { get; set; }
    public string? ProposedMerkleRoot { get; set; }
    public bool AreIdentical => string.Equals(CurrentMerkleRoot, ProposedMerkleRoot, StringComparison.OrdinalIgnoreCase);
}

public class MaxQuantityWhitelistEntryStateForAddressAndDomain
{
    public bool IsWhitelisted { get; set; }
    public int MaxMints { get; set; }
    public int MintsRemaining { get; set; }
}

/// <summary>Answer to GetOfferedDomainConfig: the linked domain's mapping as stored by the generic mapper.</summary>
public class OfferedDomainConfigResult
{
    /// <summary>True once the domain has a contract mapping.</summary>
    public bool Initialised { get; set; }
    public BigInteger EnsId { get; set; }
    public List<string> NftContracts { get; set; } = new();
    public bool NumericOnly { get; set; }
}
