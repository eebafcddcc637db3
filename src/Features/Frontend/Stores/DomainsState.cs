namespace ZenmeLin.BlazorWasm.Features.Frontend.Stores;

public record DomainsState
{
    /// <summary>Whether the wallet approved the main contract for its ENS names.</summary>
    public bool EnsApproved { get; init; }
    /// <summary>The wallet's ENS domains; null until loaded or after ClearList.</summary>
    public List<DomainInfo>? Domains { get; init; }
}
