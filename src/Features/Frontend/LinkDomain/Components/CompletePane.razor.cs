/*
 * Backs the final wizard pane shown after a domain is linked: it exposes a restart callback,
 * navigates to the manage page, and builds a prefilled tweet link for the linked domain.
 */
using ZenmeLin.Common.Models.Api;
using Microsoft.AspNetCore.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.LinkDomain.Components;

public partial class CompletePane : ComponentBase
{
    [Inject] private NavigationManager _navigationManager { get; set; } = null!;

    [Parameter] public EventCallback Restart { get; set; }

    [Parameter] public DomainInfo DomainInfo { get; set; } = null!;

    private void NavigateManage() => _navigationManager.NavigateTo("/manage/offered");

    private string BuildTweetLink()
    {
        // The claim path drops every ".eth" from the domain, so "abc.eth" gives BaseUri plus
        // "linked/claim/abc".
        var url = $"{_navigationManager.BaseUri}linked/claim/{DomainInfo.Domain.Replace(".eth", "")}";
        // The placeholder is replaced with the full domain, suffix included.
        var msg = "I just linked my %23ENS domain to NFT collections on SELTETEC Tools... And their holders can go and claim subdomains of XXX right away! Go get yours!".Replace("XXX", DomainInfo.Domain);

        return $"https://twitter.com/intent/tweet?url={url}&via=seltetec_eth&text={msg}";
    }
}
