using Nethereum.Util;

namespace ZenmeLin.Common;

public static class Utils
{
    /// <summary>Shortens an address for display ("0x1234...abcd"); null gives "", short text is kept.</summary>
    public static string ToPrettyName(this string? address)
    {
        if (string.IsNullOrEmpty(address)) return string.Empty;
        return address.Length <= 13 ? address : $"{address[..6]}...{address[^4..]}";
    }

    public static string ToChecksumAddress(string address) => new AddressUtil().ConvertToChecksumAddress(address);
}
