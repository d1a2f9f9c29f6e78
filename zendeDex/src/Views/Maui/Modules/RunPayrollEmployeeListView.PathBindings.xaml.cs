/*
 * Builds MAUI bindings in code, taking each path from nameof so that renaming the bound property
 * also changes the path string.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using zendeDex.Services;
using zendeDex.ViewModels.Payroll;

namespace zendeDex.Views.Maui.Modules;

public partial class RunPayrollEmployeeListView : ContentView
{
    internal static BindingBase CreateHoursDeltaBadgeForegroundBinding(IValueConverter converter)
    {
        return new Binding(nameof(PayrollRunEmployeeRow.HoursDeltaBadgeForeground), converter: converter);
    }

    /// <summary>
    /// The mode is passed through as given, and the path resolves against whatever BindingContext
    /// the target element has.
    /// </summary>
    internal static BindingBase CreateIsDirectDepositBinding(BindingMode mode)
    {
        return new Binding(nameof(PayrollRunEmployeeRow.IsDirectDeposit), mode);
    }

    /// <summary>
    /// This path names a RunPayrollViewModel property rather than a row property, so it resolves
    /// only where BindingContext exposes that name.
    /// </summary>
    internal static BindingBase CreateIsPayrollEmployeesReadyBinding(IValueConverter converter)
    {
        return new Binding(nameof(RunPayrollViewModel.IsPayrollEmployeesReady), converter: converter);
    }
}
