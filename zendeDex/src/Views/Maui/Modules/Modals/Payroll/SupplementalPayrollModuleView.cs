/*
 * A view with no code of its own; its layout comes from the paired XAML, which is loaded when the
 * view is constructed.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Payroll;

[XamlCompilation(XamlCompilationOptions.Skip)]
public partial class SupplementalPayrollModuleView : MacSafeContentView
{
    public SupplementalPayrollModuleView()
    {
        // XAML compilation is skipped, so the markup is parsed at run time here and any XAML
        // errors show up on construction.
        InitializeComponent();
    }
}
