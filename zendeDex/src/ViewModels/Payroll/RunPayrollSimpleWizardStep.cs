namespace zendeDex.ViewModels.Payroll;

/// <summary>Step in the simple run-payroll wizard flow.</summary>
public enum RunPayrollSimpleWizardStep
{
    /// <summary>Pick pay period and check date.</summary>
    Period = 0,
    /// <summary>Search employees and enter hours.</summary>
    Review = 1,
    /// <summary>Payment method and totals before finalize.</summary>
    Pay = 2,
    /// <summary>Tax wages/withholdings review, company tax update, then finalize.</summary>
    Taxes = 3
}
