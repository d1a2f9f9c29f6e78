using zendeDex.Ui;

namespace zendeDex.Views.Maui;

/// <summary>The first screen of a new user; everything on it binds to LandingPageViewModel.</summary>
public partial class LandingPageView : MacSafeContentView
{
    public LandingPageView()
    {
        InitializeComponent();
    }
}
