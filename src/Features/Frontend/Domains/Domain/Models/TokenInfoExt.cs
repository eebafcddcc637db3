/*
 * Copies every field shown from a TokenInfo and adds display values: the owner's name to show and
 * to copy, and the expiry as a date and as the number of days left. The owner's pretty name and
 * copy name fall back to the owner address unless a non-empty ens name is given.
 */
using System;
using ZenmeLin.Common;
using ZenmeLin.Common.Models.Contract;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Models;

public class TokenInfoExt : TokenInfo
{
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
        // The pretty name comes from Utils.ToPrettyName, but the copy name keeps the full owner
        // value.
        OwnerPrettyName = Utils.ToPrettyName(Owner);
        OwnerCopyName = Owner;
    }

    public TokenInfoExt(TokenInfo tokenInfo, string ownerEnsName)
        : this(tokenInfo)
    {
        // A null or empty name leaves both owner names as the first constructor set them.
        if(!string.IsNullOrEmpty(ownerEnsName))
        {
            OwnerPrettyName = ownerEnsName;
            OwnerCopyName = OwnerPrettyName;
        }
    }

    public string OwnerPrettyName { get; set; }
    public string OwnerCopyName { get; set; }

    /// <summary>
    /// Expiry is read as Unix seconds, and the result is the UTC date and time of that instant.
    /// </summary>
    public DateTime ExpiryDate
        => DateTimeOffset.FromUnixTimeSeconds((long)Expiry).DateTime;

    /// <summary>
    /// Fractional days until expiry, measured from the current UTC time; the value is negative once
    /// the expiry has passed.
    /// </summary>
    public double RemainingDays
        => (ExpiryDate - DateTime.UtcNow).TotalDays;
}
