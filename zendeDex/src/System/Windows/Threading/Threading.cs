/*
 * Lets WPF-style view code run work on the MAUI main thread. Every Dispatcher call goes through
 * RunOnMainThread, which runs the delegate inline when already on the main thread and otherwise
 * queues it and returns a task. DispatcherTimer raises Tick on the main thread the same way.
 * Priority arguments are accepted but not used.
 */
namespace System.Windows.Threading;

/// <summary>
/// Compat tối thiểu cho System.Windows.Threading — giúp Views dùng chung trên mac Catalyst.
/// </summary>
public sealed class DispatcherOperation
{
    internal DispatcherOperation(Task task)
    {
        Task = task;
    }

    public Task Task { get; }
}

public sealed class DispatcherTimer
{
    private System.Timers.Timer? _timer;

    public TimeSpan Interval { get; set; } = TimeSpan.FromSeconds(1);

    public bool IsEnabled
    {
        get => _timer?.Enabled ?? false;
        set
        {
            if (value)
            {
                Start();
            }
            else
            {
                Stop();
            }
        }
    }

    public event EventHandler? Tick;

    public void Start()
    {
        // Stopping first means calling Start again, or setting IsEnabled to true, replaces the
        // running timer instead of adding a second one.
        Stop();
        // Interval is read only here and clamped to at least 100 ms, so 50 ms becomes 100 and 2.5
        // s becomes 2500. A later Interval change needs a restart.
        int ms = Math.Max(100, (int)Interval.TotalMilliseconds);
        _timer = new System.Timers.Timer(ms) { AutoReset = true };
        // Elapsed fires on a thread-pool thread, so Tick is posted to the main thread unless it is
        // already there.
        _timer.Elapsed += (_, _) =>
        {
            if (Microsoft.Maui.ApplicationModel.MainThread.IsMainThread)
            {
                Tick?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => Tick?.Invoke(this, EventArgs.Empty));
            }
        };
        _timer.Start();
    }

    public void Stop()
    {
        if (_timer == null)
        {
            return;
        }

        _timer.Stop();
        // Disposing and nulling the timer makes IsEnabled read false afterwards.
        _timer.Dispose();
        _timer = null;
    }
}

public sealed class Dispatcher
{
    public static Dispatcher CurrentDispatcher { get; } = new();

    public Task InvokeAsync(Action action)
    {
        return RunOnMainThread(action);
    }

    /// <summary>
    /// The priority is ignored; the operation only wraps the task returned by RunOnMainThread.
    /// </summary>
    public DispatcherOperation InvokeAsync(Action action, DispatcherPriority priority)
    {
        return new DispatcherOperation(RunOnMainThread(action));
    }

    public DispatcherOperation BeginInvoke(
        Action action,
        DispatcherPriority priority = DispatcherPriority.Normal)
    {
        return InvokeAsync(action, priority);
    }

    public bool CheckAccess()
    {
        return Microsoft.Maui.ApplicationModel.MainThread.IsMainThread;
    }

    public void Invoke(Action action)
    {
        if (Microsoft.Maui.ApplicationModel.MainThread.IsMainThread)
        {
            action();
            return;
        }

        // Off the main thread, this blocks until the queued action has run, and GetResult rethrows
        // its exception unwrapped.
        RunOnMainThread(action).GetAwaiter().GetResult();
    }

    public Task<T> InvokeAsync<T>(Func<T> func)
    {
        return RunOnMainThread(func);
    }

    /// <summary>
    /// On the main thread the action finishes before this returns, and an exception escapes
    /// directly rather than through the task. Elsewhere the task completes or faults when the
    /// queued action runs.
    /// </summary>
    private static Task RunOnMainThread(Action action)
    {
        if (Microsoft.Maui.ApplicationModel.MainThread.IsMainThread)
        {
            action();
            return Task.CompletedTask;
        }

        var tcs = new TaskCompletionSource();
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            try
            {
                action();
                tcs.SetResult();
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        });
        return tcs.Task;
    }

    /// <summary>
    /// This follows the same pattern with a result: an inline call returns an already-completed
    /// task holding func's value.
    /// </summary>
    private static Task<T> RunOnMainThread<T>(Func<T> func)
    {
        if (Microsoft.Maui.ApplicationModel.MainThread.IsMainThread)
        {
            return Task.FromResult(func());
        }

        var tcs = new TaskCompletionSource<T>();
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            try
            {
                tcs.SetResult(func());
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        });
        return tcs.Task;
    }
}
