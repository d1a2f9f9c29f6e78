using zendeDex.Ui;

namespace zendeDex.Views.Maui;

/// <summary>The account's registered devices and what can be done to each.</summary>
public partial class ManageDevicesPageView : MacSafeContentView
{
    public ManageDevicesPageView()
    {
        InitializeComponent();
    }
}
