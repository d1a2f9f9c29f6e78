/*
 * Builds one newest-first, paged timeline for a company by merging events from four sources:
 * snapshots from the snapshot service, history and audit tables in the shared app database,
 * payroll and employee tables in the company's own database, and a per-company JSON-lines sync
 * file. GetTimelineAsync runs the four builders one after another and concatenates their lists. It
 * then applies the query's optional filters in memory, sorts and pages. Each source is cut to a
 * fixed number of its most recent rows, so filters and paging only ever see those slices. Event
 * types come either from fixed mappings or from substring tests in the three Resolve methods.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Timeline;
using zendeDex.Services.Versioning;
using Microsoft.EntityFrameworkCore;
using System.Globalization;
using System.Text.Json;

namespace zendeDex.Services.Timeline;

public sealed class TimelineService : ITimelineService
{
    /// <summary>
    /// Factory for the shared app database; BuildAppDbEventsAsync creates one context per call and
    /// disposes it in its finally block.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _appContextFactory;
    /// <summary>
    /// Opens a context on one company's own database, chosen by the company id passed in.
    /// </summary>
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly ISnapshotService _snapshotService;

    public TimelineService(
        IDbContextFactory<AppDbContext> appContextFactory,
        ICompanyDbContextFactory companyDbFactory,
        ISnapshotService snapshotService)
    {
        _appContextFactory = appContextFactory;
        _companyDbFactory = companyDbFactory;
        _snapshotService = snapshotService;
    }

    /// <summary>
    /// Returns one page of the merged timeline. Every call reloads all sources, so the cost does
    /// not depend on the page asked for. The query object is also changed: its Page and PageSize
    /// hold the clamped values afterwards.
    /// </summary>
    public async Task<IReadOnlyList<TimelineEvent>> GetTimelineAsync(
        Guid companyId,
        TimelineQuery query,
        CancellationToken cancellationToken = default)
    {
        // A page below 1 becomes 1. A size of 5 becomes 20 and a size of 5000 becomes 1000, so a
        // page never holds fewer than 20 or more than 1000 rows.
        query.Page = Math.Max(1, query.Page);
        query.PageSize = Math.Clamp(query.PageSize, 20, 1000);

        var events = new List<TimelineEvent>();

        // The sources are awaited in sequence, not in parallel. Their order here is also the order
        // that equal timestamps keep after sorting, because OrderByDescending is a stable sort.
        events.AddRange(await BuildSnapshotEventsAsync(companyId, cancellationToken));
        events.AddRange(await BuildAppDbEventsAsync(companyId, cancellationToken));
        events.AddRange(await BuildCompanyDbEventsAsync(companyId, cancellationToken));
        events.AddRange(await BuildSyncAndIncrementalEventsAsync(companyId, cancellationToken));

        // Each filter below narrows the previous one, so all given criteria must match together.
        // Nothing runs until the ToList at the end.
        IEnumerable<TimelineEvent> filtered = events;

        if (query.EventType.HasValue)
        {
            filtered = filtered.Where(x => x.EventType == query.EventType.Value);
        }

        if (!string.IsNullOrWhiteSpace(query.EntityName))
        {
            // Entity names must match in full, ignoring case; a partial name matches nothing.
            filtered = filtered.Where(x => string.Equals(x.EntityName, query.EntityName, StringComparison.OrdinalIgnoreCase));
        }

        if (query.FromUtc.HasValue)
        {
            // Both date bounds are inclusive. An event stamped exactly at FromUtc or ToUtc is
            // kept.
            filtered = filtered.Where(x => x.TimestampUtc >= query.FromUtc.Value);
        }

        if (query.ToUtc.HasValue)
        {
            filtered = filtered.Where(x => x.TimestampUtc <= query.ToUtc.Value);
        }

        if (!string.IsNullOrWhiteSpace(query.Keyword))
        {
            // A null Title or Description counts as no match for that field rather than throwing.
            filtered = filtered.Where(x =>
                (x.Title?.Contains(query.Keyword, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (x.Description?.Contains(query.Keyword, StringComparison.OrdinalIgnoreCase) ?? false));
        }

        if (!string.IsNullOrWhiteSpace(query.UserId))
        {
            // UserId, DeviceId and Store are matched as plain substrings of the metadata JSON text
            // or the description. A short value can therefore match inside unrelated ids or words.
            filtered = filtered.Where(x =>
                (x.MetadataJson?.Contains(query.UserId, StringComparison.OrdinalIgnoreCase) ?? false) ||
                x.Description.Contains(query.UserId, StringComparison.OrdinalIgnoreCase));
        }

        if (!string.IsNullOrWhiteSpace(query.DeviceId))
        {
            filtered = filtered.Where(x =>
                (x.MetadataJson?.Contains(query.DeviceId, StringComparison.OrdinalIgnoreCase) ?? false) ||
                x.Description.Contains(query.DeviceId, StringComparison.OrdinalIgnoreCase));
        }

        if (!string.IsNullOrWhiteSpace(query.Store))
        {
            filtered = filtered.Where(x =>
                (x.MetadataJson?.Contains(query.Store, StringComparison.OrdinalIgnoreCase) ?? false) ||
                x.Description.Contains(query.Store, StringComparison.OrdinalIgnoreCase));
        }

        // Paging applies after the sort. Page 3 with size 50 skips 100 events and takes the next
        // 50. A page past the end gives an empty list.
        return filtered
            .OrderByDescending(x => x.TimestampUtc)
            .Skip((query.Page - 1) * query.PageSize)
            .Take(query.PageSize)
            .ToList();
    }

    /// <summary>
    /// Maps each snapshot to one event. Any description containing "rollback", in any case, marks
    /// it as a Rollback. For example, "Pre-Rollback state" becomes a Rollback event titled
    /// "Pre-Rollback Snapshot".
    /// </summary>
    private async Task<IReadOnlyList<TimelineEvent>> BuildSnapshotEventsAsync(Guid companyId, CancellationToken cancellationToken)
    {
        var snapshots = await _snapshotService.ListSnapshotsAsync(companyId, cancellationToken);
        return snapshots.Select(x => new TimelineEvent
        {
            EventId = x.SnapshotId,
            CompanyId = x.CompanyId,
            TimestampUtc = x.CreatedAtUtc,
            EventType = x.Description.Contains("rollback", StringComparison.OrdinalIgnoreCase)
                ? TimelineEventType.Rollback
                : TimelineEventType.Snapshot,
            Title = x.Description.Contains("Pre-Rollback", StringComparison.OrdinalIgnoreCase)
                ? "Pre-Rollback Snapshot"
                : "Snapshot Created",
            Description = $"{x.Description} (by {x.CreatedByUserId})",
            EntityName = x.TargetEntityName,
            EntityId = x.TargetEntityId,
            SnapshotId = x.SnapshotId,
            MetadataJson = JsonSerializer.Serialize(new
            {
                x.SnapshotType,
                x.CreatedByUserId,
                x.VersionTag,
                x.TargetEntityName,
                x.TargetEntityId
            })
        }).ToList();
    }

    /// <summary>
    /// Reads six tables from the app database into one list. Each table is capped at its newest
    /// rows, and the tables are read in sequence on the same context.
    /// </summary>
    private async Task<IReadOnlyList<TimelineEvent>> BuildAppDbEventsAsync(Guid companyId, CancellationToken cancellationToken)
    {
        var events = new List<TimelineEvent>();
        var db = await _appContextFactory.CreateDbContextAsync(cancellationToken);
        try
        {
            // Only the 500 newest payments reach the timeline. Older ones never appear, even on
            // later pages.
            var payments = await db.PaymentHistory
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId)
                .OrderByDescending(x => x.Timestamp)
                .Take(500)
                .ToListAsync(cancellationToken);
            // Payments are typed as PayrollRun events; the amount is formatted as currency in the
            // current culture.
            events.AddRange(payments.Select(x => new TimelineEvent
            {
                EventId = x.Id,
                CompanyId = x.CompanyId,
                TimestampUtc = x.Timestamp,
                EventType = TimelineEventType.PayrollRun,
                Title = "Tax Payment Event",
                Description = $"{x.PaymentType} {x.Amount:C} via {x.PortalName} ({x.Status})",
                EntityName = "Payment",
                EntityId = x.Id.ToString("N"),
                MetadataJson = JsonSerializer.Serialize(new
                {
                    x.StateCode,
                    x.JurisdictionType,
                    x.ConfirmationNumber
                })
            }));

            var filingHistory = await db.StateFilingHistory
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId)
                .OrderByDescending(x => x.Timestamp)
                .Take(500)
                .ToListAsync(cancellationToken);
            events.AddRange(filingHistory.Select(x => new TimelineEvent
            {
                EventId = x.Id,
                CompanyId = x.CompanyId,
                TimestampUtc = x.Timestamp,
                EventType = TimelineEventType.Filing,
                Title = "State Filing Event",
                Description = $"{x.StateCode} {x.FilingType} {x.Period} ({x.Status})",
                EntityName = "StateFiling",
                EntityId = x.Id.ToString("N"),
                MetadataJson = JsonSerializer.Serialize(new
                {
                    x.ConfirmationNumber,
                    x.AmountFiled
                })
            }));

            var submissionHistory = await db.SubmissionHistory
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId)
                .OrderByDescending(x => x.Timestamp)
                .Take(500)
                .ToListAsync(cancellationToken);
            events.AddRange(submissionHistory.Select(x => new TimelineEvent
            {
                EventId = x.Id,
                CompanyId = x.CompanyId,
                TimestampUtc = x.Timestamp,
                EventType = TimelineEventType.Filing,
                Title = "Federal Submission Event",
                Description = $"{x.ReturnType} {x.Year} tracking {x.TrackingId} (Success: {x.Success})",
                EntityName = "Submission",
                EntityId = x.Id.ToString("N")
            }));

            // Backups sort by CreatedAt, which also becomes the event timestamp.
            var backups = await db.BackupMetadata
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId)
                .OrderByDescending(x => x.CreatedAt)
                .Take(500)
                .ToListAsync(cancellationToken);
            // The backup's free-text Notes are used as MetadataJson as they stand, so the metadata
            // filters search those notes.
            events.AddRange(backups.Select(x => new TimelineEvent
            {
                EventId = x.BackupId,
                CompanyId = x.CompanyId,
                TimestampUtc = x.CreatedAt,
                EventType = TimelineEventType.Backup,
                Title = "Backup Event",
                Description = $"{x.BackupType} backup {x.Version} ({x.FileSize} bytes) by {x.CreatedBy}",
                EntityName = "Backup",
                EntityId = x.BackupId.ToString("N"),
                MetadataJson = x.Notes
            }));

            // The 1000 newest recovery log rows are read. Each event is stamped with the requested
            // company id.
            var recoveryLogs = await db.RecoveryLogs
                .AsNoTracking()
                .OrderByDescending(x => x.Timestamp)
                .Take(1000)
                .ToListAsync(cancellationToken);
            events.AddRange(recoveryLogs.Select(x => new TimelineEvent
            {
                EventId = x.LogId,
                CompanyId = companyId,
                TimestampUtc = x.Timestamp,
                EventType = ResolveRecoveryEventType(x.Action, x.Details),
                Title = x.Action,
                Description = x.Details,
                EntityName = "Recovery",
                EntityId = x.LogId.ToString("N"),
                MetadataJson = JsonSerializer.Serialize(new { x.Severity, x.Repaired, x.BackupUsed })
            }));

            // Company audit rows keep the company id as EntityId, since they describe the company
            // itself.
            var companyAudit = await db.CompanyAuditLogs
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId)
                .OrderByDescending(x => x.Timestamp)
                .Take(2000)
                .ToListAsync(cancellationToken);
            events.AddRange(companyAudit.Select(x => new TimelineEvent
            {
                EventId = x.Id,
                CompanyId = companyId,
                TimestampUtc = x.Timestamp,
                EventType = ResolveCompanyAuditEventType(x.Action, x.Details),
                Title = x.Action,
                Description = x.Details,
                EntityName = "Company",
                EntityId = companyId.ToString("N"),
                MetadataJson = JsonSerializer.Serialize(new { x.ChangedBy })
            }));

            return events;
        }
        finally
        {
            // Disposal runs even when a query throws or is cancelled; the exception still reaches
            // the caller.
            await db.DisposeAsync();
        }
    }

    /// <summary>
    /// Reads employee audit, payroll batch and correction rows from the company's own database,
    /// each capped at its newest rows.
    /// </summary>
    private async Task<IReadOnlyList<TimelineEvent>> BuildCompanyDbEventsAsync(Guid companyId, CancellationToken cancellationToken)
    {
        var events = new List<TimelineEvent>();
        var db = _companyDbFactory.CreateDbContext(companyId);
        try
        {
            // EntityId here is the employee's id, not the audit row's, so filtering by entity
            // groups all of one employee's changes.
            var employeeAudit = await db.EmployeeAuditLogs
                .AsNoTracking()
                .OrderByDescending(x => x.Timestamp)
                .Take(3000)
                .ToListAsync(cancellationToken);
            events.AddRange(employeeAudit.Select(x => new TimelineEvent
            {
                EventId = x.Id,
                CompanyId = companyId,
                TimestampUtc = x.Timestamp,
                EventType = ResolveEmployeeAuditEventType(x.Action, x.Details),
                Title = x.Action,
                Description = x.Details,
                EntityName = "Employee",
                EntityId = x.EmployeeId.ToString("N"),
                MetadataJson = JsonSerializer.Serialize(new { x.ChangedBy })
            }));

            // The 800-row cut picks batches by CreatedAt, but the event timestamp below uses
            // FinalizedAt when set. A batch's timeline position can therefore differ from its
            // creation order.
            var payrollBatches = await db.PayrollBatches
                .AsNoTracking()
                .OrderByDescending(x => x.CreatedAt)
                .Take(800)
                .ToListAsync(cancellationToken);
            // Only Finalized and Printed batches count as payroll runs; batches in any other
            // status appear as SettingChange events.
            events.AddRange(payrollBatches.Select(x => new TimelineEvent
            {
                EventId = x.BatchId,
                CompanyId = companyId,
                TimestampUtc = x.FinalizedAt ?? x.CreatedAt,
                EventType = x.Status == Models.Payroll.PayrollBatchStatus.Finalized || x.Status == Models.Payroll.PayrollBatchStatus.Printed
                    ? TimelineEventType.PayrollRun
                    : TimelineEventType.SettingChange,
                Title = $"Payroll Batch {x.Status}",
                Description = $"Gross {x.TotalGross:C} Net {x.TotalNet:C} Taxes {x.TotalTaxes:C}",
                EntityName = "PayrollBatch",
                EntityId = x.BatchId.ToString("N")
            }));

            var corrections = await db.PayrollCorrections
                .AsNoTracking()
                .OrderByDescending(x => x.CreatedAt)
                .Take(800)
                .ToListAsync(cancellationToken);
            events.AddRange(corrections.Select(x => new TimelineEvent
            {
                EventId = x.CorrectionId,
                CompanyId = companyId,
                TimestampUtc = x.CreatedAt,
                EventType = TimelineEventType.Correction,
                Title = $"Payroll Correction {x.CorrectionType}",
                Description = x.Description,
                EntityName = "PayrollCorrection",
                EntityId = x.CorrectionId.ToString("N"),
                MetadataJson = JsonSerializer.Serialize(new
                {
                    x.EmployeeId,
                    x.OriginalPayrollBatchId,
                    x.CreatedBy,
                    x.Status
                })
            }));

            return events;
        }
        finally
        {
            await db.DisposeAsync();
        }
    }

    /// <summary>
    /// Turns lines of the company's incremental sync file into Sync events. Static because it reads
    /// only the file system, not the injected services.
    /// </summary>
    private static async Task<IReadOnlyList<TimelineEvent>> BuildSyncAndIncrementalEventsAsync(
        Guid companyId,
        CancellationToken cancellationToken)
    {
        var events = new List<TimelineEvent>();
        var recoveryRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "zendeDex",
            "Recovery");
        // The sync log is a per-company JSON-lines file under application data. When the
        // file is absent, this source contributes no events.
        var incrementalPath = Path.Combine(recoveryRoot, $"incremental_{companyId:N}.jsonl");
        if (File.Exists(incrementalPath))
        {
            // The whole file is read into memory before the newest lines are taken.
            var lines = await File.ReadAllLinesAsync(incrementalPath, cancellationToken);
            // Takes the last 800 lines of the file, newest first. Blank lines count toward the 800
            // because the cut happens before they are skipped.
            foreach (var line in Enumerable.Reverse(lines).Take(800))
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                try
                {
                    // Each line must parse as JSON on its own; a line that does not parse is
                    // dropped by the catch below.
                    using var doc = JsonDocument.Parse(line);
                    var root = doc.RootElement;
                    // A missing timestamp, a non-string timestamp or one that fails to parse falls
                    // back to the current time. Such a row then sorts at the top of the timeline.
                    var ts = (root.TryGetProperty("TimestampUtc", out var tsProp) || root.TryGetProperty("timestamp", out tsProp)) && tsProp.ValueKind == JsonValueKind.String
                        ? (DateTime.TryParse(tsProp.GetString(), null, DateTimeStyles.AdjustToUniversal, out var parsed) ? parsed : DateTime.UtcNow)
                        : DateTime.UtcNow;
                    // The event id is a new Guid on every call, so sync events have no id that
                    // stays the same between calls. The raw line serves as both description and
                    // metadata.
                    events.Add(new TimelineEvent
                    {
                        EventId = Guid.NewGuid(),
                        CompanyId = companyId,
                        TimestampUtc = ts,
                        EventType = TimelineEventType.Sync,
                        Title = "Sync / Incremental Write",
                        Description = line,
                        EntityName = "Sync",
                        EntityId = companyId.ToString("N"),
                        MetadataJson = line
                    });
                }
                catch
                {
                    // ignore malformed row
                }
            }
        }

        return events;
    }

    /// <summary>
    /// The order of the checks decides ties: an action mentioning both rollback and snapshot is a
    /// Rollback.
    /// </summary>
    private static TimelineEventType ResolveRecoveryEventType(string action, string details)
    {
        if (action.Contains("rollback", StringComparison.OrdinalIgnoreCase))
        {
            return TimelineEventType.Rollback;
        }

        if (action.Contains("snapshot", StringComparison.OrdinalIgnoreCase))
        {
            return TimelineEventType.Snapshot;
        }

        // This test also matches words that contain "lock", such as "Unlock". Details mentioning
        // "device" win over a later "restore" action: action "Restore" with details "device
        // mismatch" gives Sync.
        if (action.Contains("lock", StringComparison.OrdinalIgnoreCase) || details.Contains("device", StringComparison.OrdinalIgnoreCase))
        {
            return TimelineEventType.Sync;
        }

        if (action.Contains("restore", StringComparison.OrdinalIgnoreCase))
        {
            return TimelineEventType.Restore;
        }

        // Any recovery action that matches none of the tests above is typed as DRM.
        return TimelineEventType.DRM;
    }

    /// <summary>
    /// Passcode, CompanyCard and Document actions return early as SettingChange. Their details are
    /// never checked for "deposit", so only other actions can become DirectDepositChange.
    /// </summary>
    private static TimelineEventType ResolveCompanyAuditEventType(string action, string details)
    {
        if (action.Contains("Snapshot", StringComparison.OrdinalIgnoreCase))
        {
            return TimelineEventType.Snapshot;
        }

        if (action.Contains("Rollback", StringComparison.OrdinalIgnoreCase))
        {
            return TimelineEventType.Rollback;
        }

        if (action.Contains("Passcode", StringComparison.OrdinalIgnoreCase) || action.Contains("CompanyCard", StringComparison.OrdinalIgnoreCase))
        {
            return TimelineEventType.SettingChange;
        }

        if (action.Contains("Document", StringComparison.OrdinalIgnoreCase))
        {
            return TimelineEventType.SettingChange;
        }

        if (details.Contains("deposit", StringComparison.OrdinalIgnoreCase))
        {
            return TimelineEventType.DirectDepositChange;
        }

        return TimelineEventType.SettingChange;
    }

    /// <summary>
    /// Checks run in order and the first match wins. "Check" also matches "Paycheck", so such
    /// actions count as payroll runs.
    /// </summary>
    private static TimelineEventType ResolveEmployeeAuditEventType(string action, string details)
    {
        if (action.Contains("Payroll", StringComparison.OrdinalIgnoreCase) || action.Contains("Check", StringComparison.OrdinalIgnoreCase))
        {
            return TimelineEventType.PayrollRun;
        }

        // A Tax action returns the same type as the default, but it stops the later tests.
        // "TaxBenefit" is an EmployeeChange, not a BenefitChange.
        if (action.Contains("Tax", StringComparison.OrdinalIgnoreCase))
        {
            return TimelineEventType.EmployeeChange;
        }

        if (action.Contains("Benefit", StringComparison.OrdinalIgnoreCase))
        {
            return TimelineEventType.BenefitChange;
        }

        if (action.Contains("Garnish", StringComparison.OrdinalIgnoreCase))
        {
            return TimelineEventType.GarnishmentChange;
        }

        // Details mentioning "deposit" make an otherwise unmatched employee action a
        // DirectDepositChange.
        if (action.Contains("Bank", StringComparison.OrdinalIgnoreCase) || details.Contains("deposit", StringComparison.OrdinalIgnoreCase))
        {
            return TimelineEventType.DirectDepositChange;
        }

        return TimelineEventType.EmployeeChange;
    }
}
