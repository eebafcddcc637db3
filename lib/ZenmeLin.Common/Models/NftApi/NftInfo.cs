namespace ZenmeLin.Common.Models.NftApi;

/// <summary>An NFT held by a wallet (shape of an NFT-API "owned NFT").</summary>
public class NftInfo
{
    public NftContractInfo Contract { get; set; } = new();
    public NftIdInfo Id { get; set; } = new();
    public string? Title { get; set; }
    public string? Description { get; set; }
    /// <summary>Image URL (may be ipfs://).</summary>
    public string? Image { get; set; }
}

public class NftContractInfo
{
    public string Address { get; set; } = "";
}

public class NftIdInfo
{
    /// <summary>Token id as 0x hex.</summary>
    public string TokenId { get; set; } = "0x0";
}
