namespace zendeDex.ViewModels.Payroll;

/// <summary>One preflight finding of a payroll run.</summary>
public sealed record PayrollPreflightIssue(PayrollPreflightSeverity Severity, string Message);
