/*
 * Code-behind for a MAUI view that, when a row is tapped, makes that row's item the selected row
 * on the view's payroll-run view model.
 */
using zendeDex.ViewModels.Payroll;
using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui.Modules;

public partial class RunPayrollEmployeeListView : ContentView
{
    public RunPayrollEmployeeListView()
    {
        InitializeComponent();
    }

    private void OnEmployeeRowTapped(object sender, TappedEventArgs e)
    {
        // The tapped element's binding context must be a row item; taps on anything else are
        // ignored.
        if (sender is not BindableObject bindable || bindable.BindingContext is not PayrollRunEmployeeRow row)
            return;

        // The view's own binding context must be the run view model, or the tap changes nothing.
        if (BindingContext is not RunPayrollViewModel vm)
            return;

        vm.SelectedRow = row;
    }
}
