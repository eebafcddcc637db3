/*
 * Wraps a top-level domain record with two owner display fields. The first constructor copies the
 * base record's properties and derives both fields from Owner. The second overrides both with a
 * supplied name.
 */
using ZenmeLin.Common.Models.Database;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Models;

public class TopLevelDomainExt : TopLevelDomain
{
    public TopLevelDomainExt(TopLevelDomain tld)
    {
        Id = tld.Id;
        TokenId = tld.TokenId;
        Label = tld.Label;
        Owner = tld.Owner;
        Locked = tld.Locked;
        MintPrice = tld.MintPrice;
        Royalty = tld.Royalty;
        DefaultImage = tld.DefaultImage;
        Withdrawn = tld.Withdrawn;
        RegistrationRules = tld.RegistrationRules;
        WhitelistType = tld.WhitelistType;
        FinalisedWhitelistType = tld.FinalisedWhitelistType;
        WhitelistMintPrice = tld.WhitelistMintPrice;
        Created = tld.Created;
        Updated = tld.Updated;

        // OwnerPrettyName is a formatted form of Owner, while OwnerCopyName keeps the raw Owner
        // value.
        OwnerPrettyName = Common.Utils.ToPrettyName(Owner);
        OwnerCopyName = Owner;

        SubdomainsCount = tld.SubdomainsCount;
    }

    /// <summary>
    /// Chains to the first constructor, so a null or empty ownerEnsName leaves the Owner-based
    /// values unchanged.
    /// </summary>
    public TopLevelDomainExt(TopLevelDomain tld, string ownerEnsName) : this(tld)
    {
        if (!string.IsNullOrEmpty(ownerEnsName))
        {
            OwnerPrettyName = ownerEnsName;
            // Once a name is given, the copy value is that name rather than Owner.
            OwnerCopyName = OwnerPrettyName;
        }
    }

    public string OwnerPrettyName { get; set; }

    public string OwnerCopyName { get; set; }
}
