using System.ComponentModel.DataAnnotations;
using Nethereum.Util;

namespace ZenmeLin.Common.Validation;

/// <summary>An Ethereum address (0x and 40 hex digits). Empty passes: pair with [Required] where needed.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class AddressIsValidAttribute : ValidationAttribute
{
    public AddressIsValidAttribute() : base("Please enter a valid Ethereum address.") { }

    public static bool IsValidAddress(string? address) => !string.IsNullOrEmpty(address) && address.IsValidEthereumAddressHexFormat();

    public override bool IsValid(object? value) => value is null || value is string { Length: 0 } || value is string s && IsValidAddress(s);
}
