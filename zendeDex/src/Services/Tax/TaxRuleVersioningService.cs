/*
 * Records which bundled tax table versions have been applied to a company for a tax year.
 * ApplyAutomaticUpdatesAsync walks the federal jurisdiction plus each withholding state and syncs
 * every jurisdiction that has a bundled data file. It reads the table back and derives a version
 * key from its state, year and update time. Keys not yet stored become ruleset version rows in the
 * company database, and each is also written as an audit through the repository and audit service.
 * GetAuditTrailAsync reads those audits back from the repository.
 */
using zendeDex.Database;
using zendeDex.Models.Payroll;
using zendeDex.Models.Provider;
using zendeDex.Services.Audit;
using zendeDex.Services.Provider;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Tax;

public sealed class TaxRuleVersionApplyResult
{
    public int AppliedCount { get; init; }
    public IReadOnlyList<ProviderTaxRuleVersionAudit> Audits { get; init; } = Array.Empty<ProviderTaxRuleVersionAudit>();
}

public sealed class TaxRuleVersioningService
{
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly ITaxSyncService _taxSyncService;
    private readonly IProviderPlatformRepository _repository;
    private readonly ProviderAuditService _auditService;

    public TaxRuleVersioningService(
        ICompanyDbContextFactory companyDbFactory,
        ITaxSyncService taxSyncService,
        IProviderPlatformRepository repository,
        ProviderAuditService auditService)
    {
        _companyDbFactory = companyDbFactory;
        _taxSyncService = taxSyncService;
        _repository = repository;
        _auditService = auditService;
    }

    public async Task<TaxRuleVersionApplyResult> ApplyAutomaticUpdatesAsync(
        Guid companyId,
        int taxYear,
        CancellationToken cancellationToken = default)
    {
        // FEDERAL comes first, then the catalog's state codes; the Distinct call below drops
        // repeats case-insensitively and keeps the first spelling.
        var jurisdictions = new List<string> { "FEDERAL" };
        jurisdictions.AddRange(Compliance.StateComplianceCatalog.PayrollWithholdingStateCodes);
        var audits = new List<ProviderTaxRuleVersionAudit>();

        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Loads existing keys for the year in the same jurisdiction|versionKey form built below,
        // so the check is a plain case-insensitive string match.
        var existingKeys = await db.PayrollTaxRulesetVersions
            .AsNoTracking()
            .Where(x => x.TaxYear == taxYear)
            .Select(x => x.JurisdictionCode + "|" + x.VersionKey)
            .ToListAsync(cancellationToken);

        foreach (var jurisdiction in jurisdictions.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            // Jurisdictions without a bundled file are skipped before any sync call.
            if (!_taxSyncService.HasBundledTaxDataFile(jurisdiction == "FEDERAL" ? "FEDERAL" : jurisdiction, taxYear))
            {
                continue;
            }

            if (jurisdiction == "FEDERAL")
            {
                await _taxSyncService.SyncFederalAsync(taxYear, cancellationToken);
            }
            else
            {
                await _taxSyncService.SyncStateAsync(jurisdiction, taxYear, cancellationToken);
            }

            var table = await _taxSyncService.GetAsync(jurisdiction == "FEDERAL" ? "FEDERAL" : jurisdiction, taxYear, cancellationToken);
            // A null table after sync skips the jurisdiction without adding a version or an audit.
            if (table == null)
            {
                continue;
            }

            // The key joins State, Year and UpdatedAt formatted to the second, so only a table
            // whose state, year or update time has changed produces a key not already stored.
            var versionKey = $"{table.State}-{table.Year}-{table.UpdatedAt:yyyyMMddHHmmss}";
            var composite = jurisdiction + "|" + versionKey;
            if (existingKeys.Contains(composite, StringComparer.OrdinalIgnoreCase))
            {
                continue;
            }

            // The version row is only tracked here and reaches the database in the single
            // SaveChangesAsync after the loop, whereas each audit is handed to the repository and
            // the audit service inside the loop.
            db.PayrollTaxRulesetVersions.Add(new PayrollTaxRulesetVersion
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                JurisdictionCode = jurisdiction,
                TaxYear = taxYear,
                VersionKey = versionKey,
                SourceUpdatedAtUtc = table.UpdatedAt,
                CapturedAtUtc = DateTime.UtcNow
            });

            var audit = new ProviderTaxRuleVersionAudit
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                JurisdictionCode = jurisdiction,
                TaxYear = taxYear,
                VersionKey = versionKey,
                ChangeSummary = $"Applied bundled tax table {versionKey}",
                Source = nameof(TaxSyncService),
                AppliedAtUtc = DateTime.UtcNow
            };
            audits.Add(audit);
            await _repository.SaveTaxRuleVersionAuditAsync(companyId, audit, cancellationToken);
            await _auditService.RecordRuleChangeAsync(companyId, audit, cancellationToken);
            // Keeps existingKeys in step with what this run has added.
            existingKeys.Add(composite);
        }

        // Each added version row has a matching audit, so saving only when audits exist skips the
        // database write when nothing changed.
        if (audits.Count > 0)
        {
            await db.SaveChangesAsync(cancellationToken);
        }

        return new TaxRuleVersionApplyResult
        {
            AppliedCount = audits.Count,
            Audits = audits
        };
    }

    /// <summary>
    /// Delegates to the repository, so it returns the repository's audits rather than the ruleset
    /// version rows in the company database.
    /// </summary>
    public Task<IReadOnlyList<ProviderTaxRuleVersionAudit>> GetAuditTrailAsync(
        Guid companyId,
        int taxYear,
        CancellationToken cancellationToken = default) =>
        _repository.ListTaxRuleVersionAuditsAsync(companyId, taxYear, cancellationToken);
}
