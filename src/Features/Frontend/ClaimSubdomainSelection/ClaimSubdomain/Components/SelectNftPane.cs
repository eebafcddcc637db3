/*
 * Lists the connected wallet's NFTs from the linked domain's contracts and lets the user pick one.
 * On first initialisation it asks the API for the NFTs of the selected account, filtered to the
 * addresses of LinkedDomain.Contracts. An unsuccessful result is reported through a dispatched
 * Notify action. Rendering picks one of three states: a spinner while Nfts is null, a message for
 * an empty list, or a wrapped grid of NftCards. Each card's Select button raises NftSelected with
 * that card's NFT.
 */
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Common.Models.NftApi;

namespace ZenmeLin.BlazorWasm.Features.Frontend.ClaimSubdomainSelection.ClaimSubdomain.Components;

/// <summary>The connected wallet's NFTs of the linked domain's contracts, one card each with a select button.</summary>
public class SelectNftPane : ComponentBase
{
    [Parameter, EditorRequired] public LinkedDomain LinkedDomain { get; set; } = null!;
    [Parameter] public EventCallback<NftInfo> NftSelected { get; set; }

    [Inject] private IApiClient _apiClient { get; set; } = null!;
    [Inject] private IState<WalletState> _walletState { get; set; } = null!;
    [Inject] private IDispatcher _dispatcher { get; set; } = null!;

    /// <summary>
    /// Stays null until a successful API result is stored. Null is what selects the spinner branch.
    /// </summary>
    private List<NftInfo>? Nfts { get; set; }

    /// <summary>
    /// Blazor renders once before this await finishes, so the spinner shows while the request runs.
    /// When the task completes, Blazor renders again on its own, with no StateHasChanged needed.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Only the contract addresses are sent. The contract names are used later by NftCard to
        // label the cards.
        var result = await _apiClient.GetNftsForOwner(_walletState.Value.SelectedAccount ?? "", LinkedDomain.Contracts.Select(c => c.Address).ToList());
        if (result.Success)
            Nfts = result.Result;
        else
            _dispatcher.Dispatch(new Notify("error", $"There was an issue retrieving your NFTs: {result.ErrorMessage}"));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "text-center mb-2");
        if (Nfts is null)
        {
            builder.OpenComponent<TelerikLoader>(2);
            builder.AddAttribute(3, "Size", "lg");
            builder.AddAttribute(4, "ThemeColor", "primary");
            builder.AddAttribute(5, "Type", LoaderType.ConvergingSpinner);
            builder.CloseComponent();
        }
        else if (Nfts.Count == 0)
        {
            builder.AddMarkupContent(6, "<p>This wallet holds no NFT of the eligible collections.</p>");
        }
        else
        {
            builder.AddMarkupContent(7, "<p>Choose the NFT to claim your subdomain with:</p>");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "d-flex flex-wrap justify-content-center gap-3");
            foreach (var nft in Nfts)
            {
                builder.OpenComponent<NftCard>(10);
                // Keying each card by its NftInfo lets Blazor match card instances to NFTs across
                // re-renders instead of matching them by position.
                builder.SetKey(nft);
                builder.AddAttribute(11, "Nft", nft);
                builder.AddAttribute(12, "Contracts", LinkedDomain.Contracts);
                // This fragment becomes NftCard's ChildContent, so the button renders inside each
                // card's body, under the token details.
                builder.AddAttribute(13, "ChildContent", (RenderFragment)(select =>
                {
                    select.OpenComponent<TelerikButton>(14);
                    select.AddAttribute(15, "ThemeColor", "success");
                    select.AddAttribute(16, "Class", "mt-2");
                    // C# gives each foreach pass its own nft variable. Each button's lambda
                    // therefore invokes NftSelected with the NFT of its own card, not with the
                    // last one in the list.
                    select.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NftSelected.InvokeAsync(nft)));
                    select.AddAttribute(18, "ChildContent", (RenderFragment)(text => text.AddContent(19, "Select")));
                    select.CloseComponent();
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
