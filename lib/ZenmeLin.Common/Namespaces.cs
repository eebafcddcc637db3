// Small types for namespaces the app imports, and a marker for each one it takes nothing from so the using compiles.
namespace ZenmeLin.Common.Models.Interfaces
{
    public interface IHasId
    {
        int Id { get; }
    }
}

namespace ZenmeLin.Common.Models.Web3 { internal static class NamespaceMarker { } }
namespace ZenmeLin.Common.Models.Parse { internal static class NamespaceMarker { } }
namespace ZenmeLin.Common.Models.Database.Enums { internal static class NamespaceMarker { } }
namespace ZenmeLin.Common.Utility { internal static class NamespaceMarker { } }

namespace ZenmeLin.Common.Util
{
    public static class IpfsUri
    {
        /// <summary>"ipfs://x" as a public gateway URL; other URIs unchanged.</summary>
        public static string ToGateway(string uri) => uri.Replace("ipfs://", "https://ipfs.io/ipfs/");
    }
}
