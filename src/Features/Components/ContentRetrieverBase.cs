using ZenmeLin.ApiClient;
using ZenmeLin.Common;
using ZenmeLin.Common.Models.Database;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace ZenmeLin.BlazorWasm.Features.Components;

/// <summary>
/// Collects content keys missing from the UI cache and fetches them in one batch. Requests made
/// before the first render wait until then, so one call covers every key asked for during setup.
/// </summary>
public abstract class ContentRetrieverBase : FluxorComponent
{
    #region Fields

    bool _hasRendered = false;

    #endregion

    #region Injections

    [Inject]
    public IApiClient ApiClient { get; set; }

    [Inject]
    public IDispatcher Dispatcher { get; set; }

    [Inject]
    public IState<UIState> UIState { get; set; }

    #endregion

    #region Properties

    private HashSet<string> ContentRequests { get; init; } = new HashSet<string>();

    #endregion

    #region Events/Actions

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        if (firstRender)
        {
            // The first render flushes every key queued so far; StateHasChanged then redraws with
            // the dispatched content.
            await GetContent();

            StateHasChanged();
            // Set only after the first fetch, so requests made while it runs are queued and not
            // fetched on their own.
            _hasRendered = true;
        }
    }

    #endregion

    #region Methods

    protected async ValueTask RequestContent(string key)
    {
        if (!UIState.Value.ContentCache.ContainsKey(key))
        {
            var added = ContentRequests.Add(key);

            // Fetches only for a key newly added to the queue, so a key already waiting triggers
            // no second call.
            if (_hasRendered && added)
                await GetContent();
        }
    }

    protected async ValueTask RequestContent(List<string> keys)
    {
        var requested = false;

        foreach (var key in keys)
        {
            if (!UIState.Value.ContentCache.ContainsKey(key))
            {
                var added = ContentRequests.Add(key);

                if (!requested && added)
                    requested = true;
            }
        }

        // One fetch covers the whole list, and only when at least one new key was queued.
        if (_hasRendered && requested)
            await GetContent();
    }

    private async Task GetContent()
    {
        if (ContentRequests.Any())
        {
            var result = await ApiClient.GetContentByKeys(ContentRequests.ToList());

            if (result.Success)
            {
                // Keys the server returned leave the queue; any left over were not found and raise
                // the warning below. On failure the whole queue stays for the next fetch.
                ContentRequests.RemoveWhere(x => result.Result.Any(y => y.Key == x));
                
                Dispatcher.Dispatch(new AddContents(result.Result));

                if(ContentRequests.Any())
                    Dispatcher.Dispatch(new Notify("warning", "Unable to load some content on the page"));
            }
            else
                Dispatcher.Dispatch(new Notify("error", $"There was an issue retrieving some contents for the page: {result.ErrorMessage}"));
        }
    }

    #endregion
}
