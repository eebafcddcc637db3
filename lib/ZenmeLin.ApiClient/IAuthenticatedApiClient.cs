using System.Numerics;
using Telerik.DataSource;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Contract;
using ZenmeLin.Common.Models.Database;

namespace ZenmeLin.ApiClient;

/// <summary>Calls for a signed-in wallet (route api/Authenticated/...). Amounts are in wei, roots and proofs Merkle (keccak) values.</summary>
public interface IAuthenticatedApiClient
{
    /// <summary>Answers how many entries were added (duplicates are skipped).</summary>
    Task<ApiResult<int>> AddBulkLabelledWhitelistEntries(int topLevelDomainId, List<LabelledWhitelistEntry> entries);
    /// <summary>Answers how many entries were added (duplicates are skipped).</summary>
    Task<ApiResult<int>> AddBulkMaxQuantityWhitelistEntries(int topLevelDomainId, List<MaxQuantityWhitelistEntry> entries);
    /// <summary>Answers the new entry's id, 0 when it is a duplicate.</summary>
    Task<ApiResult<int>> AddLabelledWhitelistEntry(LabelledWhitelistEntry entry);
    /// <summary>Answers the new entry's id, 0 when it is a duplicate.</summary>
    Task<ApiResult<int>> AddMaxQuantityWhitelistEntry(MaxQuantityWhitelistEntry entry);
    /// <summary>domain: bare label. Rent in wei for totalDays.</summary>
    Task<ApiResult<BigInteger>> CalculateEnsRentPrice(string domain, int totalDays);
    /// <summary>fullName: "sub.domain.eth"; true when no one holds the ENS name.</summary>
    Task<ApiResult<bool>> CheckEnsAvailable(string fullName);
    /// <summary>names: "label.domain" without ".eth"; answers each name sent.</summary>
    Task<ApiResult<Dictionary<string, bool>>> CheckEnsAvailableBulk(IEnumerable<string> names);
    /// <summary>fullName: "sub.domain.eth"; true when the subdomain is not minted.</summary>
    Task<ApiResult<bool>> CheckSubdomainAvailability(string fullName);
    Task<ApiResult<SubdomainAvailabilityAndPriceResult>> CheckSubdomainAvailabilityAndPrice(CheckSubdomainAvailabilityAndPriceRequest request);
    Task<ApiResult> EditLabelledWhitelistEntry(LabelledWhitelistEntry entry);
    Task<ApiResult> EditMaxQuantityWhitelistEntry(MaxQuantityWhitelistEntry entry);
    Task<ApiResult<CurrentAndProposedMerkleRootsResult>> GetCurrentAndProposedMerkleRootForLabelledWhitelistEntries(int domainId);
    Task<ApiResult<CurrentAndProposedMerkleRootsResult>> GetCurrentAndProposedMerkleRootForMaxQuantityWhitelistEntries(int domainId);
    Task<ApiResult<BigInteger>> GetDepositCost(BigInteger tokenId);
    /// <summary>domain: "name.eth"; the controller address.</summary>
    Task<ApiResult<string>> GetDomainController(string domain);
    /// <summary>Owner address of the .eth token.</summary>
    Task<ApiResult<string>> GetDomainOwner(BigInteger tokenId);
    /// <summary>Rules contract address keyed by token id as HexBigInteger.HexValue ("0x" + lowercase hex).</summary>
    Task<ApiResult<Dictionary<string, string>>> GetDomainsRegistrationRules(IEnumerable<BigInteger> tokenIds);
    /// <summary>The .eth names the caller holds in the ENS registry (not the wrapped ones).</summary>
    Task<ApiResult<List<DomainInfo>>> GetEnsDomainsForUser();
    /// <summary>The caller's entries on the domain's finalised allowlist.</summary>
    Task<ApiResult<List<LabelledWhitelistEntry>>> GetFinalLabelledWhitelistEntriesForAddressAndDomain(int domainId);
    Task<ApiResult<MaxQuantityWhitelistEntryStateForAddressAndDomain>> GetFinalMaxQuantityWhitelistEntriesForAddressAndDomain(int domainId, BigInteger tokenId);
    /// <summary>The linked domains whose .eth name the caller holds.</summary>
    Task<ApiResult<List<LinkedDomain>>> GetLinkedDomainsForUser();
    /// <summary>The root on chain (32 bytes).</summary>
    Task<ApiResult<byte[]>> GetMerkleRootForDomain(BigInteger tokenId);
    /// <summary>The root of the stored allowlist, 0x hex.</summary>
    Task<ApiResult<string>> GetMerkleRootForLabelledWhitelistEntries(int domainId);
    /// <summary>The root of the stored allowlist, 0x hex.</summary>
    Task<ApiResult<string>> GetMerkleRootForMaxQuantityWhitelistEntries(int domainId);
    /// <summary>domain: "name.eth".</summary>
    Task<ApiResult<OfferedDomainConfigResult>> GetOfferedDomainConfig(string domain);
    /// <summary>The caller's withdrawable primary sales funds.</summary>
    Task<ApiResult<BigInteger>> GetOwnerFunds();
    Task<ApiResult<DataSourceResponse<LabelledWhitelistEntry>>> GetPagedLabelledWhitelistEntries(int domainId, DataSourceRequest request);
    Task<ApiResult<DataSourceResponse<MaxQuantityWhitelistEntry>>> GetPagedMaxQuantityWhitelistEntries(int domainId, DataSourceRequest request);
    /// <summary>Proof for the caller's (label, address) leaf of the finalised allowlist.</summary>
    Task<ApiResult<List<byte[]>>> GetProofsForLabelledWhitelistEntry(int domainId, string label);
    /// <summary>Proof for the caller's address leaf of the finalised allowlist.</summary>
    Task<ApiResult<List<byte[]>>> GetProofsForMaxQuantityWhitelistEntry(int domainId);
    Task<ApiResult<List<Subdomain>>> GetSubdomainsForOwner();
    Task<ApiResult<SubdomainsImageAndPrettyNamesResult>> GetSubdomainsImageAndPrettyNames(GetSubdomainsImageAndPrettyNamesRequest request);
    /// <summary>The wrapped domains the caller owns.</summary>
    Task<ApiResult<List<TokenInfo>>> GetTokenInfosForUser();
    Task<ApiResult<BigInteger>> GetWhitelistDomainMintPrice(BigInteger tokenId);
    /// <summary>Whether the caller approved the main contract for their ENS tokens.</summary>
    Task<ApiResult<bool>> IsEnsApproved();
    Task<ApiResult> RemoveAllLabelledWhitelistEntriesForTopLevelDomain(int domainId);
    Task<ApiResult> RemoveAllMaxQuantityWhitelistEntriesForTopLevelDomain(int domainId);
    Task<ApiResult> RemoveLabelledWhitelistEntry(int entryId);
    Task<ApiResult> RemoveMaxQuantityWhitelistEntry(int entryId);
    /// <summary>The address fullName ("x.eth" or "sub.x.eth") resolves to.</summary>
    Task<ApiResult<string>> ResolveEns(string fullName);
    /// <summary>Resolved address keyed by TokenInfo.Domain.</summary>
    Task<ApiResult<Dictionary<string, string>>> ResolveEnsBulk(List<TokenInfo> tokenInfos);
    /// <summary>Puts the stored allowlist back to the finalised one.</summary>
    Task<ApiResult> RevertLabelledWhitelistData(int domainId);
    Task<ApiResult> RevertMaxQuantityWhitelistData(int domainId);
    /// <summary>The address's reverse ENS name, or its shortened form when it has none.</summary>
    Task<ApiResult<string>> ReverseResolve(string address);
    Task<ApiResult> SetTopLevelDomainWhitelistType(int domainId, WhitelistType whitelistType);
}

