/*
 * Shows the payroll quarterly-change chart for a RunPayrollViewModel as a modal page and completes
 * only after that page goes away. The view's close handler pops the top modal page, and the
 * Disappearing event covers other dismissals. Both signal the same TaskCompletionSource, and
 * TrySetResult makes the second signal harmless.
 */
using zendeDex.Ui;
using zendeDex.ViewModels.Payroll;
using zendeDex.Views.Maui.Modules;

namespace zendeDex.Services.Ui;

/// <summary>
/// Opens <see cref="PayrollChangeChartModuleView"/> in its own modal NavigationPage.
/// </summary>
public static class PayrollChangeChartHost
{
    public static async Task ShowAsync(RunPayrollViewModel viewModel)
    {
        var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var chartView = new PayrollChangeChartModuleView { BindingContext = viewModel };
        // The close handler completes the task in finally, even when popping fails or there is
        // nothing to pop.
        chartView.SetCloseHandler(() =>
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
                }
                finally
                {
                    tcs.TrySetResult();
                }
            }));

        var page = new ContentPage
        {
            Title = viewModel.QuarterlyChangeWindowTitle,
            BackgroundColor = Color.FromArgb("#F3F4F6"),
            Content = chartView
        };

        var modal = new NavigationPage(page)
        {
            BarBackgroundColor = Color.FromArgb("#2D6A4F"),
            BarTextColor = Colors.White
        };

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            var nav = ResolveNavigation();
            // With no navigation the chart is not shown and the method returns right away.
            if (nav is null)
            {
                tcs.TrySetResult();
                return;
            }

            // Subscribing before the push means any disappearance after the page is shown ends the
            // wait.
            modal.Disappearing += (_, _) => tcs.TrySetResult();
            await nav.PushModalAsync(modal);
        });

        await tcs.Task.ConfigureAwait(true);
    }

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
