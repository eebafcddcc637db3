/*
 * Record of UI state holding a read-only content cache keyed by string.
 */
namespace ZenmeLin.BlazorWasm.Features.Stores;

using System.Collections.Generic;
using ZenmeLin.Common.Models.Database;

public record UIState
{
    public UIState()
    {
        // Starts every new state with an empty, non-null cache.
        ContentCache = new Dictionary<string, Content>();
    }
    private readonly IReadOnlyDictionary<string, Content> _contentCache;
    public IReadOnlyDictionary<string, Content> ContentCache { get => _contentCache; init => _contentCache = value; }
}
