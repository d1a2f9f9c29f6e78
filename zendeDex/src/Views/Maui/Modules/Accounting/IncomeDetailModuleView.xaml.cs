/*
 * Code-behind for a XAML view; its constructor only builds the markup-defined layout.
 */
using zendeDex.Ui;
using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui.Modules.Accounting;

public partial class IncomeDetailModuleView : MacSafeContentView
{
   public IncomeDetailModuleView()
   {
      InitializeComponent();
   }
}
