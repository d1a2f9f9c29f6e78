namespace System.Windows.Input;

public static class CommandManager
{
    public static event EventHandler? RequerySuggested;

    /// <summary>
    /// Handlers always run on the main thread. From another thread the call is queued and returns
    /// before they run.
    /// </summary>
    public static void InvalidateRequerySuggested()
    {
        if (Microsoft.Maui.ApplicationModel.MainThread.IsMainThread)
        {
            RequerySuggested?.Invoke(null, EventArgs.Empty);
        }
        else
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                RequerySuggested?.Invoke(null, EventArgs.Empty));
        }
    }
}
