using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace zendeDex.Services.Ui;

/// <summary>Applies the saved theme name ("Dark" or anything else for light) to the running app.</summary>
public static class ThemeApplier
{
    public static void Apply(string? theme)
    {
        if (Application.Current is not { } app)
            return;

        app.UserAppTheme = string.Equals(theme?.Trim(), "Dark", StringComparison.OrdinalIgnoreCase)
            ? AppTheme.Dark
            : AppTheme.Light;
    }
}
