using zendeDex.Ui;

namespace zendeDex.Views.Maui;

/// <summary>The short add-company form with its readiness checks.</summary>
public partial class AddCompanyPageView : MacSafeContentView
{
    public AddCompanyPageView()
    {
        InitializeComponent();
    }
}
