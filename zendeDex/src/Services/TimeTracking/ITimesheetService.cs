/*
 * Declares timesheet summaries for one employee over a week, two weeks, a month, or an explicit
 * start–end range, all returning the same TimesheetSummary shape.
 */
using zendeDex.Models.TimeTracking;

namespace zendeDex.Services.TimeTracking;

public interface ITimesheetService
{
    Task<TimesheetSummary> GetWeeklyTimesheet(Guid companyId, Guid employeeId, DateTime weekStart, CancellationToken cancellationToken = default);
    Task<TimesheetSummary> GetBiWeeklyTimesheet(Guid companyId, Guid employeeId, DateTime anchorStart, CancellationToken cancellationToken = default);
    Task<TimesheetSummary> GetMonthlyTimesheet(Guid companyId, Guid employeeId, DateTime month, CancellationToken cancellationToken = default);
    Task<TimesheetSummary> GetTimesheet(Guid companyId, Guid employeeId, DateTime start, DateTime end, CancellationToken cancellationToken = default);
}
