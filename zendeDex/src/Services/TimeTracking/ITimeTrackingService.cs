/*
 * Declares the company-scoped time-clock contract: reading entries, employee self-service clock
 * actions, manager edits and approvals, offline replay, and per-company settings. Every member
 * takes a companyId first and an optional cancellation token last.
 */
using zendeDex.Models.TimeTracking;

namespace zendeDex.Services.TimeTracking;

public interface ITimeTrackingService
{
    /// <summary>
    /// Returns one employee's entries for the from–to range as a read-only list.
    /// </summary>
    Task<IReadOnlyList<TimeEntry>> GetByEmployeeAsync(Guid companyId, Guid employeeId, DateTime from, DateTime to, CancellationToken cancellationToken = default);
    /// <summary>
    /// Lists entries across the whole company, with no employee filter.
    /// </summary>
    Task<IReadOnlyList<TimeEntry>> GetPendingApprovalsAsync(Guid companyId, CancellationToken cancellationToken = default);
    /// <summary>
    /// The result is nullable, so callers must handle the case where no open shift comes back.
    /// </summary>
    Task<TimeEntry?> GetOpenShiftAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);

    /// <summary>Tablet / phone self-service clock-in.</summary>
    Task<TimeEntry> ClockInAsync(Guid companyId, Guid employeeId, string storeId, string? notes = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike ClockInAsync it takes no storeId, and it returns the resulting entry.
    /// </summary>
    Task<TimeEntry> ClockOutAsync(Guid companyId, Guid employeeId, string? notes = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// The break and lunch calls take only the company and employee ids and return no entry, so
    /// callers must query again to see the change.
    /// </summary>
    Task StartBreakAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);
    Task EndBreakAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);
    Task StartLunchAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);
    Task EndLunchAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);

    /// <summary>Manager/admin entry: create or update a shift directly.</summary>
    Task<TimeEntry> AddOrUpdateEntryAsync(Guid companyId, TimeEntry entry, string changedBy, string reason, CancellationToken cancellationToken = default);

    /// <summary>Manager approval.</summary>
    Task ApproveAsync(Guid companyId, Guid entryId, string approvedBy, CancellationToken cancellationToken = default);

    /// <summary>Manager rejection with note.</summary>
    Task RejectAsync(Guid companyId, Guid entryId, string approvedBy, string note, CancellationToken cancellationToken = default);

    /// <summary>Replay the offline queue.</summary>
    Task SyncOfflineAsync(Guid companyId, CancellationToken cancellationToken = default);

    Task<TimeTrackingSettings> GetSettingsAsync(Guid companyId, CancellationToken cancellationToken = default);
}
