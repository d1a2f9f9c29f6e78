using zendeDex.Models.Provider;
using zendeDex.Services.Provider;
using Microsoft.Maui.Graphics;
namespace zendeDex.Views.Maui.Modules.ReportsHub;
public partial class ProviderAdminCenterModuleView : zendeDex.Ui.MacSafeContentView
{
    public ProviderAdminCenterModuleView()
    {
        // InitializeComponent builds every control from the XAML; nothing else is set up in code.
        InitializeComponent();
    }
}
