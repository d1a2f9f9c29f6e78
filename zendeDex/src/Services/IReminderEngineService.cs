using zendeDex.Models.Reminders;

namespace zendeDex.Services;

/// <summary>
/// Alerts are generated and saved in separate calls, so generated alerts are not stored until
/// SaveAlertsAsync runs.
/// </summary>
public interface IReminderEngineService
{
    /// <summary>
    /// today is passed in rather than read from the clock, so due dates can be evaluated for any
    /// day.
    /// </summary>
    Task<List<ReminderAlert>> GenerateAlertsAsync(Guid companyId, DateTime today, CancellationToken cancellationToken = default);
    Task SaveAlertsAsync(List<ReminderAlert> alerts, CancellationToken cancellationToken = default);
    /// <summary>
    /// Dismissed alerts are no longer returned by the active alert queries.
    /// </summary>
    Task DismissAlertAsync(Guid alertId, CancellationToken cancellationToken = default);
    Task<List<ReminderAlert>> GetActiveAlertsAsync(Guid companyId, CancellationToken cancellationToken = default);
    /// <summary>
    /// A count of active alerts, so callers need not load the full list.
    /// </summary>
    Task<int> GetActiveAlertCountAsync(Guid companyId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Called after a state withholding filing is submitted so the Reminder Center can surface
    /// follow-up deadlines that depend on it.
    /// </summary>
    Task HandleStateFilingSubmittedAsync(zendeDex.Models.StateFiling.StateFilingHistory filing, CancellationToken cancellationToken = default);
}
