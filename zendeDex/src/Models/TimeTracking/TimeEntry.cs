namespace zendeDex.Models.TimeTracking;

public class TimeEntry
{
    public Guid EntryId { get; set; }
    public DateTime? ApprovedAt { get; set; }
    public string? ApprovedBy { get; set; }
    public bool AutoDeductBreak { get; set; }
    public bool AutoDeductLunch { get; set; }
    /// <summary>
    /// Break and lunch are whole minutes, while RegularHours and OvertimeHours are decimal hours.
    /// </summary>
    public int BreakMinutes { get; set; }
    public DateTime ClockIn { get; set; }
    /// <summary>
    /// Null while the employee has not clocked out.
    /// </summary>
    public DateTime? ClockOut { get; set; }
    public DateTime CreatedAt { get; set; }
    public Guid EmployeeId { get; set; }
    public TimeEntryType EntryType { get; set; }
    public bool IsBreakPaid { get; set; }
    public bool IsSynced { get; set; }
    public int LunchMinutes { get; set; }
    public string? Notes { get; set; }
    public decimal OvertimeHours { get; set; }
    /// <summary>
    /// Decimal hours, so 7.5 means seven and a half hours.
    /// </summary>
    public decimal RegularHours { get; set; }
    public TimeEntryStatus Status { get; set; }
    public string StoreId { get; set; } = string.Empty;
    public DateTime UpdatedAt { get; set; }
}
