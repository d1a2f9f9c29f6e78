/*
 * A MAUI card view that exposes its payroll view model as a bindable property, so a parent page
 * can bind or assign it.
 */
using zendeDex.ViewModels.Payroll;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.Shapes;
using zendeDex.ViewModels.Shared;

namespace zendeDex.Views.Maui.Modules;

[XamlCompilation(XamlCompilationOptions.Skip)]
public partial class RunPayrollEmployeeEntryCardView : ContentView
{
    /// <summary>
    /// No default value is given, so PayrollVm stays null until a binding or caller sets it.
    /// </summary>
    public static readonly BindableProperty PayrollVmProperty = BindableProperty.Create(
        nameof(PayrollVm), typeof(RunPayrollViewModel), typeof(RunPayrollEmployeeEntryCardView));

    public RunPayrollViewModel? PayrollVm
    {
        get => (RunPayrollViewModel?)GetValue(PayrollVmProperty);
        set => SetValue(PayrollVmProperty, value);
    }

    public RunPayrollEmployeeEntryCardView()
    {
        // Compilation is skipped, so this parses the XAML at runtime.
        InitializeComponent();
    }
}
