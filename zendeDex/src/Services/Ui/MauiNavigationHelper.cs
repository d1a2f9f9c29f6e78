/*
 * Finds the navigation objects and pages of the app's windows and modals, and pushes or pops pages
 * through them on the main thread. Root navigation is the navigation of the first window page that
 * has one, with the shell as fallback. Foreground navigation steps into a topmost modal
 * NavigationPage, and GetTopmostPage goes down to the top page. PushForegroundPageAsync waits for
 * a result from the pushed page, while TryPushForegroundPageAsync only reports whether a push
 * happened.
 */
using zendeDex.Views.Maui.Modules;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace zendeDex.Services.Ui;

public static class MauiNavigationHelper
{
    public static INavigation? GetRootNavigation()
    {
        foreach (var window in Application.Current?.Windows ?? Array.Empty<Window>())
        {
            var rootNavigation = window.Page?.Navigation;
            if (rootNavigation != null)
                return rootNavigation;
        }

        return Shell.Current?.Navigation;
    }

    public static INavigation? GetForegroundNavigation()
    {
        var rootNavigation = GetRootNavigation();
        if (rootNavigation == null)
            return null;

        // Only a NavigationPage on top of the modal stack is entered. Any other kind of modal
        // falls back to the root navigation.
        if (rootNavigation.ModalStack.Count > 0)
        {
            if (rootNavigation.ModalStack[^1] is NavigationPage nav)
                return nav.Navigation;
        }

        return rootNavigation;
    }

    /// <summary>
    /// Uses the first window only, takes its top modal page (a page's ModalStack is its window's),
    /// then the top of that page's navigation stack.
    /// </summary>
    public static Page? GetTopmostPage()
    {
        Page? current = null;

        foreach (var window in Application.Current?.Windows ?? Array.Empty<Window>())
        {
            current = window.Page;
            break;
        }

        // When no window page exists, the shell's current page is used, then the shell itself.
        current ??= Shell.Current?.CurrentPage ?? Shell.Current;
        if (current == null)
            return null;

        var navigation = current.Navigation;

        if (navigation.ModalStack.Count > 0)
        {
            var modalPage = navigation.ModalStack[^1];
            if (modalPage is NavigationPage modalNavigationPage)
            {
                current = modalNavigationPage.CurrentPage ?? modalNavigationPage;
                navigation = modalNavigationPage.Navigation;
            }
            else
            {
                current = modalPage;
                navigation = modalPage.Navigation;
            }
        }

        // For example, a modal NavigationPage holding pages A and then B yields B. With no modal,
        // the top of the root page's own navigation stack is used.
        if (navigation.NavigationStack.Count > 0)
            current = navigation.NavigationStack[^1];

        return current;
    }

    public static async Task PopForegroundPageAsync(Page page)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // The page's own navigation is tried first. A pop happens only when the page is in
            // that stack, and PopAsync removes whatever page is on top of it.
            var navigation = page.Navigation ?? GetForegroundNavigation();
            if (navigation == null)
                return;

            if (navigation.NavigationStack.Contains(page))
                await navigation.PopAsync().ConfigureAwait(false);
        }).ConfigureAwait(true);
    }

    /// <summary>
    /// Pushes the page without waiting for it to be dismissed.
    /// </summary>
    public static async Task<bool> TryPushForegroundPageAsync(Page page)
    {
        var pushed = false;
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            var navigation = GetForegroundNavigation();
            if (navigation == null)
                return;

            await navigation.PushAsync(page);
            pushed = true;
        }).ConfigureAwait(true);

        return pushed;
    }

    public static async Task<bool> PushForegroundPageAsync(Page page)
    {
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The result handler is attached before the push so an early result is not missed.
        // Signature pages report whether the signature was saved, and other pages resolve false
        // when they disappear.
        if (page is ISignatureCaptureResultPage captureResultPage)
        {
            captureResultPage.SetResultCallback(saved => tcs.TrySetResult(saved));
        }
        else
        {
            page.Disappearing += (_, _) => tcs.TrySetResult(false);
        }

        var pushed = false;
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            var navigation = GetForegroundNavigation();
            if (navigation == null)
                return;

            await navigation.PushAsync(page);
            pushed = true;
        }).ConfigureAwait(true);

        // When nothing was pushed, returns false at once instead of waiting for a result that
        // would never arrive.
        if (!pushed)
            return false;

        return await tcs.Task.ConfigureAwait(true);
    }
}
