namespace System.Windows.Input;

public static class CommandManager
{
    public static event EventHandler? RequerySuggested;

    private static readonly object RaiseGate = new();

    /// <summary>
    /// Handlers always run on the main thread. From another thread the call is queued and returns
    /// before they run. Handlers run one call at a time, as where every thread counts as the main
    /// thread (the tests' inline main thread) two raises would set one button's state at once.
    /// </summary>
    public static void InvalidateRequerySuggested()
    {
        if (Microsoft.Maui.ApplicationModel.MainThread.IsMainThread)
        {
            lock (RaiseGate)
            {
                RequerySuggested?.Invoke(null, EventArgs.Empty);
            }
        }
        else
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                RequerySuggested?.Invoke(null, EventArgs.Empty));
        }
    }
}
