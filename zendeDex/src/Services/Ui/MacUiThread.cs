/*
 * Runs an action on the UI thread and returns a task for its completion. The action runs inline
 * when the caller is already on the main thread, through the application's dispatcher otherwise,
 * and inline on the calling thread when there is no dispatcher. Exceptions from dispatched work
 * come back through the task, while inline runs throw directly.
 */
using Microsoft.Maui.ApplicationModel;

namespace zendeDex.Services.Ui;

/// <summary>
/// Runs UI work on the main thread and waits for completion (required for modal dialogs).
/// </summary>
internal static class MacUiThread
{
    internal static Task RunAsync(Action action)
    {
        if (MainThread.IsMainThread)
        {
            action();
            return Task.CompletedTask;
        }

        var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var dispatcher = Microsoft.Maui.Controls.Application.Current?.Dispatcher;

        if (dispatcher == null)
        {
            action();
            tcs.TrySetResult();
            return tcs.Task;
        }

        dispatcher.Dispatch(() =>
        {
            try
            {
                action();
                tcs.TrySetResult();
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }
        });

        return tcs.Task;
    }
}
