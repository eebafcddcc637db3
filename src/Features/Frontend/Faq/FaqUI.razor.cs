/*
 * Page served at /faq that fetches the FAQ list once on initialization and either shows it or
 * raises an error notification.
 */
#pragma warning disable CS8618

using Fluxor;
using ZenmeLin.ApiClient;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Database;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Faq;

[Route("/faq")]
public partial class FaqUI : FluxorComponent
{
    /// <summary>
    /// Stays null until the API call succeeds.
    /// </summary>
    private List<Common.Models.Database.Faq> AllFaqs { get; set; }
    
    [Inject] private IDispatcher _dispatcher { get; set; }
    [Inject] private IApiClient _apiClient { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // Not awaited, so initialization finishes and the page renders before the FAQs arrive.
        this.LoadFAQs();
    }

    private async Task LoadFAQs()
    {
        ApiResult<List<Common.Models.Database.Faq>> faqResult = await _apiClient.GetFaqs();

        if (faqResult.Success)
        {
            this.AllFaqs = faqResult.Result;
            // A re-render is requested here because the load completes after initialization has
            // returned.
            this.StateHasChanged();
        } else
        {
            _dispatcher.Dispatch(new Notify("error", $"Error retrieving FAQs: { faqResult.ErrorMessage }"));
        }
    }
}
