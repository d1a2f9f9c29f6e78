/*
 * Builds an employee's timesheet summary for a week, two weeks, a calendar month or a custom
 * range. Each public method turns its dates into a window from the start of the first day to the
 * last tick of the final day. A shared builder then fetches entries for that window, keeps
 * approved ones and totals their hours.
 */
using zendeDex.Models.TimeTracking;

namespace zendeDex.Services.TimeTracking;

public sealed class TimesheetService : ITimesheetService
{
    private readonly ITimeTrackingService _timeTrackingService;

    public TimesheetService(ITimeTrackingService timeTrackingService)
    {
        _timeTrackingService = timeTrackingService;
    }

    public async Task<TimesheetSummary> GetWeeklyTimesheet(Guid companyId, Guid employeeId, DateTime weekStart, CancellationToken cancellationToken = default)
    {
        var start = weekStart.Date;
        // The end is the last tick of the sixth day after start, so the window spans seven whole
        // days.
        var end = start.AddDays(6).Date.AddDays(1).AddTicks(-1);
        return await BuildSummaryAsync(companyId, employeeId, start, end, cancellationToken);
    }

    public async Task<TimesheetSummary> GetBiWeeklyTimesheet(Guid companyId, Guid employeeId, DateTime anchorStart, CancellationToken cancellationToken = default)
    {
        var start = anchorStart.Date;
        // Same scheme over fourteen days: the anchor day through the end of the fourteenth.
        var end = start.AddDays(13).Date.AddDays(1).AddTicks(-1);
        return await BuildSummaryAsync(companyId, employeeId, start, end, cancellationToken);
    }

    public async Task<TimesheetSummary> GetMonthlyTimesheet(Guid companyId, Guid employeeId, DateTime month, CancellationToken cancellationToken = default)
    {
        // Day and time are dropped, so any date inside a month yields the same window, ending one
        // tick before the next month's first day.
        var start = new DateTime(month.Year, month.Month, 1);
        var end = start.AddMonths(1).AddTicks(-1);
        return await BuildSummaryAsync(companyId, employeeId, start, end, cancellationToken);
    }

    public async Task<TimesheetSummary> GetTimesheet(Guid companyId, Guid employeeId, DateTime start, DateTime end, CancellationToken cancellationToken = default)
    {
        // Both days are whole: entries late on the end day are included.
        return await BuildSummaryAsync(companyId, employeeId, start.Date, end.Date.AddDays(1).AddTicks(-1), cancellationToken);
    }

    private async Task<TimesheetSummary> BuildSummaryAsync(Guid companyId, Guid employeeId, DateTime start, DateTime end, CancellationToken cancellationToken)
    {
        // Only approved entries count, so other statuses are dropped before any total is taken.
        var entries = (await _timeTrackingService.GetByEmployeeAsync(companyId, employeeId, start, end, cancellationToken))
            .Where(e => e.Status == TimeEntryStatus.Approved)
            .ToList();

        return new TimesheetSummary
        {
            EmployeeId = employeeId,
            PeriodStart = start,
            PeriodEnd = end,
            DailyEntries = entries.OrderBy(x => x.ClockIn).ToList(),
            TotalRegularHours = entries.Sum(x => x.RegularHours),
            TotalOvertimeHours = entries.Sum(x => x.OvertimeHours),
            PTOHours = entries.Where(x => x.EntryType == TimeEntryType.PTO).Sum(x => x.RegularHours),
            SickHours = entries.Where(x => x.EntryType == TimeEntryType.Sick).Sum(x => x.RegularHours),
            HolidayHours = entries.Where(x => x.EntryType == TimeEntryType.Holiday).Sum(x => x.RegularHours)
        };
    }
}
