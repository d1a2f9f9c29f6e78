/*
 * Shows alert and confirm dialogs through MacUIKitDialog and moves each request onto the main
 * thread when it comes from another thread.
 */
using zendeDex.Services.Ui.Compat;
using Microsoft.Maui.ApplicationModel;

namespace zendeDex.Services.Ui;

/// <summary>
/// Native dialog host using <see cref="MacUIKitDialog"/>.
/// </summary>
public sealed class MauiDialogService : IDialogService
{
    /// <summary>
    /// On the main thread the core call is returned directly. From other threads,
    /// InvokeOnMainThreadAsync starts it on the main thread, and its task completes only when the
    /// dialog's own task does.
    /// </summary>
    public Task ShowAlertAsync(string title, string message, string cancel = "OK")
    {
        if (MainThread.IsMainThread)
            return ShowAlertCoreAsync(title, message, cancel);

        return MainThread.InvokeOnMainThreadAsync(() => ShowAlertCoreAsync(title, message, cancel));
    }

    public Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel")
    {
        if (MainThread.IsMainThread)
            return ShowConfirmCoreAsync(title, message, accept, cancel);

        return MainThread.InvokeOnMainThreadAsync(() => ShowConfirmCoreAsync(title, message, accept, cancel));
    }

    private static Task ShowAlertCoreAsync(string title, string message, string cancel)
        => ShowAlertOnMacAsync(title, message, cancel);

    private static Task<bool> ShowConfirmCoreAsync(string title, string message, string accept, string cancel)
        => ShowConfirmOnMacAsync(title, message, accept, cancel);

    private static async Task ShowAlertOnMacAsync(string title, string message, string cancel)
    {
        // Yielding first hands the caller an incomplete task at once, so the native dialog opens
        // from a later continuation and not inside the caller's current call.
        await Task.Yield();
        await MacUIKitDialog.ShowAlertAsync(title, message, cancel).ConfigureAwait(false);
    }

    private static async Task<bool> ShowConfirmOnMacAsync(string title, string message, string accept, string cancel)
    {
        await Task.Yield();
        // The returned bool comes straight from MacUIKitDialog.ShowConfirmAsync, so its meaning
        // for each button is decided there.
        return await MacUIKitDialog.ShowConfirmAsync(title, message, accept, cancel).ConfigureAwait(false);
    }

    private static async Task ShowAlertWithMauiPageAsync(string title, string message, string cancel)
    {
        var page = MauiNavigationHelper.GetTopmostPage();
        if (page != null)
            await page.DisplayAlertAsync(title, message, cancel).ConfigureAwait(true);
    }

    private static async Task<bool> ShowConfirmWithMauiPageAsync(string title, string message, string accept, string cancel)
    {
        var page = MauiNavigationHelper.GetTopmostPage();
        return page != null && await page.DisplayAlertAsync(title, message, accept, cancel).ConfigureAwait(true);
    }
}
