namespace zendeDex.Models.TimeTracking;

/// <summary>
/// One settings row per company database; the defaults match the row the time-tracking upgrade
/// step inserts.
/// </summary>
public class TimeTrackingSettings
{
    public Guid Id { get; set; }
    public bool BreakPaidByDefault { get; set; } = true;
    public bool AutoDeductBreak { get; set; }
    public bool AutoDeductLunch { get; set; } = true;
    public bool EnableDailyOvertime { get; set; }
    public decimal DailyOvertimeThresholdHours { get; set; } = 8m;
    public bool EnableDoubleTime { get; set; }
    public decimal DoubleTimeThresholdHours { get; set; } = 12m;
}
