namespace zendeDex.Services.Accounting;

/// <summary>One accounting period lock as listed on the close and integrity screen.</summary>
public sealed class AccountingPeriodLockRow
{
    public Guid Id { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public bool IsLocked { get; set; }
    public string Reason { get; set; } = string.Empty;
    public string LockedBy { get; set; } = string.Empty;
    public DateTime LockedAtUtc { get; set; }
}
