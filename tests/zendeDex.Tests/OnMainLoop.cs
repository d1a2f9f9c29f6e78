namespace zendeDex.Tests;

/// <summary>
/// A screen test's body run on one thread that runs its queued work in order, as the app's main
/// thread does (the host's MainLoop), so the screen's handlers never run at the same time.
/// </summary>
internal static class OnMainLoop
{
    public static Task Run(Func<Task> body)
    {
        var done = new TaskCompletionSource();
        new Thread(() =>
        {
            var loop = new zendeDex.Host.MainLoop();
            var task = body();
            if (!loop.RunUntil(() => task.IsCompleted, TimeSpan.FromMinutes(3)))
                done.SetException(new TimeoutException("The test body did not finish."));
            else if (task.IsFaulted)
                done.SetException(task.Exception!.InnerExceptions);
            else
                done.SetResult();
        }).Start();
        return done.Task;
    }
}
