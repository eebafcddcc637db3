/*
 * Extends TokenInfo with a resolved address, a registration rules address and a whitelist price.
 * Both constructors start from an existing TokenInfo by assigning its members onto the new
 * instance.
 */
using System.Numerics;
using ZenmeLin.Common.Models.Contract;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Models;

public class TokenInfoExt : TokenInfo
{
    /// <summary>
    /// Assigns the ten listed base members; the three added properties keep their defaults, null
    /// for the strings and zero for WhitelistPrice.
    /// </summary>
    public TokenInfoExt(TokenInfo tokenInfo)
    {
        Id = tokenInfo.Id;
        Domain = tokenInfo.Domain;
        Royalty = tokenInfo.Royalty;
        Owner = tokenInfo.Owner;
        Locked = tokenInfo.Locked;
        Price = tokenInfo.Price;
        Image = tokenInfo.Image;
        DomainHash = tokenInfo.DomainHash;
        CurrentAddress = tokenInfo.CurrentAddress;
        Expiry = tokenInfo.Expiry;
    }

    /// <summary>
    /// Chains to the single-argument constructor, so the base members are set before the two
    /// addresses.
    /// </summary>
    public TokenInfoExt(TokenInfo tokenInfo, string resolvedAddress, string registrationRulesAddress)
        : this(tokenInfo)
    {
        ResolvedAddress = resolvedAddress;
        RegistrationRulesAddress = registrationRulesAddress;
    }
    
    public string ResolvedAddress { get; set; }
    public string RegistrationRulesAddress { get; set; }
    
    /// <summary>
    /// Neither constructor sets this, so it stays zero until assigned.
    /// </summary>
    public BigInteger WhitelistPrice { get; set; }
}
