namespace ZenmeLin.Web3Lib.Constants;

/// <summary>ENS facts the contracts rely on.</summary>
public static class Ens
{
    /// <summary>The suffix of names held by the .eth base registrar.</summary>
    public const string EthSuffix = ".eth";
}
