/*
 * Admin client for content blocks and FAQs. Each method wraps its arguments in an anonymous object
 * whose property names become the JSON keys the server binds, e.g. {"content": {...}} or {"id":
 * 5}. Paged queries send the grid request converted by ToPageRequest.
 */
using Telerik.DataSource;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Database;

namespace ZenmeLin.ApiClient;

/// <summary>Content and FAQ administration (route api/AdminContent/...); needs AccessLevel.Admin (FAQs: SiteAdmin).</summary>
public interface IAdminContentApiClient
{
    Task<ApiResult> AddContent(Content content);
    Task<ApiResult> UpdateContent(Content content);
    /// <summary>Matches on Key.</summary>
    Task<ApiResult> AddOrUpdateContent(Content content);
    Task<ApiResult> AddOrUpdateContents(List<Content> contents);
    Task<ApiResult> DeleteContent(int id);
    Task<ApiResult<DataSourceResponse<Content>>> GetPagedContents(DataSourceRequest request);
    Task<ApiResult> AddFaq(Faq faq);
    Task<ApiResult> UpdateFaq(Faq faq);
    Task<ApiResult> DeleteFaq(int id);
    Task<ApiResult<DataSourceResponse<Faq>>> GetPagedFaqs(DataSourceRequest request);
}

/// <summary>
/// "AdminContent" is the route area, so every call here posts to api/AdminContent/{method name}.
/// </summary>
public class AdminContentApiClient(HttpClient http, ApiCredentials credentials) : ApiClientBase(http, credentials, "AdminContent"), IAdminContentApiClient
{
    /// <summary>
    /// The property name content is the key in the posted JSON, so renaming the parameter changes
    /// what the server receives.
    /// </summary>
    public Task<ApiResult> AddContent(Content content) => Post(new { content });
    public Task<ApiResult> UpdateContent(Content content) => Post(new { content });
    public Task<ApiResult> AddOrUpdateContent(Content content) => Post(new { content });
    public Task<ApiResult> AddOrUpdateContents(List<Content> contents) => Post(new { contents });
    public Task<ApiResult> DeleteContent(int id) => Post(new { id });
    /// <summary>
    /// The grid request goes out as a PageRequest under the key request. The answer's Count is the
    /// total before paging.
    /// </summary>
    public Task<ApiResult<DataSourceResponse<Content>>> GetPagedContents(DataSourceRequest request) => Post<DataSourceResponse<Content>>(new { request = ToPageRequest(request) });
    public Task<ApiResult> AddFaq(Faq faq) => Post(new { faq });
    public Task<ApiResult> UpdateFaq(Faq faq) => Post(new { faq });
    public Task<ApiResult> DeleteFaq(int id) => Post(new { id });
    public Task<ApiResult<DataSourceResponse<Faq>>> GetPagedFaqs(DataSourceRequest request) => Post<DataSourceResponse<Faq>>(new { request = ToPageRequest(request) });
}
