namespace zendeDex.Views.Maui.Modules.ReportsHub;

/// <summary>
/// North Carolina NC-5 withholding reports module view.
/// </summary>
public partial class Nc5ModuleView : zendeDex.Ui.MacSafeContentView
{
  /// <summary>
  /// Sets no BindingContext; XAML bindings stay empty until one is assigned.
  /// </summary>
  public Nc5ModuleView()
  {
    InitializeComponent();
  }
}
