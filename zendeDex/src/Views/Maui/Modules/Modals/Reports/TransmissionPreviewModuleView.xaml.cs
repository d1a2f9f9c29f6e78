/*
 * A XAML view whose markup is compiled at build time and loaded by its constructor.
 */
using zendeDex.Ui;
using Microsoft.Maui.Controls.Xaml;

#nullable disable
namespace zendeDex.Views.Maui.Modules.Modals.Reports;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TransmissionPreviewModuleView : MacSafeContentView
{
  /// <summary>
  /// InitializeComponent builds the XAML content; without it the view stays empty.
  /// </summary>
  public TransmissionPreviewModuleView() => this.InitializeComponent();
}
