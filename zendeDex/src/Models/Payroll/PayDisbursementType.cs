namespace zendeDex.Models.Payroll;

/// <summary>Whether net pay goes out as a paper check or by direct deposit.</summary>
public enum PayDisbursementType
{
    Check,
    DirectDeposit
}
