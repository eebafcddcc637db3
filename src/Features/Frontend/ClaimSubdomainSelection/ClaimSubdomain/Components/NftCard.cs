/*
 * Builds one NFT card from an NftInfo. It works out a decimal token id, and it looks up the
 * collection name in the given contracts by matching the NFT's contract address without regard to
 * case. If no contract matches, it shows the address's pretty name instead. The card shows either
 * the image or a square blank block, then a body with the title and details, then any ChildContent
 * inside that body.
 */
using Microsoft.AspNetCore.Components.Rendering;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Common.Models.NftApi;
using ZenmeLin.Common.Util;

namespace ZenmeLin.BlazorWasm.Features.Frontend.ClaimSubdomainSelection.ClaimSubdomain.Components;

/// <summary>One NFT: its image (a blank placeholder when it has none), title, collection and token id.</summary>
public class NftCard : ComponentBase
{
    [Parameter, EditorRequired] public NftInfo Nft { get; set; } = null!;
    /// <summary>The linked domain's contracts, which name the NFT's collection.</summary>
    [Parameter] public List<LinkedDomainContract> Contracts { get; set; } = new();
    [Parameter] public string? Class { get; set; }
    /// <summary>Shown below the details, e.g. a select button.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The token id is computed once per render. It is the BigInteger value of HexBigInteger
        // printed in decimal, and it is used both as the title fallback and in the details line.
        var tokenId = new HexBigInteger(Nft.Id.TokenId).Value.ToString();
        // The match ignores case, so addresses that differ only in letter case still match. The
        // first matching contract wins, and no match leaves collection null.
        var collection = Contracts.FirstOrDefault(c => c.Address.Equals(Nft.Contract.Address, StringComparison.OrdinalIgnoreCase))?.Name;

        builder.OpenElement(0, "div");
        // Trim drops the trailing space that a null or empty Class would leave after "nft-card".
        builder.AddAttribute(1, "class", $"card nft-card {Class}".Trim());
        builder.AddAttribute(2, "style", "max-width: 16rem");
        // The two branches use separate sequence numbers (3–5 and 6–9). This lets Blazor's diff
        // treat the placeholder and the image as different elements when the image appears or
        // disappears.
        if (string.IsNullOrEmpty(Nft.Image))
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "card-img-top bg-secondary-subtle");
            builder.AddAttribute(5, "style", "aspect-ratio: 1");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(6, "img");
            builder.AddAttribute(7, "class", "card-img-top");
            builder.AddAttribute(8, "src", IpfsUri.ToGateway(Nft.Image));
            builder.AddAttribute(9, "alt", Nft.Title);
            builder.CloseElement();
        }
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "card-body text-center");
        builder.OpenElement(12, "h5");
        builder.AddAttribute(13, "class", "card-title");
        // Only a null Title falls back to "#" plus the token id. An empty string Title gives an
        // empty heading.
        builder.AddContent(14, Nft.Title ?? $"#{tokenId}");
        builder.CloseElement();
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "text-muted small");
        builder.AddContent(17, $"{collection ?? Nft.Contract.Address.ToPrettyName()} · Token {tokenId}");
        builder.CloseElement();
        // A null ChildContent adds nothing. When given, it sits inside the card body, below the
        // details line.
        builder.AddContent(18, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
    }
}
