using zendeDex.Models.Calendar;

namespace zendeDex.Services.Calendar;

/// <summary>
/// Builds the visual weekly/monthly backbone for compliance deadlines.
/// </summary>
public interface IComplianceCalendarBuilder
{
    /// <summary>
    /// Builds deadlines for one company's calendar year.
    /// </summary>
    Task<List<ComplianceCalendarEvent>> BuildCalendarAsync(
        Guid companyId,
        int year,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Per-company URL for calendar subscription.
    /// </summary>
    string GetSubscriptionUrl(Guid companyId);
}
