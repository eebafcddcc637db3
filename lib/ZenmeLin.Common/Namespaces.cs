// Small types for namespaces the app imports without (yet) using a type from them.
using System.Globalization;
using System.Numerics;

namespace ZenmeLin.Common.Models
{
    /// <summary>Sizes the models share.</summary>
    public static class ModelLimits
    {
        public const int MaxLabelLength = 255;
    }
}

namespace ZenmeLin.Common.Models.Interfaces
{
    public interface IHasId
    {
        int Id { get; }
    }
}

namespace ZenmeLin.Common.Models.Web3
{
    public record TransactionReference(string Hash, long ChainId);
}

namespace ZenmeLin.Common.Models.Parse
{
    /// <summary>Rows parsed from an uploaded file, with one message per rejected row.</summary>
    public record ParseResult<T>(List<T> Items, List<string> Errors);
}

namespace ZenmeLin.Common.Utility
{
    public static class EthFormat
    {
        private static readonly BigInteger WeiPerEther = BigInteger.Pow(10, 18);

        /// <summary>Wei as ether text, e.g. 1500000000000000000 gives "1.5".</summary>
        public static string WeiToEther(BigInteger wei)
            => ((decimal)BigInteger.DivRem(wei, WeiPerEther, out var rest) + (decimal)rest / (decimal)WeiPerEther).ToString("0.##################", CultureInfo.InvariantCulture);
    }
}

namespace ZenmeLin.Common.Util
{
    public static class IpfsUri
    {
        /// <summary>"ipfs://x" as a public gateway URL; other URIs unchanged.</summary>
        public static string ToGateway(string uri) => uri.Replace("ipfs://", "https://ipfs.io/ipfs/");
    }
}
