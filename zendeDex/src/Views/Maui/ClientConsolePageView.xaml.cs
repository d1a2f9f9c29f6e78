/*
 * Code-behind for a page view that loads its XAML-defined content on a MacSafeContentView base.
 */
using zendeDex.Ui;

namespace zendeDex.Views.Maui;

public partial class ClientConsolePageView : MacSafeContentView
{
    public ClientConsolePageView()
    {
        InitializeComponent();
    }
}
