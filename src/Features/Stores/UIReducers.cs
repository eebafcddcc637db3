/*
 * Merges content into the UI state's ContentCache without changing the existing dictionary. Each
 * reducer copies the cache, writes the incoming entries into the copy, and returns a new state
 * that holds it.
 */
using System.Linq;
using ZenmeLin.Common.Models.Database;
using Fluxor;

namespace ZenmeLin.BlazorWasm.Features.Stores;

public static class UIReducers
{
    [ReducerMethod]
    public static UIState OnAddContent(UIState state, UIActions.AddContent action)
    {
        var contentCache = state.ContentCache.ToDictionary(x => x.Key, x => x.Value);
        contentCache[action.Key] = action.Content;
        return state with {ContentCache = contentCache};
    }
    
    [ReducerMethod]
    public static UIState OnAddContents(UIState state, UIActions.AddContents action)
    {
        var contentCache = state.ContentCache.ToDictionary(x => x.Key, x => x.Value);
        foreach (var content in action.Contents)
        {
            // When several items share a Key, each later item overwrites the earlier one, so the
            // last one wins.
            contentCache[content.Key] = content;
        }
        return state with {ContentCache = contentCache};
    }
}
