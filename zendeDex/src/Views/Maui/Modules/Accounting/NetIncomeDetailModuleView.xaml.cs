namespace zendeDex.Views.Maui.Modules.Accounting;

public partial class NetIncomeDetailModuleView : zendeDex.Ui.MacSafeContentView
{
    /// <summary>
    /// The host assigns the NetIncomeDetailViewModel as binding context.
    /// </summary>
    public NetIncomeDetailModuleView()
    {
        InitializeComponent();
    }
}
