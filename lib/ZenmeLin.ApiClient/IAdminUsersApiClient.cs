/*
 * Admin client for wallets. Each method posts its arguments as named JSON properties to
 * api/AdminUsers/{method}. GetWallet is the only single-object query.
 */
using Telerik.DataSource;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Database;

namespace ZenmeLin.ApiClient;

/// <summary>Wallet administration (route api/AdminUsers/...); needs AccessLevel.Admin.</summary>
public interface IAdminUsersApiClient
{
    Task<ApiResult<DataSourceResponse<Wallet>>> GetPagedWallets(DataSourceRequest request);
    Task<ApiResult<Wallet>> GetWallet(int userId);
    /// <summary>Stores a new wallet of that address with AccessLevel.Default.</summary>
    Task<ApiResult> CreateWallet(string address);
    Task<ApiResult> MockUser(int userId);
    Task<ApiResult> UpdateWalletAccessLevel(int walletId, AccessLevel accessLevel);
    Task<ApiResult> UpdateWalletNotes(int walletId, string? notes);
}

/// <summary>
/// Methods take their route names from CallerMemberName, so each interface method name must match a
/// server action.
/// </summary>
public class AdminUsersApiClient(HttpClient http, ApiCredentials credentials) : ApiClientBase(http, credentials, "AdminUsers"), IAdminUsersApiClient
{
    public Task<ApiResult<DataSourceResponse<Wallet>>> GetPagedWallets(DataSourceRequest request) => Post<DataSourceResponse<Wallet>>(new { request = ToPageRequest(request) });
    public Task<ApiResult<Wallet>> GetWallet(int userId) => Post<Wallet>(new { userId });
    public Task<ApiResult> CreateWallet(string address) => Post(new { address });
    public Task<ApiResult> MockUser(int userId) => Post(new { userId });
    /// <summary>
    /// The enum value is serialized with the shared ApiJson options, next to walletId in the same
    /// object.
    /// </summary>
    public Task<ApiResult> UpdateWalletAccessLevel(int walletId, AccessLevel accessLevel) => Post(new { walletId, accessLevel });
    public Task<ApiResult> UpdateWalletNotes(int walletId, string? notes) => Post(new { walletId, notes });
}
