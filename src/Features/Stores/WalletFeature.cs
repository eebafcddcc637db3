namespace ZenmeLin.BlazorWasm.Features.Stores;

/// <summary>
/// Registers the "Wallet" state slice, which starts disconnected.
/// </summary>
public class WalletFeature : Fluxor.Feature<WalletState>
{
    public override string GetName() => "Wallet";
    protected override WalletState GetInitialState() => new();
}
