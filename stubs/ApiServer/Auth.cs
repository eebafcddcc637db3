// Stand-in for the site's API server: sign-in by a signed challenge, and the caller's wallet from the X-Auth-* headers.
using System.Globalization;
using Nethereum.Signer;
using ZenmeLin.Common.Constants;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Database;

namespace ApiServer;

public static class Auth
{
    public const string NotAuthenticated = "Not authenticated";
    public const string NotAuthorised = "Not authorised";

    /// <summary>
    /// True when the signature recovers to the address, the challenge holds Authentication.Message and its first
    /// line (a "u" time) is younger than Authentication.ChallengeValidity.
    /// </summary>
    public static bool Verify(string? address, string? challenge, string? signature)
    {
        if (string.IsNullOrEmpty(address) || string.IsNullOrEmpty(challenge) || string.IsNullOrEmpty(signature)) return false;
        if (!challenge.Contains(Authentication.Message)) return false;
        if (!DateTime.TryParseExact(challenge.Split('\n')[0].Trim(), "u", CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal, out var issued)) return false;
        var age = DateTime.UtcNow - issued;
        if (age >= Authentication.ChallengeValidity || age < TimeSpan.FromMinutes(-5)) return false;
        try { return Store.SameAddress(new EthereumMessageSigner().EncodeUTF8AndEcRecover(challenge, signature), address); }
        catch (Exception) { return false; }
    }

    /// <summary>The caller's stored wallet from X-Auth-Address, X-Auth-Challenge (base64 UTF-8) and X-Auth-Signature; null if they do not verify.</summary>
    public static Wallet? Caller(HttpContext http)
    {
        var h = http.Request.Headers;
        string? challenge;
        try { challenge = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(h["X-Auth-Challenge"].ToString())); }
        catch (FormatException) { return null; }
        string address = h["X-Auth-Address"].ToString();
        return Verify(address, challenge, h["X-Auth-Signature"]) ? http.RequestServices.GetRequiredService<Store>().WalletFor(address) : null;
    }

    /// <summary>
    /// Endpoint filter: refuses with ApiResult "Not authenticated" without a verified caller and "Not authorised"
    /// without the level's flags; otherwise the wallet is Call.Wallet. Put on a group or on one endpoint.
    /// </summary>
    public static TBuilder RequireWallet<TBuilder>(this TBuilder builder, AccessLevel level = AccessLevel.Default) where TBuilder : IEndpointConventionBuilder
        => builder.AddEndpointFilter(async (ctx, next) =>
        {
            var wallet = ctx.HttpContext.Items[nameof(Wallet)] as Wallet ?? Caller(ctx.HttpContext);
            if (wallet is null) return Api.Fail(NotAuthenticated);
            if (!wallet.AccessLevel.HasFlag(level)) return Api.Fail(NotAuthorised);
            // A signed-in (Default) call of an admin who mocks a user is answered as that user (MockUser).
            ctx.HttpContext.Items[nameof(Wallet)] = level == AccessLevel.Default ? ctx.HttpContext.RequestServices.GetRequiredService<Store>().Mocked(wallet) : wallet;
            return await next(ctx);
        });
}
