namespace ZenmeLin.Common.Enums;

/// <summary>
/// Flags held by a wallet. Every signed-in wallet holds Default; the app's other user-level names
/// (Account, Basic, Connected, Wallet, ...) are aliases of Default. Admin and SiteAdmin are granted
/// per wallet. Default is declared after its aliases so that ToString() prints "Default".
/// Enum.GetValues lists each alias as a separate entry of value 1 (use .Distinct() for a list).
/// </summary>
[Flags]
public enum AccessLevel
{
    None = 0,

    Account = Default,
    Basic = Default,
    Connected = Default,
    Wallet = Default,
    WalletConnected = Default,
    WalletAuthenticated = Default,
    Authenticated = Default,
    Verified = Default,
    VerifiedAddress = Default,
    VerifiedEthereum = Default,
    /// <summary>Owner-only views check the owner themselves; the gate only needs a signed-in wallet.</summary>
    ContractOwner = Default,
    Default = 1,

    Admin = 2,
    SiteAdmin = 4,
}
