namespace zendeDex.Models.Payroll;

/// <summary>How a paycheck was handed out when printed; Unknown falls back to the disbursement type.</summary>
public enum CheckPrintMode
{
    Unknown,
    PrintedCheck,
    DirectDeposit
}
