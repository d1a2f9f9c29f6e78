/*
 * Copies the match thresholds of one bank-matching profile to another for a company, and saves a
 * reconciliation snapshot for a statement together with an audit trail entry. The clone path
 * normalizes both keys and reads the source without tracking. It then either inserts a new
 * destination or, when overwrite is set, updates the existing one, all in a single save. The
 * finalize path first calls the period-lock check on the statement's end date. It then takes its
 * balances from the summary returned by GetWorkspaceAsync and writes both rows in one
 * SaveChangesAsync.
 */
using zendeDex.Database;
using zendeDex.Models.Banking;
using zendeDex.Services.Accounting;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Banking;

public sealed partial class BankReconciliationService
{
    public async Task<bool> CloneThresholdProfileAsync(
        Guid companyId,
        string sourceProfileKey,
        string destinationProfileKey,
        bool overwrite = false,
        CancellationToken ct = default)
    {
        // Both keys are normalized first, so the self-copy check and both lookups use the same
        // form; the check also ignores case.
        sourceProfileKey = NormalizeProfileKey(sourceProfileKey);
        destinationProfileKey = NormalizeProfileKey(destinationProfileKey);
        if (sourceProfileKey.Equals(destinationProfileKey, StringComparison.OrdinalIgnoreCase))
            return false;

        await using var db = _dbFactory.CreateDbContext(companyId);
        var source = await db.BankMatchingThresholdProfiles
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.ProfileKey == sourceProfileKey, ct);
        if (source == null)
        {
            // A missing "Default" source is replaced by a new, unsaved entity, so its property
            // defaults are what gets copied; any other missing source returns false.
            if (!sourceProfileKey.Equals("Default", StringComparison.OrdinalIgnoreCase))
                return false;

            source = new BankMatchingThresholdProfile
            {
                CompanyId = companyId,
                ProfileKey = sourceProfileKey,
            };
        }

        var destination = await db.BankMatchingThresholdProfiles
            .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.ProfileKey == destinationProfileKey, ct);
        // The destination query is tracked, so the assignments below become an update when the row
        // exists; a new row is added so the save inserts it.
        if (destination == null)
        {
            destination = new BankMatchingThresholdProfile
            {
                CompanyId = companyId,
                ProfileKey = destinationProfileKey,
            };
            db.BankMatchingThresholdProfiles.Add(destination);
        }
        else if (!overwrite)
        {
            // An existing destination without overwrite is left untouched.
            return false;
        }

        // Only the five threshold values and the timestamp change; the destination keeps its own
        // CompanyId and ProfileKey.
        destination.HighConfidencePercent = source.HighConfidencePercent;
        destination.MediumConfidencePercent = source.MediumConfidencePercent;
        destination.AutoClearThresholdPercent = source.AutoClearThresholdPercent;
        destination.SuspiciousDateDistanceDays = source.SuspiciousDateDistanceDays;
        destination.SuspiciousDescriptionSimilarityPercent = source.SuspiciousDescriptionSimilarityPercent;
        destination.UpdatedAtUtc = DateTime.UtcNow;
        await db.SaveChangesAsync(ct);
        return true;
    }

    public async Task<Guid> FinalizeReconciliationAsync(
        Guid companyId,
        Guid statementId,
        string actor = "System",
        string notes = "",
        CancellationToken ct = default)
    {
        await using var db = _dbFactory.CreateDbContext(companyId);
        var statement = await db.BankStatementImports
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == statementId, ct);
        // An unknown statement for this company yields Guid.Empty instead of throwing.
        if (statement == null)
            return Guid.Empty;

        await AccountingPeriodLockService.EnsureDateUnlockedAsync(
            db,
            companyId,
            statement.PeriodEnd,
            "BankReconciliationFinalize",
            ct);

        var workspace = await GetWorkspaceAsync(companyId, statementId, null, ct);
        // IsFinalized is true only for a Difference of exactly 0m; a Difference of 0.01 still
        // saves the record, but with IsFinalized false. Period dates are cut to the day.
        var record = new BankReconciliationRecord
        {
            CompanyId = companyId,
            StatementId = statementId,
            PeriodStart = statement.PeriodStart.Date,
            PeriodEnd = statement.PeriodEnd.Date,
            BeginningBookBalance = workspace.Summary.BeginningBalance,
            BankEndingBalance = workspace.Summary.EndingBalance,
            ClearedBalance = workspace.Summary.ClearedBalance,
            DepositsInTransit = workspace.Summary.DepositsInTransit,
            OutstandingChecks = workspace.Summary.OutstandingChecks,
            AdjustedBookBalance = workspace.Summary.AdjustedBookBalance,
            Difference = workspace.Summary.Difference,
            IsFinalized = workspace.Summary.Difference == 0m,
            FinalizedAt = DateTime.UtcNow,
            FinalizedBy = actor,
            Notes = notes ?? string.Empty,
            CreatedAt = DateTime.UtcNow
        };
        db.BankReconciliationRecords.Add(record);
        // The trail entry copies record.Id before the save, so that Id must already hold its final
        // value here.
        db.ReconciliationAuditTrails.Add(new ReconciliationAuditTrail
        {
            CompanyId = companyId,
            ReconciliationId = record.Id,
            ActionType = "FinalizeReconciliation",
            EntityType = "Reconciliation",
            EntityId = record.Id.ToString(),
            Message = $"Reconciliation finalized. Difference={record.Difference:N2}.",
            CreatedAt = DateTime.UtcNow,
            CreatedBy = actor
        });
        // One save writes the record and its trail entry together.
        await db.SaveChangesAsync(ct);
        return record.Id;
    }
}
