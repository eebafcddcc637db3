/*
 * Nethereum call messages for the site's contracts, ENS, the generic mapper and the whitelist
 * rules contract. Nethereum encodes each one from the Function name and the Parameter attributes:
 * the ABI type strings and the order numbers form the signature and set the argument layout.
 * Changing a type string, an order number or a function name therefore changes the selector or the
 * calldata, while C# property names have no effect. uint256 values are BigInteger, addresses are
 * hex strings, and bytes32 values are byte arrays.
 */
using System.Numerics;
using Nethereum.ABI.FunctionEncoding.Attributes;
using Nethereum.Contracts;

// The functions the app calls on the site's contracts and on ENS. The ENS ones (setApprovalForAll,
// reclaim, setName, setText) have the standard ENS signatures, so their selectors are the real ones.
namespace ZenmeLin.Web3Lib.Contracts.FunctionMessages;

// --- main contract (IEthChainConfig.ContractAddress) ---

[Function("registerSubdomain")]
public class RegisterSubdomain : FunctionMessage
{
    /// <summary>
    /// uint256 values travel as BigInteger. Order 1 makes tokenId the first argument after the
    /// selector.
    /// </summary>
    [Parameter("uint256", "tokenId", 1)] public BigInteger TokenId { get; set; }
    [Parameter("string", "label", 2)] public string Label { get; set; }
}

/// <summary>
/// Wraps a domain with a royalty, mint price and default image URI. The contract defines how those
/// values are read.
/// </summary>
[Function("depositEns")]
public class DepositEns : FunctionMessage
{
    [Parameter("string", "label", 1)] public string Label { get; set; }
    [Parameter("uint256", "royalty", 2)] public BigInteger Royalty { get; set; }
    /// <summary>
    /// An integer uint256, so TopLevelDomain's decimal ether price has to be converted before it
    /// can be set here.
    /// </summary>
    [Parameter("uint256", "mintPrice", 3)] public BigInteger MintPrice { get; set; }
    [Parameter("string", "defaultImageUri", 4)] public string DefaultImageUri { get; set; }
}

[Function("depositEnsWithRegistrationRules")]
public class DepositEnsWithRegistrationRules : FunctionMessage
{
    [Parameter("string", "label", 1)] public string Label { get; set; }
    [Parameter("uint256", "royalty", 2)] public BigInteger Royalty { get; set; }
    [Parameter("uint256", "mintPrice", 3)] public BigInteger MintPrice { get; set; }
    [Parameter("string", "defaultImageUri", 4)] public string DefaultImageUri { get; set; }
    /// <summary>
    /// The fifth argument adds address to the signature, which gives this message its own selector
    /// apart from depositEns.
    /// </summary>
    [Parameter("address", "registrationStrategy", 5)] public string RegistrationStrategy { get; set; }
}

/// <summary>
/// Has no parameters, so the calldata is the selector alone.
/// </summary>
[Function("withdrawPrimarySalesFunds")]
public class WithdrawPrimarySalesFunds : FunctionMessage { }

[Function("lockDomain")]
public class LockDomain : FunctionMessage
{
    [Parameter("uint256", "tokenId", 1)] public BigInteger TokenId { get; set; }
}

[Function("setTldAddr")]
public class SetTldAddr : FunctionMessage
{
    [Parameter("uint256", "domainId", 1)] public BigInteger DomainId { get; set; }
    /// <summary>
    /// The ABI name is addr while the property is Address. Only the attribute matters for encoding.
    /// </summary>
    [Parameter("address", "addr", 2)] public string Address { get; set; }
}

[Function("setMintPrice")]
public class SetMintPrice : FunctionMessage
{
    [Parameter("uint256", "id", 1)] public BigInteger Id { get; set; }
    [Parameter("uint256", "price", 2)] public BigInteger Price { get; set; }
}

[Function("setRoyaltyPercent")]
public class SetRoyaltyPercent : FunctionMessage
{
    [Parameter("uint256", "tokenId", 1)] public BigInteger TokenId { get; set; }
    [Parameter("uint256", "percent", 2)] public BigInteger Percent { get; set; }
}

[Function("setSubdomainImageUri")]
public class SetSubdomainImageUri : FunctionMessage
{
    [Parameter("uint256", "tokenId", 1)] public BigInteger TokenId { get; set; }
    [Parameter("string", "uri", 2)] public string Uri { get; set; }
}

[Function("withdrawEns")]
public class WithdrawEns : FunctionMessage
{
    [Parameter("uint256", "tokenId", 1)] public BigInteger TokenId { get; set; }
}

