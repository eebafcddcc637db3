/*
 * Client for the public API area. Authenticate is the only stateful call: it writes or clears the
 * shared ApiCredentials that every client applies to its requests. All other calls post their
 * arguments as named JSON properties and return typed results. BigInteger arguments and results
 * pass through the ApiJson converter, so token ids travel as decimal strings. Paged queries send
 * the grid's page and sorts through ToPageRequest, and some also send extra arguments.
 */
using System.Numerics;
using Telerik.DataSource;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Contract;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Common.Models.NftApi;

namespace ZenmeLin.ApiClient;

/// <summary>Calls anyone may make (route api/Public/...).</summary>
public interface IApiClient
{
    /// <summary>Signs in; on success all clients send these credentials. Answers the stored wallet.</summary>
    Task<ApiResult<Wallet>> Authenticate(AuthenticationInformation authenticationInformation);
    /// <summary>
    /// Only clears the stored credentials and makes no request.
    /// </summary>
    void ClearAuthenticationInformation();
    Task<ApiResult<List<Content>>> GetContentByKeys(List<string> keys);
    /// <summary>Address to ENS name, or its shortened form when it has none.</summary>
    Task<ApiResult<Dictionary<string, string>>> GetAddressEnsOrPrettyNames(List<string> addresses);
    /// <summary>The registration rules contract address of a wrapped domain.</summary>
    Task<ApiResult<string>> GetDomainsRegistrationRules(BigInteger tokenId);
    Task<ApiResult<int>> GetEthTLSMinDurationInDays();
    Task<ApiResult<List<Faq>>> GetFaqs();
    /// <summary>label: the bare name, without ".eth".</summary>
    Task<ApiResult<LinkedDomain>> GetLinkedDomainByDomainName(string label);
    /// <summary>The NFTs the owner holds in those contracts.</summary>
    Task<ApiResult<List<NftInfo>>> GetNftsForOwner(string owner, List<string> contracts);
    /// <summary>
    /// search is sent as its own property, next to the Search that ToPageRequest takes from the
    /// grid's first filter value.
    /// </summary>
    Task<ApiResult<DataSourceResponse<LinkedDomain>>> GetPagedLinkedDomains(DataSourceRequest request, string? search);
    Task<ApiResult<DataSourceResponse<Subdomain>>> GetPagedSubdomainsForTopLevelDomain(DataSourceRequest request, BigInteger tokenId);
    Task<ApiResult<DataSourceResponse<TopLevelDomain>>> GetPagedTopLevelDomains(DataSourceRequest request);
    Task<ApiResult<List<TokenInfo>>> GetTokenInfos(List<BigInteger> tokenIds);
    Task<ApiResult<TopLevelDomain>> GetTopLevelDomainByLabel(string label);
}

public class PublicApiClient(HttpClient http, ApiCredentials credentials) : ApiClientBase(http, credentials, "Public"), IApiClient
{
    /// <summary>
    /// Credentials change only after the server answers.
    /// </summary>
    public async Task<ApiResult<Wallet>> Authenticate(AuthenticationInformation authenticationInformation)
    {
        var result = await Post<Wallet>(new { authenticationInformation });
        // A failed sign-in also drops any earlier credentials, so after a failure later calls go
        // out unauthenticated.
        if (result.Success) Credentials.Set(authenticationInformation);
        else Credentials.Clear();
        return result;
    }

    public void ClearAuthenticationInformation() => Credentials.Clear();

    public Task<ApiResult<List<Content>>> GetContentByKeys(List<string> keys) => Post<List<Content>>(new { keys });
    public Task<ApiResult<Dictionary<string, string>>> GetAddressEnsOrPrettyNames(List<string> addresses) => Post<Dictionary<string, string>>(new { addresses });
    /// <summary>
    /// tokenId is written as a decimal string by BigIntegerJsonConverter, not as a JSON number.
    /// </summary>
    public Task<ApiResult<string>> GetDomainsRegistrationRules(BigInteger tokenId) => Post<string>(new { tokenId });
    /// <summary>
    /// An empty anonymous object still sends a JSON body of {}, not an empty request.
    /// </summary>
    public Task<ApiResult<int>> GetEthTLSMinDurationInDays() => Post<int>(new { });
    public Task<ApiResult<List<Faq>>> GetFaqs() => Post<List<Faq>>(new { });
    public Task<ApiResult<LinkedDomain>> GetLinkedDomainByDomainName(string label) => Post<LinkedDomain>(new { label });
    public Task<ApiResult<List<NftInfo>>> GetNftsForOwner(string owner, List<string> contracts) => Post<List<NftInfo>>(new { owner, contracts });
    public Task<ApiResult<DataSourceResponse<LinkedDomain>>> GetPagedLinkedDomains(DataSourceRequest request, string? search)
        => Post<DataSourceResponse<LinkedDomain>>(new { request = ToPageRequest(request), search });
    public Task<ApiResult<DataSourceResponse<Subdomain>>> GetPagedSubdomainsForTopLevelDomain(DataSourceRequest request, BigInteger tokenId)
        => Post<DataSourceResponse<Subdomain>>(new { request = ToPageRequest(request), tokenId });
    public Task<ApiResult<DataSourceResponse<TopLevelDomain>>> GetPagedTopLevelDomains(DataSourceRequest request)
        => Post<DataSourceResponse<TopLevelDomain>>(new { request = ToPageRequest(request) });
    /// <summary>
    /// Each BigInteger in the list is written as a decimal string.
    /// </summary>
    public Task<ApiResult<List<TokenInfo>>> GetTokenInfos(List<BigInteger> tokenIds) => Post<List<TokenInfo>>(new { tokenIds });
    public Task<ApiResult<TopLevelDomain>> GetTopLevelDomainByLabel(string label) => Post<TopLevelDomain>(new { label });
}
