namespace zendeDex.ViewModels.Payroll;

/// <summary>Preflight message severity.</summary>
public enum PayrollPreflightSeverity
{
    /// <summary>Informational.</summary>
    Info,
    /// <summary>Warning.</summary>
    Warning,
    /// <summary>Blocks finalize until resolved.</summary>
    Blocker
}
