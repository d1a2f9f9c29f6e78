namespace zendeDex;

/// <summary>
/// The page a restarted window opens with (see MauiAppLifecycleService): the page the app's window
/// shows, built again from the container, so the new window starts from fresh view state.
/// </summary>
public sealed class AppShell : Shell
{
    public AppShell()
    {
        FlyoutBehavior = FlyoutBehavior.Disabled;
        var current = Application.Current?.Windows.FirstOrDefault()?.Page;
        // After one restart the window holds a shell; its page is the one to rebuild.
        if (current is Shell shell)
            current = shell.CurrentPage;
        if (current is null)
            return;

        var page = (Page)ActivatorUtilities.CreateInstance(App.Services, current.GetType());
        SetNavBarIsVisible(page, false);
        Items.Add(new ShellContent { Content = page });
    }
}