public class AuthenticatedApiClient(HttpClient http, ApiCredentials credentials) : ApiClientBase(http, credentials, "Authenticated"), IAuthenticatedApiClient
{
    public Task<ApiResult<int>> AddBulkLabelledWhitelistEntries(int topLevelDomainId, List<LabelledWhitelistEntry> entries) => Post<int>(new { topLevelDomainId, entries });
    public Task<ApiResult<int>> AddBulkMaxQuantityWhitelistEntries(int topLevelDomainId, List<MaxQuantityWhitelistEntry> entries) => Post<int>(new { topLevelDomainId, entries });
    public Task<ApiResult<int>> AddLabelledWhitelistEntry(LabelledWhitelistEntry entry) => Post<int>(new { entry });
    public Task<ApiResult<int>> AddMaxQuantityWhitelistEntry(MaxQuantityWhitelistEntry entry) => Post<int>(new { entry });
    public Task<ApiResult<BigInteger>> CalculateEnsRentPrice(string domain, int totalDays) => Post<BigInteger>(new { domain, totalDays });
    public Task<ApiResult<bool>> CheckEnsAvailable(string fullName) => Post<bool>(new { fullName });
    public Task<ApiResult<Dictionary<string, bool>>> CheckEnsAvailableBulk(IEnumerable<string> names) => Post<Dictionary<string, bool>>(new { names = names.ToList() });
    public Task<ApiResult<bool>> CheckSubdomainAvailability(string fullName) => Post<bool>(new { fullName });
    public Task<ApiResult<SubdomainAvailabilityAndPriceResult>> CheckSubdomainAvailabilityAndPrice(CheckSubdomainAvailabilityAndPriceRequest request) => Post<SubdomainAvailabilityAndPriceResult>(new { request });
    public Task<ApiResult> EditLabelledWhitelistEntry(LabelledWhitelistEntry entry) => Post(new { entry });
    public Task<ApiResult> EditMaxQuantityWhitelistEntry(MaxQuantityWhitelistEntry entry) => Post(new { entry });
    public Task<ApiResult<CurrentAndProposedMerkleRootsResult>> GetCurrentAndProposedMerkleRootForLabelledWhitelistEntries(int domainId) => Post<CurrentAndProposedMerkleRootsResult>(new { domainId });
    public Task<ApiResult<CurrentAndProposedMerkleRootsResult>> GetCurrentAndProposedMerkleRootForMaxQuantityWhitelistEntries(int domainId) => Post<CurrentAndProposedMerkleRootsResult>(new { domainId });
    public Task<ApiResult<BigInteger>> GetDepositCost(BigInteger tokenId) => Post<BigInteger>(new { tokenId });
    public Task<ApiResult<string>> GetDomainController(string domain) => Post<string>(new { domain });
    public Task<ApiResult<string>> GetDomainOwner(BigInteger tokenId) => Post<string>(new { tokenId });
    public Task<ApiResult<Dictionary<string, string>>> GetDomainsRegistrationRules(IEnumerable<BigInteger> tokenIds) => Post<Dictionary<string, string>>(new { tokenIds = tokenIds.ToList() });
    public Task<ApiResult<List<DomainInfo>>> GetEnsDomainsForUser() => Post<List<DomainInfo>>(new { });
    public Task<ApiResult<List<LabelledWhitelistEntry>>> GetFinalLabelledWhitelistEntriesForAddressAndDomain(int domainId) => Post<List<LabelledWhitelistEntry>>(new { domainId });
    public Task<ApiResult<MaxQuantityWhitelistEntryStateForAddressAndDomain>> GetFinalMaxQuantityWhitelistEntriesForAddressAndDomain(int domainId, BigInteger tokenId)
        => Post<MaxQuantityWhitelistEntryStateForAddressAndDomain>(new { domainId, tokenId });
    public Task<ApiResult<List<LinkedDomain>>> GetLinkedDomainsForUser() => Post<List<LinkedDomain>>(new { });
    public Task<ApiResult<byte[]>> GetMerkleRootForDomain(BigInteger tokenId) => Post<byte[]>(new { tokenId });
    public Task<ApiResult<string>> GetMerkleRootForLabelledWhitelistEntries(int domainId) => Post<string>(new { domainId });
    public Task<ApiResult<string>> GetMerkleRootForMaxQuantityWhitelistEntries(int domainId) => Post<string>(new { domainId });
    public Task<ApiResult<OfferedDomainConfigResult>> GetOfferedDomainConfig(string domain) => Post<OfferedDomainConfigResult>(new { domain });
    public Task<ApiResult<BigInteger>> GetOwnerFunds() => Post<BigInteger>(new { });
    public Task<ApiResult<DataSourceResponse<LabelledWhitelistEntry>>> GetPagedLabelledWhitelistEntries(int domainId, DataSourceRequest request)
        => Post<DataSourceResponse<LabelledWhitelistEntry>>(new { domainId, request = ToPageRequest(request) });
    public Task<ApiResult<DataSourceResponse<MaxQuantityWhitelistEntry>>> GetPagedMaxQuantityWhitelistEntries(int domainId, DataSourceRequest request)
        => Post<DataSourceResponse<MaxQuantityWhitelistEntry>>(new { domainId, request = ToPageRequest(request) });
    public Task<ApiResult<List<byte[]>>> GetProofsForLabelledWhitelistEntry(int domainId, string label) => Post<List<byte[]>>(new { domainId, label });
    public Task<ApiResult<List<byte[]>>> GetProofsForMaxQuantityWhitelistEntry(int domainId) => Post<List<byte[]>>(new { domainId });
    public Task<ApiResult<List<Subdomain>>> GetSubdomainsForOwner() => Post<List<Subdomain>>(new { });
    public Task<ApiResult<SubdomainsImageAndPrettyNamesResult>> GetSubdomainsImageAndPrettyNames(GetSubdomainsImageAndPrettyNamesRequest request) => Post<SubdomainsImageAndPrettyNamesResult>(new { request });
    public Task<ApiResult<List<TokenInfo>>> GetTokenInfosForUser() => Post<List<TokenInfo>>(new { });
    public Task<ApiResult<BigInteger>> GetWhitelistDomainMintPrice(BigInteger tokenId) => Post<BigInteger>(new { tokenId });
    public Task<ApiResult<bool>> IsEnsApproved() => Post<bool>(new { });
    public Task<ApiResult> RemoveAllLabelledWhitelistEntriesForTopLevelDomain(int domainId) => Post(new { domainId });
    public Task<ApiResult> RemoveAllMaxQuantityWhitelistEntriesForTopLevelDomain(int domainId) => Post(new { domainId });
    public Task<ApiResult> RemoveLabelledWhitelistEntry(int entryId) => Post(new { entryId });
    public Task<ApiResult> RemoveMaxQuantityWhitelistEntry(int entryId) => Post(new { entryId });
    public Task<ApiResult<string>> ResolveEns(string fullName) => Post<string>(new { fullName });
    public Task<ApiResult<Dictionary<string, string>>> ResolveEnsBulk(List<TokenInfo> tokenInfos) => Post<Dictionary<string, string>>(new { tokenInfos });
    public Task<ApiResult> RevertLabelledWhitelistData(int domainId) => Post(new { domainId });
    public Task<ApiResult> RevertMaxQuantityWhitelistData(int domainId) => Post(new { domainId });
    public Task<ApiResult<string>> ReverseResolve(string address) => Post<string>(new { address });
    public Task<ApiResult> SetTopLevelDomainWhitelistType(int domainId, WhitelistType whitelistType) => Post(new { domainId, whitelistType });
}
