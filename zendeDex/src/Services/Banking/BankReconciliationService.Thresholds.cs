/*
 * Stores bank-reconciliation settings and review decisions for one company at a time. Each method
 * opens its own company-scoped context, finds or creates the row it changes, sets every field it
 * manages, and saves once. Connection profiles are keyed by provider and account name, and
 * threshold profiles by a normalized key. Review-status updates check the accounting-period lock
 * first, then write the status change and an audit row in the same save.
 */
using Microsoft.EntityFrameworkCore;
using zendeDex.Models.Banking;
using zendeDex.Services.Accounting;

namespace zendeDex.Services.Banking;

public sealed partial class BankReconciliationService
{
    /// <summary>
    /// Finds or creates the profile by company, provider and account, so saving again with the same
    /// names updates that row. The returned DTO is built after the save, so a new profile's Id is
    /// filled in.
    /// </summary>
    public async Task<BankFeedConnectionDto> SaveConnectionSettingsAsync(
        Guid companyId,
        string providerName,
        string accountName,
        string externalAccountId,
        string feedEndpointUrl,
        string apiToken,
        bool isActive,
        CancellationToken ct = default)
    {
        // The lookup compares exact strings, so values are defaulted and trimmed first. For
        // example, providerName "  " and accountName " Savings " resolve to the Manual/Savings
        // profile.
        var provider = string.IsNullOrWhiteSpace(providerName) ? "Manual" : providerName.Trim();
        var account = string.IsNullOrWhiteSpace(accountName) ? "Primary" : accountName.Trim();
        var cleanAccountId = (externalAccountId ?? string.Empty).Trim();

        await using var db = _dbFactory.CreateDbContext(companyId);
        var profile = await db.BankFeedConnectionProfiles.FirstOrDefaultAsync(
            x => x.CompanyId == companyId && x.ProviderName == provider && x.AccountName == account,
            ct);

        if (profile == null)
        {
            profile = new BankFeedConnectionProfile
            {
                CompanyId = companyId,
                ProviderName = provider,
                AccountName = account
            };
            db.BankFeedConnectionProfiles.Add(profile);
        }

        // Every save overwrites all of these fields, so a null endpoint or token clears the stored
        // value to an empty string.
        profile.ExternalAccountId = cleanAccountId;
        profile.FeedEndpointUrl = (feedEndpointUrl ?? string.Empty).Trim();
        profile.ApiToken = (apiToken ?? string.Empty).Trim();
        profile.IsActive = isActive;
        profile.UpdatedAtUtc = DateTime.UtcNow;

        await db.SaveChangesAsync(ct);

        // The last-sync fields are not set here. They come back as stored, or as the entity's
        // defaults for a new profile.
        return new BankFeedConnectionDto
        {
            Id = profile.Id,
            ProviderName = profile.ProviderName,
            AccountName = profile.AccountName,
            ExternalAccountId = profile.ExternalAccountId,
            FeedEndpointUrl = profile.FeedEndpointUrl,
            ApiToken = profile.ApiToken,
            IsActive = profile.IsActive,
            LastSyncAtUtc = profile.LastSyncAtUtc,
            LastSyncStatus = profile.LastSyncStatus
        };
    }

    public async Task SaveThresholdProfileAsync(
        Guid companyId,
        string profileKey,
        BankMatchingThresholds thresholds,
        CancellationToken ct = default)
    {
        // The lookup and the stored row both use this normalized key, and only the sanitized
        // values are persisted.
        var key = NormalizeProfileKey(profileKey);
        var safeThresholds = SanitizeThresholds(thresholds);

        await using var db = _dbFactory.CreateDbContext(companyId);
        var profile = await db.BankMatchingThresholdProfiles
            .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.ProfileKey == key, ct);

        if (profile == null)
        {
            profile = new BankMatchingThresholdProfile
            {
                CompanyId = companyId,
                ProfileKey = key
            };
            db.BankMatchingThresholdProfiles.Add(profile);
        }

        // All five thresholds are overwritten together, so the profile never mixes old and new
        // values.
        profile.HighConfidencePercent = safeThresholds.HighConfidencePercent;
        profile.MediumConfidencePercent = safeThresholds.MediumConfidencePercent;
        profile.AutoClearThresholdPercent = safeThresholds.AutoClearThresholdPercent;
        profile.SuspiciousDateDistanceDays = safeThresholds.SuspiciousDateDistanceDays;
        profile.SuspiciousDescriptionSimilarityPercent = safeThresholds.SuspiciousDescriptionSimilarityPercent;
        profile.UpdatedAtUtc = DateTime.UtcNow;

        await db.SaveChangesAsync(ct);
    }

    public async Task UpdateReviewStatusAsync(
        Guid companyId,
        Guid bankTransactionId,
        BankTransactionReviewStatus status,
        Guid? matchedLedgerTransactionId,
        decimal confidencePercent,
        string actor = "User",
        CancellationToken ct = default)
    {
        await using var db = _dbFactory.CreateDbContext(companyId);
        // A missing id, or one belonging to another company, returns without a change or an audit
        // entry.
        var tx = await db.BankTransactionEntries.FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == bankTransactionId, ct);
        if (tx == null)
        {
            return;
        }

        // This runs before any field is touched, so its outcome for the transaction's date comes
        // before the update.
        await AccountingPeriodLockService.EnsureDateUnlockedAsync(db, companyId, tx.TransactionDate, "BankReconciliationStatus", ct);

        tx.ReviewStatus = status;
        // The Ignored status is what ignores the line; any other status set here brings it back.
        tx.IsIgnored = status == BankTransactionReviewStatus.Ignored;
        // This takes the given id even when it is null, which clears any earlier match.
        tx.MatchedLedgerTransactionId = matchedLedgerTransactionId;
        tx.MatchConfidence = Round2(confidencePercent);
        tx.UpdatedAt = DateTime.UtcNow;

        // The audit row goes into the same SaveChangesAsync as the status change, so both are
        // written by one save.
        db.ReconciliationAuditTrails.Add(new ReconciliationAuditTrail
        {
            CompanyId = companyId,
            ActionType = "UpdateStatus",
            EntityType = "BankTransaction",
            EntityId = bankTransactionId.ToString(),
            Message = $"Status updated to {status}",
            CreatedAt = DateTime.UtcNow,
            CreatedBy = actor
        });

        await db.SaveChangesAsync(ct);
    }
}
