namespace zendeDex.ViewModels.Payroll;

/// <summary>Whether the quarter-over-quarter change report covers one employee or all employees.</summary>
public enum QuarterlyChangeScope
{
    /// <summary>Current employee only.</summary>
    SelectedEmployee,

    /// <summary>All active employees for the quarter.</summary>
    AllEmployees
}
