namespace ZenmeLin.Web3Lib;

/// <summary>The chain the site works on and the addresses of the contracts it calls.</summary>
public interface IEthChainConfig
{
    int ChainId { get; }
    string ChainName { get; }
    /// <summary>Block explorer root, ending with "/" (links append "tx/{hash}" or "address/{addr}").</summary>
    string EtherscanBaseUrl { get; }
    /// <summary>Main contract: wraps .eth names and mints their subdomains.</summary>
    string ContractAddress { get; }
    string WrappedContractAddress { get; }
    /// <summary>Maps a linked domain to NFT contracts whose holders claim subdomains.</summary>
    string GenericMapper { get; }
    string WhitelistRegistrationRules { get; }
    string DefaultRegistrationRules { get; }
    /// <summary>The .eth base registrar (ERC-721 of .eth names).</summary>
    string ENSAddress { get; }
    string ENSEthRegistrar { get; }
    string ENSReverseRegistrar { get; }
    string OpenseaItemUrlPrefix { get; }
    string LooksrareItemUrlPrefix { get; }
    string X2y2ItemUrlPrefix { get; }
}

/// <summary>Bound by the app from the configuration section "EthChainConfig".</summary>
public class EthChainConfig : IEthChainConfig
{
    public int ChainId { get; set; }
    public string ChainName { get; set; } = "";
    public string EtherscanBaseUrl { get; set; } = "";
    public string ContractAddress { get; set; } = "";
    public string WrappedContractAddress { get; set; } = "";
    public string GenericMapper { get; set; } = "";
    public string WhitelistRegistrationRules { get; set; } = "";
    public string DefaultRegistrationRules { get; set; } = "";
    public string ENSAddress { get; set; } = "";
    public string ENSEthRegistrar { get; set; } = "";
    public string ENSReverseRegistrar { get; set; } = "";
    public string OpenseaItemUrlPrefix { get; set; } = "";
    public string LooksrareItemUrlPrefix { get; set; } = "";
    public string X2y2ItemUrlPrefix { get; set; } = "";
}
