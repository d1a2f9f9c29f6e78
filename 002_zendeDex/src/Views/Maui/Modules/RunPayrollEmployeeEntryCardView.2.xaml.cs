namespace zendeDex.Views.Maui.Modules;

public partial class RunPayrollEmployeeEntryCardView : ContentView
{
    /// <summary>
    /// Lets the parent payroll screen hand its view model to each card through a XAML binding.
    /// </summary>
    public static readonly BindableProperty PayrollVmProperty =
        BindableProperty.Create(
            nameof(PayrollVm),
            typeof(zendeDex.ViewModels.Payroll.RunPayrollViewModel),
            typeof(RunPayrollEmployeeEntryCardView));

    public zendeDex.ViewModels.Payroll.RunPayrollViewModel? PayrollVm { get; set; }
}
