namespace ZenmeLin.BlazorWasm.Features.Frontend.Stores;

/// <summary>
/// Registers the "Domains" state slice: the wallet's ENS domains and its approval, both unknown at start.
/// </summary>
public class DomainsFeature : Fluxor.Feature<DomainsState>
{
    public override string GetName() => "Domains";
    protected override DomainsState GetInitialState() => new();
}
