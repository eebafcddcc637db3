// Stand-in for PinguApps.BlazorComponents: MediaQueryState, a Fluxor state whose breakpoint flags follow the browser width.
using Fluxor;
using Microsoft.JSInterop;

namespace PinguApps.BlazorComponents.Stores
{
    /// <summary>The viewport width and its Bootstrap breakpoint (sm 576, md 768, lg 992, xl 1200, xxl 1400).
    /// Until the browser reports, the width is taken as 1400 (xxl).</summary>
    [FeatureState]
    public record MediaQueryState
    {
        public MediaQueryState() : this(1400) { }
        public MediaQueryState(int width) => Width = width;

        public int Width { get; init; }

        public bool IsSmOrLarger => Width >= 576;
        public bool IsMdOrLarger => Width >= 768;
        public bool IsLgOrLarger => Width >= 992;
        public bool IsXlOrLarger => Width >= 1200;
        public bool IsMd => IsMdOrLarger && !IsLgOrLarger;
        public bool IsLg => IsLgOrLarger && !IsXlOrLarger;
        public bool IsXl => IsXlOrLarger && Width < 1400;
        public bool IsXxl => Width >= 1400;

        internal int Breakpoint => new[] { 576, 768, 992, 1200, 1400 }.Count(b => Width >= b);
    }

    public record SetViewportWidth(int Width);

    public static class MediaQueryReducers
    {
        [ReducerMethod]
        public static MediaQueryState Reduce(MediaQueryState state, SetViewportWidth action) => new(action.Width);
    }

    /// <summary>When the store starts, listens to the browser width (standin.js) and dispatches a new width
    /// whenever the breakpoint changes.</summary>
    public class MediaQueryEffects
    {
        private readonly IJSRuntime _js;
        private IDispatcher? _dispatcher;
        private int? _breakpoint;

        public MediaQueryEffects(IJSRuntime js) => _js = js;

        [EffectMethod(typeof(StoreInitializedAction))]
        public async Task Listen(IDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            try { await _js.InvokeVoidAsync("standin.watchWidth", DotNetObjectReference.Create(this)); }
            catch (Exception) { /* no browser (e.g. under test): the default width stays */ }
        }

        [JSInvokable]
        public void OnWidth(int width)
        {
            var breakpoint = new MediaQueryState(width).Breakpoint;
            if (breakpoint == _breakpoint) return;
            _breakpoint = breakpoint;
            _dispatcher?.Dispatch(new SetViewportWidth(width));
        }
    }
}
