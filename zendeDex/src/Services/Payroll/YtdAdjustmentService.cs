using zendeDex.Models;

namespace zendeDex.Services.Payroll;

/// <summary>
/// Recomputes an employee's year-to-date totals after a void, correction, reversal or supplemental
/// check, and records why in the employee audit log.
/// </summary>
public class YtdAdjustmentService : IYtdAdjustmentService
{
    private readonly IYtdCalculator _ytdCalculator;
    private readonly IEmployeeService _employeeService;

    public YtdAdjustmentService(IYtdCalculator ytdCalculator, IEmployeeService employeeService)
    {
        _ytdCalculator = ytdCalculator;
        _employeeService = employeeService;
    }

    public async Task<YtdSummary> RecalculateYtdAsync(Guid companyId, Guid employeeId, int year, DateTime throughDate, string reason, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(reason))
            throw new ArgumentException("A reason is required to recalculate YTD.", nameof(reason));

        // A through-date past the year's end is held to December 31 of that year.
        var yearEnd = new DateTime(year, 12, 31, 23, 59, 59);
        var through = throughDate > yearEnd ? yearEnd : throughDate;
        var summary = await _ytdCalculator.GetYtdAsync(companyId, employeeId, year, through, cancellationToken);

        await _employeeService.AddAuditLogAsync(companyId, new EmployeeAuditLog
        {
            Id = Guid.NewGuid(),
            EmployeeId = employeeId,
            Action = "YtdRecalculated",
            ChangedBy = Environment.UserName,
            Timestamp = DateTime.UtcNow,
            Details = $"{reason.Trim()}: YTD {year} through {through:d} gross {summary.Gross:N2}, federal {summary.Federal:N2}, state {summary.State:N2}, SS {summary.Ss:N2}, Medicare {summary.Medicare:N2}, net {summary.Net:N2}."
        }, cancellationToken);
        return summary;
    }
}
