using System.Text;
using ZenmeLin.Common.Models.Api;

namespace ZenmeLin.ApiClient;

/// <summary>The signed challenge set by IApiClient.Authenticate; every client sends it with each request.</summary>
public class ApiCredentials
{
    public const string AddressHeader = "X-Auth-Address";
    /// <summary>Base64 of the UTF-8 challenge (it holds a line break).</summary>
    public const string ChallengeHeader = "X-Auth-Challenge";
    public const string SignatureHeader = "X-Auth-Signature";

    public AuthenticationInformation? Current { get; private set; }

    public void Set(AuthenticationInformation? info) => Current = info is { IsAuthenticated: true } ? info : null;

    public void Clear() => Current = null;

    public void Apply(HttpRequestMessage request)
    {
        if (Current is not { } info) return;
        request.Headers.Add(AddressHeader, info.Address);
        request.Headers.Add(ChallengeHeader, Convert.ToBase64String(Encoding.UTF8.GetBytes(info.Challenge ?? "")));
        request.Headers.Add(SignatureHeader, info.Signature);
    }
}
