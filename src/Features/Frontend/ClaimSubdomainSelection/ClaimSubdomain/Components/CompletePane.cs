/*
 * Renders the final step of a subdomain claim. It shows a heading with the claimed full name, the
 * NFT's card when one was given, and a button that raises Restart so the parent can start another
 * claim.
 */
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Common.Models.NftApi;

namespace ZenmeLin.BlazorWasm.Features.Frontend.ClaimSubdomainSelection.ClaimSubdomain.Components;

/// <summary>The claimed subdomain, with a button to claim another with a different NFT.</summary>
public class CompletePane : ComponentBase
{
    [Parameter, EditorRequired] public LinkedDomain LinkedDomain { get; set; } = null!;
    [Parameter] public NftInfo? Nft { get; set; }
    [Parameter] public string? SubdomainLabel { get; set; }
    [Parameter] public EventCallback Restart { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "text-center mb-2");
        builder.OpenElement(2, "h4");
        // SubdomainLabel is put in front of the domain name with a dot. For example, label "alice"
        // and DomainName "zen.eth" read "alice.zen.eth is yours!". A null label leaves the heading
        // starting with ".".
        builder.AddContent(3, $"{SubdomainLabel}.{LinkedDomain.DomainName} is yours!");
        builder.CloseElement();
        if (Nft is not null)
        {
            builder.OpenComponent<NftCard>(4);
            builder.AddAttribute(5, "Nft", Nft);
            // The contracts are passed on so the card can name the NFT's collection instead of
            // falling back to its contract address.
            builder.AddAttribute(6, "Contracts", LinkedDomain.Contracts);
            builder.AddAttribute(7, "Class", "mx-auto mb-3");
            builder.CloseComponent();
        }
        builder.OpenComponent<TelerikButton>(8);
        builder.AddAttribute(9, "Icon", "fa-duotone fa-grid-2");
        builder.AddAttribute(10, "ThemeColor", "secondary");
        // The Factory wraps the parameterless Restart callback as an
        // EventCallback<MouseEventArgs>, which is the type OnClick takes.
        builder.AddAttribute(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Restart));
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, "Claim Another")));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