[Function("setRedirect")]
public class SetRedirect : FunctionMessage
{
    [Parameter("uint256", "subdomainId", 1)] public BigInteger SubdomainId { get; set; }
    [Parameter("address", "addr", 2)] public string Address { get; set; }
}

/// <summary>Resolver text record; the main contract resolves its subdomains.</summary>
[Function("setText")]
public class SetText : FunctionMessage
{
    /// <summary>
    /// bytes32 takes a 32-byte array for the node.
    /// </summary>
    [Parameter("bytes32", "node", 1)] public byte[] Node { get; set; }
    [Parameter("string", "key", 2)] public string Key { get; set; }
    [Parameter("string", "value", 3)] public string Value { get; set; }
}

// --- ENS (.eth base registrar: IEthChainConfig.ENSAddress; reverse registrar: ENSReverseRegistrar) ---

[Function("setApprovalForAll")]
public class SetApprovalForAll : FunctionMessage
{
    [Parameter("address", "operator", 1)] public string Operator { get; set; }
    [Parameter("bool", "approved", 2)] public bool Approved { get; set; }
}

[Function("reclaim")]
public class Reclaim : FunctionMessage
{
    [Parameter("uint256", "id", 1)] public BigInteger Id { get; set; }
    /// <summary>
    /// The ABI parameter is owner even though the property is named Address.
    /// </summary>
    [Parameter("address", "owner", 2)] public string Address { get; set; }
}

/// <summary>
/// The second Function argument is the declared return type, bytes32, which Nethereum uses to
/// decode the output.
/// </summary>
[Function("setName", "bytes32")]
public class SetName : FunctionMessage
{
    [Parameter("string", "name", 1)] public string Name { get; set; }
}

// --- generic mapper (IEthChainConfig.GenericMapper) ---

[Function("addEnsContractMapping")]
public class AddEnsContractMapping : FunctionMessage
{
    /// <summary>
    /// string[] and address[] map to List&lt;string&gt;. The lists are encoded as dynamic arrays.
    /// </summary>
    [Parameter("string[]", "domainArray", 1)] public List<string> DomainArray { get; set; }
    [Parameter("uint256", "ensId", 2)] public BigInteger EnsId { get; set; }
    [Parameter("address[]", "nftContracts", 3)] public List<string> NftContracts { get; set; }
    [Parameter("bool", "numericOnly", 4)] public bool NumericOnly { get; set; }
    /// <summary>
    /// A plain ABI bool. What it does is defined by the mapper contract.
    /// </summary>
    [Parameter("bool", "overwriteUnusedSubdomains", 5)] public bool OverwriteUnusedSubdomains { get; set; }
}

[Function("claimSubdomain")]
public class ClaimSubdomain : FunctionMessage
{
    [Parameter("uint256", "ensId", 1)] public BigInteger EnsId { get; set; }
    [Parameter("uint256", "nftId", 2)] public BigInteger NftId { get; set; }
    [Parameter("address", "nftContract", 3)] public string NftContract { get; set; }
    [Parameter("string", "label", 4)] public string Label { get; set; }
}

// --- whitelist registration rules (IEthChainConfig.WhitelistRegistrationRules) ---

[Function("updateMintPriceMaxMintAndMerkleRoot")]
public class UpdateMintPriceMaxMintAndMerkleRoot : FunctionMessage
{
    [Parameter("uint256", "tokenId", 1)] public BigInteger TokenId { get; set; }
    [Parameter("uint256", "price", 2)] public BigInteger Price { get; set; }
    /// <summary>
    /// The Merkle root goes in as a 32-byte array.
    /// </summary>
    [Parameter("bytes32", "merkleRoot", 3)] public byte[] MerkleRoot { get; set; }
    [Parameter("uint256", "maxMint", 4)] public BigInteger MaxMint { get; set; }
}

[Function("registerSubdomainWhitelist")]
public class RegisterSubdomainWhitelist : FunctionMessage
{
    [Parameter("uint256", "domainId", 1)] public BigInteger DomainId { get; set; }
    [Parameter("string", "label", 2)] public string Label { get; set; }
    /// <summary>
    /// Each proof element must be a 32-byte array to match bytes32[].
    /// </summary>
    [Parameter("bytes32[]", "proofs", 3)] public List<byte[]> Proofs { get; set; }
    [Parameter("address", "mintTo", 4)] public string MintTo { get; set; }
}

[Function("updateMintPrices")]
public class UpdateMintPrices : FunctionMessage
{
    [Parameter("uint256", "tokenId", 1)] public BigInteger TokenId { get; set; }
    [Parameter("uint256", "price", 2)] public BigInteger Price { get; set; }
}
