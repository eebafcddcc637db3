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
            // Set before the first fetch, so a key requested while it runs is fetched on its own
            // rather than left waiting in the queue.
            _hasRendered = true;
            // The first render flushes every key queued so far; StateHasChanged then redraws with
            // the dispatched content.
            await GetContent();

            StateHasChanged();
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
            var keys = ContentRequests.ToList();
            var result = await ApiClient.GetContentByKeys(keys);

            if (result.Success)
            {
                // Keys the server returned leave the queue; any sent key left over was not found
                // and raises the warning below. Keys queued while this fetch ran are not judged here.
                ContentRequests.RemoveWhere(x => result.Result.Any(y => y.Key == x));
                
                Dispatcher.Dispatch(new AddContents(result.Result));

                if(keys.Any(ContentRequests.Contains))
                    Dispatcher.Dispatch(new Notify("warning", "Unable to load some content on the page"));
            }
            else
            {
                // The sent keys leave the queue, so a later request for them fetches again.
                ContentRequests.ExceptWith(keys);
                Dispatcher.Dispatch(new Notify("error", $"There was an issue retrieving some contents for the page: {result.ErrorMessage}"));
            }
        }
    }

    #endregion
}
