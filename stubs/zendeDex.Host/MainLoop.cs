using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace zendeDex.Host;

/// <summary>
/// The main thread a platform gives the app: one thread that runs queued work in order. It is the
/// thread's SynchronizationContext, MAUI's dispatcher and the Essentials main thread.
/// </summary>
public sealed class MainLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> _queue = new();

    public MainLoop()
    {
        Thread = Thread.CurrentThread;
        SetSynchronizationContext(this);
    }

    public Thread Thread { get; }

    public bool IsMainThread => Thread.CurrentThread == Thread;

    public override void Post(SendOrPostCallback d, object? state) => _queue.Add(() => d(state));

    public override void Send(SendOrPostCallback d, object? state)
    {
        if (IsMainThread)
        {
            d(state);
            return;
        }

        using var done = new ManualResetEventSlim();
        _queue.Add(() =>
        {
            try { d(state); } finally { done.Set(); }
        });
        done.Wait();
    }

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Runs queued work on this thread until the condition holds or the time is up.</summary>
    public bool RunUntil(Func<bool> condition, TimeSpan timeout)
    {
        var end = DateTime.UtcNow + timeout;
        while (!condition())
        {
            var left = end - DateTime.UtcNow;
            if (left <= TimeSpan.Zero)
                return false;
            if (_queue.TryTake(out var work, left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50)))
                RunOne(work);
        }

        return true;
    }

    private static void RunOne(Action work)
    {
        try
        {
            work();
        }
        catch (Exception ex)
        {
            // A platform would end the app on an exception no code caught; here it is shown and
            // the loop goes on, so the run still prints what the window shows.
            Console.Error.WriteLine($"[unhandled] {ex}");
        }
    }

    bool IDispatcher.IsDispatchRequired => !IsMainThread;

    bool IDispatcher.Dispatch(Action action)
    {
        _queue.Add(action);
        return true;
    }

    bool IDispatcher.DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => _queue.Add(action), TaskScheduler.Default);
        return true;
    }

    IDispatcherTimer IDispatcher.CreateTimer() => new LoopTimer(this);

    IDispatcher? IDispatcherProvider.GetForCurrentThread() => IsMainThread ? this : null;

    private sealed class LoopTimer : IDispatcherTimer
    {
        private readonly MainLoop _loop;
        private Timer? _timer;

        public LoopTimer(MainLoop loop) => _loop = loop;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer is not null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            var period = IsRepeating ? Interval : Timeout.InfiniteTimeSpan;
            _timer = new Timer(_ => _loop._queue.Add(OnTick), null, Interval, period);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void OnTick()
        {
            if (!IsRepeating)
                Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
