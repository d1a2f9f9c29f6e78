/*
 * Shows UIKit alert, confirmation and text-prompt dialogs in two forms: MacSyncDialog blocks its
 * caller until the user answers, while MacUIKitDialog returns a task. Calls made off the main
 * thread are re-run on the main thread. Each dialog is a UIAlertController whose button actions
 * complete a TaskCompletionSource with the answer. Both classes get the view controller to present
 * from MacDialogPresenter.GetPresenter. When that gives null, or building the alert throws, the
 * dialog resolves at once with its negative answer: null for prompts, false for confirmations. The
 * blocking form logs such exceptions to CrashLog.
 */
using zendeDex.Services.Diagnostics;

namespace zendeDex.Services.Ui.Compat;

internal static class MacSyncDialog
{
    internal static void Alert(string title, string message, string ok = "OK")
    {
        if (!MainThread.IsMainThread)
        {
            // Off the main thread the call re-enters itself on the main thread, and the background
            // caller blocks on GetResult until that call returns.
            MainThread.InvokeOnMainThreadAsync(() => Alert(title, message, ok)).GetAwaiter().GetResult();
            return;
        }

        RunUIKitAlert(title, message, ok);
    }

    internal static bool Confirm(string title, string message, string accept, string cancel)
    {
        if (!MainThread.IsMainThread)
        {
            return MainThread.InvokeOnMainThreadAsync(() => Confirm(title, message, accept, cancel))
                .GetAwaiter()
                .GetResult();
        }

        return RunUIKitConfirm(title, message, accept, cancel);
    }

    /// <summary>
    /// Returns the trimmed text the user entered, or null when the user cancels, the text is
    /// rejected or the dialog cannot be shown.
    /// </summary>
    internal static string? Prompt(string title, string message, string initialValue, int maxLength = 100)
    {
        if (!MainThread.IsMainThread)
        {
            return MainThread.InvokeOnMainThreadAsync(() => Prompt(title, message, initialValue, maxLength))
                .GetAwaiter()
                .GetResult();
        }

        // RunContinuationsAsynchronously keeps code waiting on this task from running inline
        // inside the UIKit button callback that sets the result.
        var done = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);

        MacDialogPresenter.DispatchOnMainThread(() =>
        {
            try
            {
                var alert = global::UIKit.UIAlertController.Create(title, message, global::UIKit.UIAlertControllerStyle.Alert);
                alert.AddTextField(tf =>
                {
                    // The initial value fills both the text and the placeholder, so it is still
                    // visible if the user clears the field.
                    tf.Text = initialValue;
                    tf.Placeholder = initialValue;
                });
                alert.AddAction(global::UIKit.UIAlertAction.Create("OK", global::UIKit.UIAlertActionStyle.Default, _ =>
                {
                    var text = alert.TextFields?.FirstOrDefault()?.Text?.Trim();
                    // Trimmed text that is empty or longer than maxLength gives null, the same as
                    // Cancel; with maxLength 100, an entry of 101 characters after trimming yields
                    // null.
                    if (string.IsNullOrEmpty(text) || text.Length > maxLength)
                    {
                        done.TrySetResult(null);
                        return;
                    }

                    done.TrySetResult(text);
                }));
                alert.AddAction(global::UIKit.UIAlertAction.Create("Cancel", global::UIKit.UIAlertActionStyle.Cancel, _ =>
                    done.TrySetResult(null)));

                // With no presenter the prompt resolves to null instead of waiting on buttons that
                // can never be pressed.
                if (!Present(alert))
                    done.TrySetResult(null);
            }
            catch (Exception ex)
            {
                CrashLog.Write("MacSyncDialog.Prompt", ex);
                done.TrySetResult(null);
            }
        });

        // Pumping repeats until the result is set, so the method cannot return before the user has
        // answered or the dialog has failed.
        while (!done.Task.IsCompleted)
            MacDialogPresenter.PumpUntilCompleted(done.Task);
        return done.Task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Blocking body of Alert: the only outcome is completion, whether the button is tapped,
    /// presentation fails or an exception is logged.
    /// </summary>
    private static void RunUIKitAlert(string title, string message, string ok)
    {
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        MacDialogPresenter.DispatchOnMainThread(() =>
        {
            try
            {
                var alert = global::UIKit.UIAlertController.Create(title, message, global::UIKit.UIAlertControllerStyle.Alert);
                alert.AddAction(global::UIKit.UIAlertAction.Create(ok, global::UIKit.UIAlertActionStyle.Default, _ => done.TrySetResult()));
                if (!Present(alert))
                    done.TrySetResult();
            }
            catch (Exception ex)
            {
                CrashLog.Write("MacSyncDialog.Alert", ex);
                done.TrySetResult();
            }
        });

        MacDialogPresenter.PumpUntilCompleted(done.Task);
    }

