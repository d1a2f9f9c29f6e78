namespace zendeDex.Models.TimeTracking;

/// <summary>Approved time for one employee over a period.</summary>
public class TimesheetSummary
{
    public Guid EmployeeId { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    /// <summary>
    /// The approved entries behind the totals below.
    /// </summary>
    public List<TimeEntry> DailyEntries { get; set; } = new();
    public decimal TotalRegularHours { get; set; }
    public decimal TotalOvertimeHours { get; set; }
    /// <summary>
    /// PTO, sick and holiday hours are kept apart from the regular and overtime totals.
    /// </summary>
    public decimal PTOHours { get; set; }
    public decimal SickHours { get; set; }
    public decimal HolidayHours { get; set; }
}

public class OvertimeCalculationResult
{
    public decimal RegularHours { get; set; }
    public decimal OvertimeHours { get; set; }
}
