/*
 * Declares the asynchronous operations a transaction handler offers for domains and subdomains:
 * contract mapping, claiming, minting, locking, wrapping, redirecting, renewing, price and image
 * settings, approval, resolver setup and fund withdrawal. Every member returns a task of
 * Web3Result<string>, so callers await each call and read its outcome through that one wrapper
 * type.
 */
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using ZenmeLin.Common.Models.Contract;
using ZenmeLin.Web3Lib.Handlers;

namespace ZenmeLin.BlazorWasm.Handlers;

public interface ITransactionHandler
{
    Task<Web3Result<string>> AddContractMapping(ConfigureOfferingModel configureOfferingModel);
    Task<Web3Result<string>> ClaimSubdomain(BigInteger ensId, BigInteger nftId, string nftContract, string label);
    Task<Web3Result<string>> LockDomain(BigInteger tokenId);
    Task<Web3Result<string>> MintSubdomain(BigInteger tokenId, string label, BigInteger cost);
    /// <summary>
    /// Takes its proofs as a list of byte arrays plus an explicit mintTo recipient, whereas
    /// MintSubdomain takes a cost and no recipient.
    /// </summary>
    Task<Web3Result<string>> MintWhitelistSubdomain(BigInteger price, BigInteger domainId, string label, List<byte[]> proofs, string mintTo);
    Task<Web3Result<string>> RedirectDomain(BigInteger domainId, string address);
    Task<Web3Result<string>> RedirectSubdomain(BigInteger subdomainId, string address);
    Task<Web3Result<string>> RenewDomain(string domain, int days, BigInteger cost);
    Task<Web3Result<string>> SetController(string domain, string address);
    Task<Web3Result<string>> SetEnsApproval();
    Task<Web3Result<string>> SetReverseResolver(string name);
    Task<Web3Result<string>> SetSubdomainDefaultImageUri(BigInteger tokenId, string imageUri);
    Task<Web3Result<string>> SetSubdomainImageUri(string domain, string value);
    Task<Web3Result<string>> SetSubdomainMintPrice(BigInteger tokenId, BigInteger mintPrice);
    Task<Web3Result<string>> SetSubdomainRoyaltyPercent(BigInteger tokenId, BigInteger royalty);
    Task<Web3Result<string>> SetWhitelistMintPrice(BigInteger tokenId, BigInteger price);
    Task<Web3Result<string>> UnwrapDomain(BigInteger tokenId);
    /// <summary>
    /// Mixes units: the price arrives as a decimal named in ETH, while every other price here is a
    /// BigInteger, so any conversion happens behind this interface.
    /// </summary>
    Task<Web3Result<string>> UpdateMintPriceMaxMintAndMerkleRoot(BigInteger domainId, decimal priceEth, byte[] merkleRoot, int maxMint);
    Task<Web3Result<string>> WithdrawPrimarySalesFunds();
    Task<Web3Result<string>> WrapDomain(WrapDomainModel wrapDomainModel);
}
