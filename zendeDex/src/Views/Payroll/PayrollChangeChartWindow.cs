namespace zendeDex.Views.Payroll;

/// <summary>
/// The quarterly change chart as a window of the WPF-style window list. The chart itself opens as a
/// modal page (PayrollChangeChartHost), so no such window is ever in the list.
/// </summary>
public sealed class PayrollChangeChartWindow : System.Windows.Window
{
}
