namespace zendeDex.ViewModels.Payroll;

/// <summary>A numbered alert of the simple payroll wizard (0 is the duplicate-period banner).</summary>
public sealed record SimplePreflightAlertItem(int Number, string Message, PayrollPreflightSeverity Severity);
