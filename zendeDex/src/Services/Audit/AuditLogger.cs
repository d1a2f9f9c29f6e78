/*
 * Turns Entity Framework change-tracker entries and explicit calls into audit trail entries that
 * carry field-level diffs, JSON snapshots and a risk rating. The caller's identity comes from an
 * async-local context set by BeginScope. Both the change-tracker path and the manual Log methods
 * read that context, and each makes a fresh default context when no scope is active. Each path
 * builds a list of field changes, scores it with ComputeRisk, and serializes the old values, new
 * values and change list to compact JSON. These methods only build and return entries; none of
 * them saves anything.
 */
using System.Linq;
using System.Reflection;
using System.Text.Json;
using zendeDex.Models.Audit;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace zendeDex.Services.Audit;

public sealed class AuditLogger
{
    /// <summary>
    /// Static, so every logger instance shares one context per async flow. A value set here is seen
    /// by code called or awaited later in the same flow.
    /// </summary>
    private static readonly AsyncLocal<AuditContextInfo?> Scope = new();
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = false };

    /// <summary>
    /// Swaps in the given context and returns a handle that restores whatever was active before.
    /// Nested scopes unwind correctly when disposed in reverse order, as with using blocks.
    /// Disposing a handle twice restores the same saved value again.
    /// </summary>
    public IDisposable BeginScope(AuditContextInfo context)
    {
        var previous = Scope.Value;
        Scope.Value = context;
        return new ScopeReset(() => Scope.Value = previous);
    }

    public AuditTrailEntry LogCreate(string module, string entityType, string entityId, object? after)
        => BuildManual("Create", module, entityType, entityId, null, after);

    public AuditTrailEntry LogUpdate(string module, string entityType, string entityId, object? before, object? after)
        => BuildManual("Update", module, entityType, entityId, before, after);

    public AuditTrailEntry LogDelete(string module, string entityType, string entityId, object? before)
        => BuildManual("Delete", module, entityType, entityId, before, null);

    /// <summary>
    /// Before and after share userId, userName and role, so only sessionId and status appear as
    /// changes. That scores 25 + 5 + 5 = 35, rated Low.
    /// </summary>
    public AuditTrailEntry LogLogin(string userId, string userName, string role, string sessionId)
        => BuildManual(
            "Login",
            "Auth",
            "UserSession",
            sessionId,
            new { userId, userName, role },
            new { userId, userName, role, sessionId, status = "Active" });

    /// <summary>
    /// Role is the only field that can differ. A real role change scores 25 + 40 = 65, rated
    /// Medium. An unchanged role yields no changes, a score of 25 and a Low rating.
    /// </summary>
    public AuditTrailEntry LogPermissionChange(string userId, string roleBefore, string roleAfter)
        => BuildManual("PermissionChange", "UserManagement", "UserRole", userId, new { userId, role = roleBefore }, new { userId, role = roleAfter });

    /// <summary>
    /// All entries from one call share a single timestamp and the context active at the call. The
    /// loop skips detached or unchanged entries, AuditTrailEntry rows themselves, entities whose
    /// type name is ReconciliationAuditTrail, and updates with no recordable field change. Creates
    /// and deletes are kept even when they have no field changes.
    /// </summary>
    public IReadOnlyList<AuditTrailEntry> BuildEntityChangeEntries(
        Guid companyId,
        IReadOnlyList<EntityEntry> entries)
    {
        var nowUtc = DateTime.UtcNow;
        // Without a scope, a default context is made once for this batch, so every entry in the
        // batch shares one SessionId that no other call reuses.
        var context = Scope.Value ?? new AuditContextInfo();
        var logs = new List<AuditTrailEntry>();

        foreach (var entry in entries)
        {
            if (entry.State is EntityState.Detached or EntityState.Unchanged)
            {
                continue;
            }

            if (entry.Entity is AuditTrailEntry)
            {
                continue;
            }

            var entityType = entry.Metadata.ClrType.Name;
            if (entityType == "ReconciliationAuditTrail")
            {
                continue;
            }

            var module = ResolveModule(entry.Metadata.ClrType.Namespace);
            var action = entry.State switch
            {
                EntityState.Added => "Create",
                EntityState.Modified => "Update",
                EntityState.Deleted => "Delete",
                _ => "Update"
            };

            var changes = BuildFieldChanges(entry);
            // Excluded properties do not count as changes: keys, CreatedAt, UpdatedAt,
            // TimestampUtc, and values whose string form is unchanged. An update that touches only
            // these leaves nothing to log.
            if (action == "Update" && changes.Count == 0)
            {
                continue;
            }

            // Empty values are dropped from both maps. A create therefore stores {} as
            // OldValuesJson, and a delete stores {} as NewValuesJson.
            var oldMap = changes
                .Where(x => !string.IsNullOrEmpty(x.OldValue))
                .ToDictionary(x => x.FieldName, x => x.OldValue, StringComparer.OrdinalIgnoreCase);
            var newMap = changes
                .Where(x => !string.IsNullOrEmpty(x.NewValue))
                .ToDictionary(x => x.FieldName, x => x.NewValue, StringComparer.OrdinalIgnoreCase);

            var entityId = ResolveEntityId(entry);
            // Scored from the same change list that is written to FieldChangesJson. Excluded
            // fields therefore never raise the risk.
            var (risk, riskScore) = ComputeRisk(action, changes);

            logs.Add(new AuditTrailEntry
            {
                CompanyId = companyId,
                TimestampUtc = nowUtc,
                UserId = context.UserId,
                UserName = context.UserName,
                UserRole = context.UserRole,
                Module = module,
                ActionType = action,
                EntityType = entityType,
                EntityId = entityId,
                StoreLocation = ResolveStoreLocation(entry, context.StoreLocation),
                DeviceId = context.DeviceId,
                IpAddress = context.IpAddress,
                SessionId = context.SessionId,
                RiskLevel = risk,
                RiskScore = riskScore,
                Reference = $"{entityType}:{entityId}",
                SourceTransactionId = entityId,
                SourceLedgerEntryId = string.Empty,
                OldValuesJson = SerializeMap(oldMap),
                NewValuesJson = SerializeMap(newMap),
                FieldChangesJson = JsonSerializer.Serialize(changes, JsonOptions)
            });
        }

        return logs;
    }

    /// <summary>
    /// Unlike the change-tracker path, this sets no CompanyId and takes the store only from the
    /// context. Before and after are flattened by reflection into string maps. Both full maps go
    /// into the JSON snapshots, not only the keys that differ.
    /// </summary>
    private static AuditTrailEntry BuildManual(
        string action,
        string module,
        string entityType,
        string entityId,
        object? before,
        object? after)
    {
        var context = Scope.Value ?? new AuditContextInfo();
        var beforeMap = ObjectToMap(before);
        var afterMap = ObjectToMap(after);
        var changes = BuildFieldChanges(beforeMap, afterMap);
        var (risk, riskScore) = ComputeRisk(action, changes);

        return new AuditTrailEntry
        {
            TimestampUtc = DateTime.UtcNow,
            UserId = context.UserId,
            UserName = context.UserName,
            UserRole = context.UserRole,
            Module = module,
            ActionType = action,
            EntityType = entityType,
            EntityId = entityId,
            StoreLocation = context.StoreLocation,
            DeviceId = context.DeviceId,
            IpAddress = context.IpAddress,
            SessionId = context.SessionId,
            RiskLevel = risk,
            RiskScore = riskScore,
            Reference = $"{entityType}:{entityId}",
            SourceTransactionId = entityId,
            SourceLedgerEntryId = string.Empty,
            OldValuesJson = SerializeMap(beforeMap),
            NewValuesJson = SerializeMap(afterMap),
            FieldChangesJson = JsonSerializer.Serialize(changes, JsonOptions)
        };
    }

    /// <summary>
    /// For an Added entry the old side is empty, and for a Deleted entry the new side is empty. So
    /// a create lists every non-key, non-timestamp property that has a non-empty value. A Modified
    /// property counts only if EF flags it and its string form really differs: 10.50m changed to
    /// 10.5m formats as "10.5" both times and is skipped.
    /// </summary>
    private static List<AuditFieldChange> BuildFieldChanges(EntityEntry entry)
    {
        var changes = new List<AuditFieldChange>();
        foreach (var property in entry.Properties)
        {
            if (property.Metadata.IsPrimaryKey())
            {
                continue;
            }

            if (property.Metadata.Name is "CreatedAt" or "UpdatedAt")
            {
                continue;
            }

            if (property.Metadata.Name is nameof(AuditTrailEntry.TimestampUtc))
            {
                continue;
            }

            var oldValue = entry.State == EntityState.Added
                ? string.Empty
                : ToAuditString(property.OriginalValue);
            var newValue = entry.State == EntityState.Deleted
                ? string.Empty
                : ToAuditString(property.CurrentValue);

            if (entry.State == EntityState.Modified && !property.IsModified)
            {
                continue;
            }

            if (string.Equals(oldValue, newValue, StringComparison.Ordinal))
            {
                continue;
            }

            // Masking happens after the comparison, so a changed password is still recorded, but
            // as *** to ***. An empty side stays empty, so setting a password on create records an
            // empty old value and *** as the new one.
            var masked = property.Metadata.Name.Contains("password", StringComparison.OrdinalIgnoreCase);
            changes.Add(new AuditFieldChange
            {
                FieldName = property.Metadata.Name,
                OldValue = masked && oldValue.Length > 0 ? "***" : oldValue,
                NewValue = masked && newValue.Length > 0 ? "***" : newValue
            });
        }

        return changes;
    }

    /// <summary>
    /// Walks the case-insensitive union of both key sets. A key missing from one side counts as
    /// empty, so a field present only in after shows an empty old value. Keys equal on both sides
    /// produce no change.
    /// </summary>
    private static List<AuditFieldChange> BuildFieldChanges(
        IReadOnlyDictionary<string, string> before,
        IReadOnlyDictionary<string, string> after)
    {
        var keys = before.Keys
            .Union(after.Keys, StringComparer.OrdinalIgnoreCase)
            .ToList();
        var changes = new List<AuditFieldChange>();

        foreach (var key in keys)
        {
            var oldValue = before.GetValueOrDefault(key, string.Empty);
            var newValue = after.GetValueOrDefault(key, string.Empty);
            if (!string.Equals(oldValue, newValue, StringComparison.Ordinal))
            {
                changes.Add(new AuditFieldChange
                {
                    FieldName = key,
                    OldValue = oldValue,
                    NewValue = newValue
                });
            }
        }

        return changes;
    }

    /// <summary>
    /// Composite keys are joined in property order with a | separator: keys 7 and "A" give "7|A".
    /// Blank key values are dropped. If none remain, a random GUID is used, and it differs on every
    /// call.
    /// </summary>
    private static string ResolveEntityId(EntityEntry entry)
    {
        var primaryValues = entry.Properties
            .Where(x => x.Metadata.IsPrimaryKey())
            .Select(x => ToAuditString(x.CurrentValue))
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .ToList();
        return primaryValues.Count > 0 ? string.Join("|", primaryValues) : Guid.NewGuid().ToString();
    }

    /// <summary>
    /// The first property named Store, StoreLocation or StoreAssignment, ignoring case, wins. A
    /// null or blank value falls back to the context's store.
    /// </summary>
    private static string ResolveStoreLocation(EntityEntry entry, string fallback)
    {
        var storeProp = entry.Properties.FirstOrDefault(x =>
            x.Metadata.Name.Equals("Store", StringComparison.OrdinalIgnoreCase) ||
            x.Metadata.Name.Equals("StoreLocation", StringComparison.OrdinalIgnoreCase) ||
            x.Metadata.Name.Equals("StoreAssignment", StringComparison.OrdinalIgnoreCase));
        if (storeProp is null)
        {
            return fallback;
        }

        var value = ToAuditString(storeProp.CurrentValue);
        return string.IsNullOrWhiteSpace(value) ? fallback : value;
    }

    /// <summary>
    /// Picks the namespace segment right after Models: zendeDex.Models.Inventory gives Inventory.
    /// If Models is absent or is the last segment, the last segment is used, so zendeDex.Models
    /// gives Models. A namespace with no segments, such as ".", gives General.
    /// </summary>
    private static string ResolveModule(string? ns)
    {
        if (string.IsNullOrWhiteSpace(ns))
        {
            return "General";
        }

        var segments = ns.Split('.', StringSplitOptions.RemoveEmptyEntries);
        var modelIndex = Array.FindIndex(
            segments,
            x => x.Equals("Models", StringComparison.OrdinalIgnoreCase));
        if (modelIndex >= 0 && modelIndex + 1 < segments.Length)
        {
            return segments[modelIndex + 1];
        }

        return segments.LastOrDefault() ?? "General";
    }

    /// <summary>
    /// Reads every public property by reflection, which is how the anonymous objects from LogLogin
    /// and LogPermissionChange become field maps. Null yields an empty map.
    /// </summary>
    private static IReadOnlyDictionary<string, string> ObjectToMap(object? value)
    {
        if (value is null)
        {
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var p in value.GetType().GetProperties())
        {
            map[p.Name] = ToAuditString(p.GetValue(value));
        }

        return map;
    }

    /// <summary>
    /// Normalizes values so that comparisons and JSON stay stable. Dates use a millisecond pattern
    /// ending in Z. Numbers keep up to four decimals with no trailing zeros: 3.14159 gives 3.1416
    /// and 12.50 gives 12.5. Booleans are lowercase. Strings are matched before the collection arm
    /// because a string is itself enumerable.
    /// </summary>
    private static string ToAuditString(object? value)
    {
        if (value is null)
        {
            return string.Empty;
        }

        return value switch
        {
            DateTime dt => dt.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
            DateTimeOffset dto => dto.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
            decimal m => m.ToString("0.####"),
            double d => d.ToString("0.####"),
            float f => f.ToString("0.####"),
            bool b => b ? "true" : "false",
            string s => s,
            System.Collections.IEnumerable e when value is not string => JsonSerializer.Serialize(e, JsonOptions),
            _ => value.ToString() ?? string.Empty
        };
    }

    private static string SerializeMap(IReadOnlyDictionary<string, string> map)
        => JsonSerializer.Serialize(map, JsonOptions);

    /// <summary>
    /// Starts at 80 for Delete (any case) or 25 otherwise. It then adds 40 per field naming role,
    /// permission or password, 25 per field naming amount, balance or tax, and 5 for any other
    /// field; the first matching group wins for each field. Example: an update touching Amount and
    /// Notes scores 25 + 25 + 5 = 55, Medium.
    /// </summary>
    private static (string risk, decimal score) ComputeRisk(string action, IReadOnlyList<AuditFieldChange> changes)
    {
        decimal score = action.Equals("Delete", StringComparison.OrdinalIgnoreCase) ? 80m : 25m;
        foreach (var c in changes)
        {
            var f = c.FieldName.ToLowerInvariant();
            if (f.Contains("role") || f.Contains("permission") || f.Contains("password"))
            {
                score += 40m;
                continue;
            }

            if (f.Contains("amount") || f.Contains("balance") || f.Contains("tax"))
            {
                score += 25m;
                continue;
            }

            score += 5m;
        }

        // Capped at 100, so a delete of a password field gives 80 + 40 = 120, which becomes 100.
        // Deletes start at 80 and only rise, so every delete rates High.
        score = Math.Clamp(score, 0m, 100m);
        var risk = score >= 80m ? "High" : score >= 50m ? "Medium" : "Low";
        return (risk, score);
    }

    /// <summary>
    /// Runs the captured restore action on Dispose. Only BeginScope creates it.
    /// </summary>
    private sealed class ScopeReset(Action reset) : IDisposable
    {
        public void Dispose() => reset();
    }
}
