/*
 * Builds a display wrapper around a Subdomain. The first constructor copies every base field and
 * sets default copy and pretty names for the owner and the redirect target. The other constructors
 * chain to it, then replace those names with supplied ones, or add an image URI. The setters being
 * public lets callers change the names later.
 */
using ZenmeLin.Common;
using ZenmeLin.Common.Models.Database;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Models;

/// <summary>A subdomain with display names for its owner and redirect address (names default to the shortened address) and its image.</summary>
public class SubdomainExt : Subdomain
{
    public SubdomainExt(Subdomain s)
    {
        Id = s.Id;
        TokenId = s.TokenId;
        Label = s.Label;
        FullDomain = s.FullDomain;
        Owner = s.Owner;
        RedirectAddress = s.RedirectAddress;
        TopLevelDomainId = s.TopLevelDomainId;
        Created = s.Created;
        Updated = s.Updated;
        OwnerCopyName = Owner ?? "";
        OwnerPrettyName = Owner.ToPrettyName();
        // When the subdomain is not redirected, both redirect names simply repeat the owner's
        // names.
        RedirectCopyName = IsRedirected ? RedirectAddress! : OwnerCopyName;
        RedirectPrettyName = IsRedirected ? RedirectAddress.ToPrettyName() : OwnerPrettyName;
    }

    public SubdomainExt(Subdomain s, string? ownerName, string? redirectName) : this(s)
    {
        // The owner name is replaced first. The redirect names are then copied again from the
        // owner's when not redirected, so they follow the supplied owner name. A redirect whose
        // address matches the owner's ignoring case counts as not redirected. In that case
        // redirectName is never used.
        if (!string.IsNullOrEmpty(ownerName)) OwnerCopyName = OwnerPrettyName = ownerName;
        if (!IsRedirected) { RedirectCopyName = OwnerCopyName; RedirectPrettyName = OwnerPrettyName; }
        else if (!string.IsNullOrEmpty(redirectName)) RedirectCopyName = RedirectPrettyName = redirectName;
    }

    public SubdomainExt(Subdomain s, string? ownerName, string? redirectName, string? imageUri) : this(s, ownerName, redirectName) => ImageUri = imageUri;

    public string OwnerCopyName { get; set; }
    public string OwnerPrettyName { get; set; }
    public string RedirectCopyName { get; set; }
    public string RedirectPrettyName { get; set; }
    public string? ImageUri { get; set; }
    /// <summary>Resolves to an address other than its owner's.</summary>
    public bool IsRedirected => !string.IsNullOrEmpty(RedirectAddress) && !string.Equals(RedirectAddress, Owner, StringComparison.OrdinalIgnoreCase);
}
