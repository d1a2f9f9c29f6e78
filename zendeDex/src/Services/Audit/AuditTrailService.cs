using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models.Audit;

namespace zendeDex.Services.Audit;

/// <summary>
/// Reads a company's audit trail for the audit screen: the filter lists, the filtered entries with
/// their summary figures, and the full history of one record.
/// </summary>
public sealed class AuditTrailService
{
    private readonly ICompanyDbContextFactory _companyDbFactory;

    public AuditTrailService(ICompanyDbContextFactory companyDbFactory)
    {
        _companyDbFactory = companyDbFactory;
    }

    /// <summary>
    /// Every list starts with "All", followed by the distinct non-blank values in name order.
    /// </summary>
    public async Task<AuditFilterOptions> GetFilterOptionsAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // All of the company's rows are loaded and the option lists are built in memory.
        var rows = await db.AuditTrailEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .ToListAsync(cancellationToken);

        // Device ids and IP addresses share one list, matching the single Device/IP filter.
        return new AuditFilterOptions
        {
            Users = Options(rows.Select(x => x.UserName)),
            Modules = Options(rows.Select(x => x.Module)),
            Actions = Options(rows.Select(x => x.ActionType)),
            Stores = Options(rows.Select(x => x.StoreLocation)),
            RiskLevels = Options(rows.Select(x => x.RiskLevel)),
            DevicesOrIps = Options(rows.SelectMany(x => new[] { x.DeviceId, x.IpAddress }))
        };
    }

    /// <summary>
    /// Entries logged on the filter's local days, newest first, one display row per field change.
    /// Summary figures count audit records, not display rows.
    /// </summary>
    public async Task<AuditTrailData> GetAuditDataAsync(Guid companyId, AuditFilter filter, CancellationToken cancellationToken = default)
    {
        // The filter date counts as local when its kind is Unspecified: at UTC+02:00 a day starts
        // at 22:00 UTC on the previous day.
        var fromUtc = filter.StartDate.Date.ToUniversalTime();
        // Midnight after the end day with an exclusive bound, so the whole end day is included.
        var toUtc = filter.EndDate.Date.AddDays(1).ToUniversalTime();

        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Only the company and date range are queried in the database; the other filters apply in
        // memory, and the Device/IP filter passes a record when either its device id or its IP
        // matches.
        var records = (await db.AuditTrailEntries.AsNoTracking()
                .Where(x => x.CompanyId == companyId && x.TimestampUtc >= fromUtc && x.TimestampUtc < toUtc)
                .ToListAsync(cancellationToken))
            .Where(x => Matches(filter.User, x.UserName)
                && Matches(filter.Module, x.Module)
                && Matches(filter.ActionType, x.ActionType)
                && Matches(filter.Store, x.StoreLocation)
                && Matches(filter.RiskLevel, x.RiskLevel)
                && (Matches(filter.DeviceOrIp, x.DeviceId) || Matches(filter.DeviceOrIp, x.IpAddress)))
            .OrderByDescending(x => x.TimestampUtc)
            .ToList();

        // Ties keep first-seen order, and records are newest first, so among equal counts the user
        // with the latest entry leads.
        var users = records.GroupBy(x => x.UserName, StringComparer.OrdinalIgnoreCase)
            .Select(g => new AuditUserSummary { User = g.Key, Changes = g.Count() })
            .OrderByDescending(x => x.Changes)
            .ToList();
        var modules = records.GroupBy(x => x.Module, StringComparer.OrdinalIgnoreCase)
            .Select(g => new AuditModuleSummary { Module = g.Key, Changes = g.Count() })
            .OrderByDescending(x => x.Changes)
            .ToList();

        return new AuditTrailData
        {
            Summary = new AuditSummary
            {
                TotalChanges = records.Count,
                HighRiskChanges = records.Count(x => string.Equals(x.RiskLevel, "High", StringComparison.OrdinalIgnoreCase)),
                // After-hours activity: logged before 06:00 or from 22:00 local time.
                UnusualActivityFlags = records.Count(x => x.TimestampUtc.ToLocalTime().Hour is < 6 or >= 22),
                UserWithMostChanges = users.FirstOrDefault()?.User ?? "-",
                ModuleWithMostActivity = modules.FirstOrDefault()?.Module ?? "-"
            },
            Entries = records.SelectMany(ToEntries).ToList(),
            Users = users,
            Modules = modules
        };
    }

    /// <summary>
    /// Every change to one record, whatever the screen's filters, oldest first.
    /// </summary>
    public async Task<IReadOnlyList<AuditEntry>> GetTimelineForRecordAsync(Guid companyId, string entityType, string entityId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var records = await db.AuditTrailEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.EntityType == entityType && x.EntityId == entityId)
            .OrderBy(x => x.TimestampUtc)
            .ToListAsync(cancellationToken);
        return records.SelectMany(ToEntries).ToList();
    }

    private static IEnumerable<AuditEntry> ToEntries(AuditTrailEntry record)
    {
        var changes = ParseFieldChanges(record.FieldChangesJson);
        // A record with no field changes, such as a login, still shows as one row.
        var rows = changes.Count == 0 ? new List<AuditFieldChange?> { null } : changes.Select(c => (AuditFieldChange?)c).ToList();
        // Every row of one record repeats its full field-change list and JSON maps; only the three
        // change fields differ per row.
        return rows.Select(change => new AuditEntry
        {
            Id = record.Id,
            TimestampUtc = record.TimestampUtc,
            User = record.UserName,
            Module = record.Module,
            ActionType = record.ActionType,
            FieldChanged = change?.FieldName ?? string.Empty,
            OldValue = change?.OldValue ?? string.Empty,
            NewValue = change?.NewValue ?? string.Empty,
            StoreLocation = record.StoreLocation,
            DeviceIp = string.IsNullOrWhiteSpace(record.IpAddress) ? record.DeviceId : $"{record.DeviceId} / {record.IpAddress}",
            Reference = record.Reference,
            RiskScore = record.RiskScore,
            RiskLevel = record.RiskLevel,
            EntityType = record.EntityType,
            EntityId = record.EntityId,
            OldValuesJson = string.IsNullOrWhiteSpace(record.OldValuesJson) ? "{}" : record.OldValuesJson,
            NewValuesJson = string.IsNullOrWhiteSpace(record.NewValuesJson) ? "{}" : record.NewValuesJson,
            FieldChanges = changes
        });
    }

    private static IReadOnlyList<AuditFieldChange> ParseFieldChanges(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return Array.Empty<AuditFieldChange>();
        }

        try
        {
            // Deserialized with default options, which match the default property names written by
            // AuditLogger; a JSON null yields an empty list.
            return JsonSerializer.Deserialize<List<AuditFieldChange>>(json) ?? new List<AuditFieldChange>();
        }
        catch (JsonException)
        {
            // Malformed JSON is shown as a record without field changes rather than failing the
            // whole load.
            return Array.Empty<AuditFieldChange>();
        }
    }

    /// <summary>
    /// A blank or "All" filter passes every value; a null value never matches a specific filter.
    /// </summary>
    private static bool Matches(string filterValue, string? value) =>
        string.IsNullOrWhiteSpace(filterValue)
        || string.Equals(filterValue, "All", StringComparison.OrdinalIgnoreCase)
        || string.Equals(filterValue, value, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// "All" found in the data is dropped, so it appears once, first, as the no-filter choice.
    /// </summary>
    private static IReadOnlyList<string> Options(IEnumerable<string?> values) =>
        new[] { "All" }
            .Concat(values
                .Where(x => !string.IsNullOrWhiteSpace(x) && !string.Equals(x, "All", StringComparison.OrdinalIgnoreCase))
                .Select(x => x!)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
            .ToList();
}
