// Stand-in for Majorsoft.Blazor.Components.Timer: AdvancedTimer, a real timer raising OnIntervalElapsed with a running tick count.
using Microsoft.AspNetCore.Components;

namespace Majorsoft.Blazor.Components.Timer
{
    /// <summary>How many times a timer ticks.</summary>
    public sealed class Times
    {
        internal ulong? Count { get; }
        private Times(ulong? count) => Count = count;

        public static Times Exactly(ulong count) => new(count);
        internal static readonly Times Always = new(null);
    }

    /// <summary>Ticks every IntervalInMilisec while IsEnabled, counting from 1, until Occurring's count is reached.
    /// It starts when IsEnabled turns true (afresh each time), or at first render when AutoStart and enabled.</summary>
    public class AdvancedTimer : ComponentBase, IDisposable
    {
        [Parameter] public double IntervalInMilisec { get; set; } = 200;
        [Parameter] public Times Occurring { get; set; } = Times.Always;
        [Parameter] public bool AutoStart { get; set; } = true;
        [Parameter] public bool IsEnabled { get; set; } = true;
        [Parameter] public EventCallback<ulong> OnIntervalElapsed { get; set; }

        private CancellationTokenSource? _running;
        private bool? _wasEnabled;

        protected override void OnParametersSet()
        {
            if (!IsEnabled) Stop();
            else if (_wasEnabled == false || (_wasEnabled == null && AutoStart)) Start();
            _wasEnabled = IsEnabled;
        }

        private void Start()
        {
            Stop();
            var running = _running = new CancellationTokenSource();
            _ = TickAsync(running.Token);
        }

        private void Stop()
        {
            _running?.Cancel();
            _running = null;
        }

        private async Task TickAsync(CancellationToken token)
        {
            ulong count = 0;
            try
            {
                while (Occurring.Count is not { } max || count < max)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(Math.Max(1, IntervalInMilisec)), token);
                    count++;
                    var tick = count;
                    await InvokeAsync(() => OnIntervalElapsed.InvokeAsync(tick));
                }
            }
            catch (OperationCanceledException) { }
        }

        public void Dispose() => Stop();
    }
}
