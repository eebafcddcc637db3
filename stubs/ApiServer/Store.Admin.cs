// Stand-in for the site's API server database: which user each admin mocks (MockUser).
using System.Text.Json.Serialization;
using ZenmeLin.Common.Models.Database;

namespace ApiServer;

public partial class Store
{
    /// <summary>Admin address to the id of the wallet it mocks.</summary>
    [JsonIgnore] public Dictionary<string, int> MockedUsers { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The wallet the caller mocks, else the caller.</summary>
    public Wallet Mocked(Wallet caller)
        => MockedUsers.TryGetValue(caller.Address, out var id) ? Wallets.FirstOrDefault(w => w.Id == id) ?? caller : caller;
}
