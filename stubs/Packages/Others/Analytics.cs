// Stand-in for Blazor.Analytics: IAnalytics.TrackEvent writes the event to the browser console.
using Microsoft.JSInterop;

namespace Blazor.Analytics
{
    public interface IAnalytics
    {
        /// <summary>Fire and forget: logs the event name and data with console.log.</summary>
        void TrackEvent(string eventName, object eventData);
    }

    public class ConsoleAnalytics : IAnalytics
    {
        private readonly IJSRuntime _js;
        public ConsoleAnalytics(IJSRuntime js) => _js = js;

        public void TrackEvent(string eventName, object eventData) => _ = LogAsync(eventName, eventData);

        private async Task LogAsync(string eventName, object eventData)
        {
            try { await _js.InvokeVoidAsync("console.log", "analytics event", eventName, eventData); }
            catch (Exception) { /* analytics never breaks the page */ }
        }
    }

}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AnalyticsServiceCollectionExtensions
    {
        public static IServiceCollection AddStandInAnalytics(this IServiceCollection services)
            => services.AddScoped<Blazor.Analytics.IAnalytics, Blazor.Analytics.ConsoleAnalytics>();
    }
}
