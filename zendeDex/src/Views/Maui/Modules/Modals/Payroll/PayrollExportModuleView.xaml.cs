/*
 * Backs a .NET MAUI view whose layout is declared in XAML; the constructor only builds that
 * markup's content.
 */
using zendeDex.Ui;
using System.ComponentModel.Design;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Graphics;

namespace zendeDex.Views.Maui.Modules.Modals.Payroll;

public partial class PayrollExportModuleView : MacSafeContentView
{
    public PayrollExportModuleView()
    {
        // Without this call, the elements declared in the XAML are never created.
        InitializeComponent();
    }
}
