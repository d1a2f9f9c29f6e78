namespace zendeDex.Models.Accounting;

public class AccountingPeriodLock
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public DateTime EndDate { get; set; }
    /// <summary>
    /// A row may exist with IsLocked false, so check the flag, not just presence.
    /// </summary>
    public bool IsLocked { get; set; }
    public DateTime LockedAtUtc { get; set; }
    public string LockedBy { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }
}
