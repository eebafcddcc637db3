namespace ZenmeLin.Common.Enums;

/// <summary>How subdomains of a wrapped domain are registered. The wrap form shows Open and Closed.</summary>
public enum RegistrationRules
{
    /// <summary>Public sale through the main contract (no registration rules contract).</summary>
    Open = 0,
    DoNotUseRegistrationRules = Open,
    /// <summary>Allowlist sale through the whitelist registration rules contract.</summary>
    Closed = 1,
    WhitelistMint = Closed,
}
