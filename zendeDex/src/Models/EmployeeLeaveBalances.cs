namespace zendeDex.Models;

public class EmployeeLeaveBalances
{
    /// <summary>
    /// Keyed by EmployeeId; there is no separate Id.
    /// </summary>
    public Guid EmployeeId { get; set; }
    public EmployeeAccrualMethod AccrualMethod { get; set; }
    public decimal PTOAccrued { get; set; }
    /// <summary>
    /// Stored, not computed from accrued minus taken, so the three values must be updated together.
    /// </summary>
    public decimal PTORemaining { get; set; }
    public decimal PTOTaken { get; set; }
    public decimal SickAccrued { get; set; }
    public decimal SickRemaining { get; set; }
    public decimal SickTaken { get; set; }
}
