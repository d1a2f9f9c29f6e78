namespace zendeDex.Services.Ui.Compat;

/// <summary>
/// Runs async UI work synchronously with <see cref="MainThread"/> support (iOS/macOS/Android).
/// </summary>
internal static class UiSyncRunner
{
    /// <summary>
    /// Blocks the caller until the work finishes. Off the main thread the work is marshalled onto
    /// it first, so the caller's thread waits while the main thread runs it.
    /// </summary>
    internal static T Run<T>(Func<Task<T>> work)
    {
        if (!MainThread.IsMainThread)
            return MainThread.InvokeOnMainThreadAsync(work).GetAwaiter().GetResult();

        // On the main thread the work starts here without the main thread's context, so its
        // continuations run on the thread pool instead of waiting for this blocked thread.
        var context = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(null);
        try
        {
            return work().GetAwaiter().GetResult();
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }

    internal static void Run(Func<Task> work)
    {
        // Wraps the untyped work so it can reuse the generic overload; the true result is only a
        // placeholder and is thrown away.
        _ = Run(async () =>
        {
            await work().ConfigureAwait(true);
            return true;
        });
    }
}
