/*
 * Restarts the app on the main thread by opening a new window with a fresh AppShell and then
 * closing the first existing window. If no window exists, the app quits instead. Shutdown simply
 * quits.
 */
using Microsoft.Maui.Controls;

namespace zendeDex.Services.Ui;

public sealed class MauiAppLifecycleService : IAppLifecycleService
{
    public void RestartApplication()
    {
        if (Application.Current is null)
        {
            return;
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
            var currentWindow = Application.Current.Windows.FirstOrDefault();
            if (currentWindow is null)
            {
                Application.Current.Quit();
                return;
            }

            Application.Current.OpenWindow(new Window(new zendeDex.AppShell()));
            Application.Current.CloseWindow(currentWindow);
        });
    }

    public void ShutdownApplication()
    {
        Application.Current?.Quit();
    }
}
