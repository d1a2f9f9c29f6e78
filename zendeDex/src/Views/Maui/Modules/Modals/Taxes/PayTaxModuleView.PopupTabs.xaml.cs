using Microsoft.Maui.Controls;
using zendeDex.Modals;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Taxes;

public partial class PayTaxModuleView : MacSafeContentView
{
  public PayTaxModuleView()
  {
    InitializeComponent();
  }

  private void OnPaymentDetailsTabClicked(object sender, EventArgs e) =>
    SetTab(0);

  private void OnEftpsHelpTabClicked(object sender, EventArgs e) =>
    SetTab(1);

  /// <summary>
  /// Writes the tab to this view's SelectedTabIndex, which the tab chips and panels bind to, and
  /// also to the popup, which the XAML does not read.
  /// </summary>
  private void SetTab(int tabIndex)
  {
    SelectedTabIndex = tabIndex;
    if (BindingContext is PayTaxPopup popup)
    {
      popup.SelectedTabIndex = tabIndex;
    }
  }

  /// <summary>
  /// Null-conditional because the web view sits on the second tab.
  /// </summary>
  private void OnRefreshEftpsClicked(object sender, EventArgs e) =>
    EftpsWebView?.Reload();
}
