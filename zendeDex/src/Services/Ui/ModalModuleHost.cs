/*
 * Wraps a module view model in a ContentPage inside a NavigationPage and pushes it modally on the
 * first navigation it can find. The view model factory receives a Close callback. ShowDialogAsync
 * waits until the page is closed through that callback or disappears, while ShowAsync returns as
 * soon as the push completes. The main-thread lambdas share the TaskCompletionSource and the
 * closed flag, so the two close paths settle the result only once.
 */
using zendeDex.Ui;

namespace zendeDex.Services.Ui;

/// <summary>
/// Hosts MAUI module views in their own navigation stack/modal page.
/// </summary>
public static class ModalModuleHost
{
    public static Task<bool?> ShowDialogAsync(string title, Func<Action, object> viewModelFactory)
        => ShowCoreAsync(title, viewModelFactory, modal: true);

    public static Task ShowAsync(string title, Func<Action, object> viewModelFactory)
        => ShowCoreAsync(title, viewModelFactory, modal: false);

    private static async Task<bool?> ShowCoreAsync(string title, Func<Action, object> viewModelFactory, bool modal)
    {
        var tcs = new TaskCompletionSource<bool?>(TaskCreationOptions.RunContinuationsAsynchronously);
        var closed = false;
        NavigationPage? navPage = null;

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // The closed flag lets Close run only once; it pops the current top of the modal
            // stack, ignoring navigation errors, and reports true in all cases.
            void Close()
            {
                if (closed) return;
                closed = true;
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        var nav = ResolveNavigation();
                        if (nav is not null && nav.ModalStack.Count > 0)
                            await nav.PopModalAsync();
                    }
                    catch
                    {
                        // ignore nav errors when modal is already closed
                    }
                    finally
                    {
                        tcs.TrySetResult(true);
                    }
                });
            }

            // The factory runs on the main thread and may keep Close to call later.
            var vm = viewModelFactory(Close);
            var content = ModalModuleViewFactory.CreateView(vm);
            if (content is not null)
                UiPageLayoutHelper.ApplyFullWidth(content);

            var page = new ContentPage
            {
                Title = title,
                BackgroundColor = Color.FromArgb("#F4F7F5"),
                Content = content,
                Padding = new Thickness(0)
            };

            navPage = new NavigationPage(page)
            {
                BarBackgroundColor = (Color?)Application.Current?.Resources["Primary"] ?? Color.FromArgb("#2D6A4F"),
                BarTextColor = Colors.White
            };

            // A dismissal that did not go through Close still resolves the dialog as true; when
            // Close started it, the flag stops a second result.
            navPage.Disappearing += (_, _) =>
            {
                if (!closed)
                    tcs.TrySetResult(true);
            };
        });

        if (navPage is null)
        {
            tcs.TrySetResult(false);
            return false;
        }

        // With no window page and no Shell navigation the page is never shown and the call returns
        // false.
        var nav = await MainThread.InvokeOnMainThreadAsync(ResolveNavigation).ConfigureAwait(true);
        if (nav is null)
        {
            tcs.TrySetResult(false);
            return false;
        }

        await MainThread.InvokeOnMainThreadAsync(() => nav.PushModalAsync(navPage)).ConfigureAwait(true);

        // Non-modal callers return right after the push and do not wait for the page to close.
        if (!modal)
            return true;

        return await tcs.Task.ConfigureAwait(true);
    }

    /// <summary>
    /// Uses the navigation of the first window that has a page, falls back to Shell.Current, and
    /// returns null if neither exists.
    /// </summary>
    private static INavigation? ResolveNavigation()
    {
        foreach (var window in Application.Current?.Windows ?? Array.Empty<Window>())
        {
            if (window.Page?.Navigation is { } nav)
                return nav;
        }

        return Shell.Current?.Navigation;
    }
}
