/*
 * Shows the check-printing view as a modal page and returns a task that completes when that modal
 * closes. The view model gets a close callback that pops the modal and resolves true. A
 * Disappearing handler resolves true when the modal goes away by another route, and the result is
 * false when no navigation can be found. The shared closed flag stops the Disappearing handler
 * from resolving once the close callback has run, and the view is set as the view model's
 * signature-capture presenter.
 */
using zendeDex.ViewModels.Payroll;
using zendeDex.Views.Maui.Modules;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace zendeDex.Services.Ui;

/// <summary>
/// Hosts <see cref="CheckPrintingModuleView"/> with native signature capture on macOS.
/// </summary>
public static class CheckPrintingHost
{
    public static async Task<bool?> ShowDialogAsync(Func<Action, CheckPrintingViewModel> viewModelFactory)
    {
        // Continuations run asynchronously, so setting the result inside a UI callback does not
        // resume the awaiting caller inline in that callback.
        var tcs = new TaskCompletionSource<bool?>(TaskCreationOptions.RunContinuationsAsynchronously);
        var closed = false;

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // The closed flag turns repeat calls into no-ops, and finally sets the result even
            // when popping throws, so the caller is always released.
            void CloseHost()
            {
                if (closed)
                    return;

                closed = true;
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        var nav = ResolveNavigation();
                        if (nav?.ModalStack.Count > 0)
                            await nav.PopModalAsync();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        tcs.TrySetResult(true);
                    }
                });
            }

            var viewModel = viewModelFactory(CloseHost);
            var view = new CheckPrintingModuleView { BindingContext = viewModel };
            viewModel.SetSignatureCapturePresenter(view.CaptureSignatureAsync);

            var page = new ContentPage
            {
                Title = Resources.Strings.AppResources.CheckPrintingWindow_Title,
                BackgroundColor = Color.FromArgb("#F3F4F6"),
                Content = view
            };

            var modalRoot = new NavigationPage(page)
            {
                BarBackgroundColor = Color.FromArgb("#2D6A4F"),
                BarTextColor = Colors.White
            };

            var nav = ResolveNavigation();
            if (nav == null)
            {
                tcs.TrySetResult(false);
                return;
            }

            modalRoot.Disappearing += (_, _) =>
            {
                if (!closed)
                    tcs.TrySetResult(true);
            };

            await nav.PushModalAsync(modalRoot);
        });

        // Awaited outside the main-thread lambda, because that lambda ends once the modal is
        // pushed, while this waits for the modal to close.
        return await tcs.Task.ConfigureAwait(true);
    }

    private static INavigation? ResolveNavigation()
    {
        foreach (var window in Application.Current?.Windows ?? Array.Empty<Window>())
        {
            var nav = window.Page?.Navigation;
            if (nav != null)
                return nav;
        }

        return Shell.Current?.Navigation;
    }
}
