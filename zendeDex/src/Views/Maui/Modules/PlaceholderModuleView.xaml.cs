/*
 * Builds a module view from its XAML markup, optionally replacing the title label's text with a
 * given title.
 */
namespace zendeDex.Views.Maui.Modules;

public partial class PlaceholderModuleView : Ui.MacSafeContentView
{
    public PlaceholderModuleView()
    {
        InitializeComponent();
    }

    public PlaceholderModuleView(string title)
    {
        InitializeComponent();
        // The label exists only after InitializeComponent runs, so the title is set afterwards.
        TitleLabel.Text = title;
    }
}
