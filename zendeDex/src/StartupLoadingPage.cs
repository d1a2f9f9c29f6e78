/*
 * Builds a static loading screen: the app name, a running activity indicator, and a status line
 * that starts as "Starting…". Callers keep a reference to the page and update only that status
 * line, through SetStatus for progress and ShowError for a failure.
 */
namespace zendeDex;

/// <summary>Minimal first page so the splash can disappear while services load.</summary>
public sealed class StartupLoadingPage : ContentPage
{
    /// <summary>
    /// The only control kept after construction, because it is the only part of the page that
    /// changes.
    /// </summary>
    private readonly Label _statusLabel;

    public StartupLoadingPage()
    {
        BackgroundColor = Colors.White;
        Title = "zendeDex";

        _statusLabel = new Label
        {
            Text = "Starting…",
            HorizontalTextAlignment = TextAlignment.Center,
            FontSize = 14,
            TextColor = Color.FromArgb("#666666"),
        };

        Content = new Grid
        {
            Padding = 32,
            BackgroundColor = Colors.White,
            Children =
            {
                new VerticalStackLayout
                {
                    // Centering the stack inside the padded grid keeps the title, spinner and
                    // status in the middle of the screen at any window size.
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Spacing = 16,
                    Children =
                    {
                        new Label
                        {
                            Text = "zendeDex",
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontSize = 28,
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Color.FromArgb("#2D6A4F")
                        },
                        new ActivityIndicator
                        {
                            IsRunning = true,
                            Color = Color.FromArgb("#2D6A4F"),
                            HorizontalOptions = LayoutOptions.Center
                        },
                        _statusLabel
                    }
                }
            }
        };
    }

    /// <summary>
    /// Changes only the text, so once ShowError has run, later messages stay red.
    /// </summary>
    public void SetStatus(string message)
    {
        _statusLabel.Text = message;
    }

    /// <summary>
    /// Uses the same label as SetStatus, so the error replaces whatever progress text was there.
    /// </summary>
    public void ShowError(string message)
    {
        _statusLabel.Text = message;
        _statusLabel.TextColor = Color.FromArgb("#B42318");
    }
}