    /// <summary>
    /// Blocking body of Confirm: the accept button yields true, while the cancel button, a missing
    /// presenter or an exception yields false.
    /// </summary>
    private static bool RunUIKitConfirm(string title, string message, string accept, string cancel)
    {
        var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        MacDialogPresenter.DispatchOnMainThread(() =>
        {
            try
            {
                var alert = global::UIKit.UIAlertController.Create(title, message, global::UIKit.UIAlertControllerStyle.Alert);
                alert.AddAction(global::UIKit.UIAlertAction.Create(accept, global::UIKit.UIAlertActionStyle.Default, _ =>
                    done.TrySetResult(true)));
                alert.AddAction(global::UIKit.UIAlertAction.Create(cancel, global::UIKit.UIAlertActionStyle.Cancel, _ =>
                    done.TrySetResult(false)));
                if (!Present(alert))
                    done.TrySetResult(false);
            }
            catch (Exception ex)
            {
                CrashLog.Write("MacSyncDialog.Confirm", ex);
                done.TrySetResult(false);
            }
        });

        while (!done.Task.IsCompleted)
            MacDialogPresenter.PumpUntilCompleted(done.Task);
        return done.Task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Returns false without presenting when GetPresenter gives null; otherwise presents the alert
    /// animated with no completion callback.
    /// </summary>
    private static bool Present(global::UIKit.UIViewController alert)
    {
        var presenter = MacDialogPresenter.GetPresenter();
        if (presenter is null)
            return false;
        presenter.PresentViewController(alert, true, null);
        return true;
    }
}

/// <summary>
/// Awaitable counterparts of the alert and confirmation dialogs; they hop to the main thread when
/// needed and await the button result instead of pumping.
/// </summary>
internal static class MacUIKitDialog
{
    internal static async Task ShowAlertAsync(string title, string message, string ok = "OK")
    {
        if (!MainThread.IsMainThread)
        {
            await MainThread.InvokeOnMainThreadAsync(() => ShowAlertAsync(title, message, ok)).ConfigureAwait(false);
            return;
        }

        // Yielding once hands control back to the caller before the alert is built and presented.
        await Task.Yield();

        var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        try
        {
            var alert = global::UIKit.UIAlertController.Create(
                title,
                message,
                global::UIKit.UIAlertControllerStyle.Alert);
            alert.AddAction(global::UIKit.UIAlertAction.Create(
                ok,
                global::UIKit.UIAlertActionStyle.Default,
                _ => tcs.TrySetResult()));

            // Without a presenter the method returns at once rather than awaiting a task that no
            // button will complete.
            if (!TryPresent(alert))
                return;

            await tcs.Task.ConfigureAwait(false);
        }
        catch
        {
            tcs.TrySetResult();
        }
    }

    internal static async Task<bool> ShowConfirmAsync(string title, string message, string accept, string cancel)
    {
        if (!MainThread.IsMainThread)
        {
            return await MainThread.InvokeOnMainThreadAsync(() => ShowConfirmAsync(title, message, accept, cancel))
                .ConfigureAwait(false);
        }

        await Task.Yield();

        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        try
        {
            var alert = global::UIKit.UIAlertController.Create(
                title,
                message,
                global::UIKit.UIAlertControllerStyle.Alert);
            alert.AddAction(global::UIKit.UIAlertAction.Create(
                accept,
                global::UIKit.UIAlertActionStyle.Default,
                _ => tcs.TrySetResult(true)));
            alert.AddAction(global::UIKit.UIAlertAction.Create(
                cancel,
                global::UIKit.UIAlertActionStyle.Cancel,
                _ => tcs.TrySetResult(false)));

            // A missing presenter counts as a refusal.
            if (!TryPresent(alert))
                return false;

            return await tcs.Task.ConfigureAwait(false);
        }
        catch
        {
            // Any exception while building, presenting or waiting is swallowed and read as a
            // refusal.
            return false;
        }
    }

    private static bool TryPresent(global::UIKit.UIViewController alert)
    {
        var presenter = MacDialogPresenter.GetPresenter();
        if (presenter is null)
            return false;

        presenter.PresentViewController(alert, true, null);
        return true;
    }
}
