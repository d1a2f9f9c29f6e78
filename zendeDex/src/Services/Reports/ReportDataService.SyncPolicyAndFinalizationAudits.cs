/*
 * Builds report rows for a company from the database: bank feed sync freshness, accounting
 * operation audit entries, payroll completeness certificates and per-period payroll risk trends.
 * Each public method opens its own AppDbContext, runs read-only queries, then applies most of the
 * ReportFilter in memory with case-insensitive substring matches before projecting to row DTOs.
 * The certificate methods share ParseCertificateDetails, which turns a certificate's
 * Recommendations JSON into a string map whose missing keys the callers replace with fixed
 * defaults. LoadPayrollContextAsync narrows paychecks through a chain of optional filters and
 * returns them with an employee lookup, while ParseTrace and ParseBracketBreakdown pull fixed
 * fields out of JSON text and fall back to empty results on bad input.
 */
using zendeDex.Data;
using zendeDex.Models;
using Microsoft.EntityFrameworkCore;
using System.Text;
using System.Text.Json;

namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    public async Task<IReadOnlyList<BankFeedSyncOpsRowDto>> GetBankFeedSyncOpsAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        // Open-ended bounds make the window check below pass for any timestamp when the filter
        // leaves a side unset.
        var from = filter.FromUtc ?? DateTime.MinValue;
        var to = filter.ToUtc ?? DateTime.MaxValue;

        // The context is created per call and disposed when the method returns, so the three
        // queries below run one after another on the same instance.
        await using var db = new AppDbContext();

        // One row per bank feed record; when a feed has no linked connection or no recorded
        // timestamp, its ImportedUtc stands in for both sync times, so the window filter
        // effectively tests the import time in that case.
        var latestRuns = await db.BankFeeds
            .AsNoTracking()
            .Where(f => f.CompanyId == companyId)
            .Select(f => new
            {
                f.ConnectionId,
                LastSuccessfulSyncUtc = ((f.PlaidConnection == null || f.PlaidConnection.LastSuccessfulSyncUtc == null)
                    ? f.ImportedUtc
                    : f.PlaidConnection.LastSuccessfulSyncUtc.Value).ToUniversalTime(),
                LastRequestedSyncUtc = ((f.PlaidConnection == null || f.PlaidConnection.LastSyncRequestedUtc == null)
                    ? f.ImportedUtc
                    : f.PlaidConnection.LastSyncRequestedUtc.Value).ToUniversalTime(),
                RuleFilteredOutCount = f.RuleFilteredOut,
                AddedCount = f.AddedCount,
                ModifiedCount = f.ModifiedCount,
                RemovedCount = f.RemovedCount,
                ConnectionStatus = f.PlaidConnection == null ? "Unknown" : f.PlaidConnection.ConnectionStatus
            })
            .Where(f => f.LastRequestedSyncUtc >= from && f.LastRequestedSyncUtc <= to)
            .ToListAsync(cancellationToken);

        // Collapses feed records to one entry per connection, keeping the latest success and
        // request times across all its records inside the window.
        var grouped = latestRuns
            .GroupBy(f => f.ConnectionId)
            .Select(group => new
            {
                ConnectionId = group.Key,
                LastSuccessfulSyncUtc = group.Max(g => g.LastSuccessfulSyncUtc),
                LastRequestedSyncUtc = group.Max(g => g.LastRequestedSyncUtc)
            })
            .ToList();

        var candidateConnectionIds = grouped.Select(g => g.ConnectionId).ToList();

        // Counts distinct import instants over every feed record of each connection, not only
        // those inside the date window; two records imported at the same moment count as one run.
        var syncRuns = candidateConnectionIds.Count == 0
            ? new Dictionary<Guid, int>()
            : await db.BankFeeds
                .AsNoTracking()
                .Where(f => f.CompanyId == companyId)
                .Where(f => candidateConnectionIds.Contains(f.ConnectionId))
                .GroupBy(f => f.ConnectionId)
                .Select(group => new
                {
                    ConnectionId = group.Key,
                    SyncRunCount = group.Select(x => x.ImportedUtc.ToUniversalTime()).Distinct().Count()
                })
                .ToDictionaryAsync(x => x.ConnectionId, x => x.SyncRunCount, cancellationToken);

        // Latest ImportedUtc per connection, again over all of that connection's records, used
        // both for display and for the stale check below.
        var lastRefreshedByConnectionId = candidateConnectionIds.Count == 0
            ? new Dictionary<Guid, DateTime>()
            : await db.BankFeeds
                .AsNoTracking()
                .Where(f => f.CompanyId == companyId)
                .Where(f => candidateConnectionIds.Contains(f.ConnectionId))
                .GroupBy(f => f.ConnectionId)
                .Select(group => new
                {
                    ConnectionId = group.Key,
                    LastRefreshedUtc = group.Max(f => f.ImportedUtc)
                })
                .ToDictionaryAsync(x => x.ConnectionId, x => x.LastRefreshedUtc, cancellationToken);

        return grouped
            .Select(group =>
            {
                // Fallback to ImportedUtc means a connection only reads as never synced if its
                // timestamp is DateTime.MinValue itself; such rows get int.MaxValue so the final
                // ordering puts them last.
                var hasSync = group.LastSuccessfulSyncUtc > DateTime.MinValue;
                // Whole minutes since the last success, floored and clamped at zero; a success
                // 90.7 minutes ago gives 90, a timestamp slightly in the future gives 0.
                var freshnessMinutes = hasSync
                    ? (int)Math.Max(0, Math.Floor((DateTime.UtcNow - group.LastSuccessfulSyncUtc).TotalMinutes))
                    : int.MaxValue;

                // Connections absent from either dictionary get 0 runs and no refresh time rather
                // than failing the lookup.
                var syncRunCount = syncRuns.TryGetValue(group.ConnectionId, out var runs) ? runs : 0;
                var lastRefreshedUtc = lastRefreshedByConnectionId.TryGetValue(group.ConnectionId, out var refreshedUtc)
                    ? refreshedUtc
                    : (DateTime?)null;

                // A connection lands in the stale bucket when its newest imported feed record is
                // older than its last successful sync, meaning the stored snapshot lags the
                // connection.
                var noOpBuckets = new List<string>();
                if (lastRefreshedUtc.HasValue && group.LastSuccessfulSyncUtc > DateTime.MinValue && lastRefreshedUtc.Value < group.LastSuccessfulSyncUtc)
                {
                    noOpBuckets.Add("Stale feed snapshot");
                }

                // The freshness column reuses freshnessMinutes, while the request column computes
                // its own floored, zero-clamped minute count from LastRequestedSyncUtc.
                return new BankFeedSyncOpsRowDto(
                    companyId,
                    group.ConnectionId,
                    group.LastSuccessfulSyncUtc == DateTime.MinValue ? "Never synced" : $"{freshnessMinutes} min",
                    group.LastRequestedSyncUtc == DateTime.MinValue ? "Never requested" : $"{Math.Max(0, (int)Math.Floor((DateTime.UtcNow - group.LastRequestedSyncUtc).TotalMinutes))} min",
                    freshnessMinutes,
                    syncRunCount,
                    noOpBuckets.Count,
                    string.Join(";", noOpBuckets),
                    lastRefreshedUtc.HasValue ? lastRefreshedUtc.Value.ToString("g") : "n/a"
                );
            })
            .Where(row => (string.IsNullOrWhiteSpace(filter.PeriodKey)
                     || filter.PeriodKey!.Equals(row.FreshnessMinutes.ToString(), StringComparison.OrdinalIgnoreCase)
                     || (!string.IsNullOrWhiteSpace(row.NoOpBuckets) && row.NoOpBuckets.Contains(filter.PeriodKey, StringComparison.OrdinalIgnoreCase))
                     || row.LastFreshnessSignal.Contains(filter.PeriodKey, StringComparison.OrdinalIgnoreCase))
                     && (string.IsNullOrWhiteSpace(filter.JobCode) || filter.JobCode == null || row.NoOpBuckets.Contains(filter.JobCode, StringComparison.OrdinalIgnoreCase)))
            .OrderBy(row => row.FreshnessMinutes)
            .ThenByDescending(row => row.SyncRuns)
            .ToList();
    }

    public async Task<IReadOnlyList<AuthorizationPolicyAuditRowDto>> GetAuthorizationPolicyAuditAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        // The window is inclusive on both ends and compares CreatedUtc directly, without widening
        // to the end of a day.
        var from = filter.FromUtc ?? DateTime.MinValue;
        var to = filter.ToUtc ?? DateTime.MaxValue;

        await using var db = new AppDbContext();

        // All matching operations are loaded newest first; every dimension filter below runs in
        // memory on this list and keeps that order.
        var rows = await db.AccountingOperations
            .AsNoTracking()
            .Where(op => op.CompanyId == companyId)
            .Where(op => op.CreatedUtc >= from && op.CreatedUtc <= to)
            .OrderByDescending(op => op.CreatedUtc)
            .ToListAsync(cancellationToken);

        // Each code filter is a case-insensitive substring match, and an operation whose own code
        // is blank is excluded once that filter is set; for example BusinessUnitCode "ops" keeps
        // "OPS-EAST" but drops an operation with no business unit.
        return rows
            .Where(op => string.IsNullOrWhiteSpace(filter.BusinessUnitCode)
                || (!string.IsNullOrWhiteSpace(op.BusinessUnitCode)
                    && op.BusinessUnitCode!.Contains(filter.BusinessUnitCode!, StringComparison.OrdinalIgnoreCase)))
            .Where(op => string.IsNullOrWhiteSpace(filter.LocationCode)
                || (!string.IsNullOrWhiteSpace(op.LocationCode)
                    && op.LocationCode!.Contains(filter.LocationCode!, StringComparison.OrdinalIgnoreCase)))
            .Where(op => string.IsNullOrWhiteSpace(filter.DimensionCode)
                || (!string.IsNullOrWhiteSpace(op.DimensionCode)
                    && op.DimensionCode!.Contains(filter.DimensionCode!, StringComparison.OrdinalIgnoreCase)))
            .Where(op => string.IsNullOrWhiteSpace(filter.ProjectCode)
                || (!string.IsNullOrWhiteSpace(op.ProjectCode)
                    && op.ProjectCode!.Contains(filter.ProjectCode!, StringComparison.OrdinalIgnoreCase)))
            .Where(op => string.IsNullOrWhiteSpace(filter.JobCode)
                || (!string.IsNullOrWhiteSpace(op.JobCode)
                    && op.JobCode!.Contains(filter.JobCode!, StringComparison.OrdinalIgnoreCase)))
            .Where(op => string.IsNullOrWhiteSpace(filter.PeriodKey)
                || op.AccountingPeriodKey.Contains(filter.PeriodKey!, StringComparison.OrdinalIgnoreCase))
            .Where(op => string.IsNullOrWhiteSpace(filter.ProviderName)
                || op.ReceivableProvider.Contains(filter.ProviderName!, StringComparison.OrdinalIgnoreCase)
                || op.PayableProvider.Contains(filter.ProviderName!, StringComparison.OrdinalIgnoreCase))
            .Select(op =>
            {
                // Lists the dimensions this operation carries, in a fixed order, so an operation
                // with only a location and a job yields "Location,Job".
                var touchedAreas = new List<string>();
                if (!string.IsNullOrWhiteSpace(op.BusinessUnitCode))
                    touchedAreas.Add("BusinessUnit");
                if (!string.IsNullOrWhiteSpace(op.LocationCode))
                    touchedAreas.Add("Location");
                if (!string.IsNullOrWhiteSpace(op.DimensionCode))
                    touchedAreas.Add("Dimension");
                if (!string.IsNullOrWhiteSpace(op.ProjectCode))
                    touchedAreas.Add("Project");
                if (!string.IsNullOrWhiteSpace(op.JobCode))
                    touchedAreas.Add("Job");

                return new AuthorizationPolicyAuditRowDto(
                    companyId,
                    op.CreatedUtc,
                    op.Id,
                    op.Status,
                    string.IsNullOrWhiteSpace(op.ReceivableProvider) ? op.PayableProvider : op.ReceivableProvider,
                    op.BusinessUnitCode,
                    op.LocationCode,
                    op.DimensionCode,
                    op.ProjectCode,
                    op.JobCode,
                    string.Join(",", touchedAreas));
            })
            .ToList();
    }

    public async Task<IReadOnlyList<PayrollFinalizationGateCertificateRowDto>> GetPayrollFinalizationGateCertificatesAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        await using var db = new AppDbContext();

        // Only the ten most recently issued certificates are read, and the period filter is
        // applied afterward, so a filtered result can hold fewer than ten rows even when older
        // matching certificates exist.
        var certificates = await db.PayrollCompletenessCertificates
            .AsNoTracking()
            .Include(x => x.Company)
            .Include(x => x.PreflightSnapshot)
            .Where(x => x.CompanyId == companyId)
            .OrderByDescending(x => x.IssuedUtc)
            .Take(10)
            .ToListAsync(cancellationToken);

        return certificates.Select(cert =>
        {
            // Parsed fields come back as strings; any key missing from the JSON, or every key when
            // the JSON fails to parse, takes the default given next to it.
            var details = ParseCertificateDetails(cert.Recommendations ?? string.Empty);
            var gateStatus = details.GetValueOrDefault("GateStatus", "Unknown");
            var score = details.GetValueOrDefault("Score", "n/a");
            var warningCount = details.GetValueOrDefault("WarningCount", "0");
            var paycheckCount = details.GetValueOrDefault("PaycheckCount", "0");
            var grossTotal = details.GetValueOrDefault("GrossTotal", "0");
            var netTotal = details.GetValueOrDefault("NetTotal", "0");
            // Without a Recommendations array in the JSON, the raw column text is shown instead.
            var recommendations = details.GetValueOrDefault("Recommendations", cert.Recommendations ?? string.Empty);

            // A certificate is dropped only when a period filter is set and its snapshot has a
            // non-blank tax period key that does not contain it; certificates with no snapshot or
            // a blank key always stay.
            if (!string.IsNullOrWhiteSpace(filter.PeriodKey)
                && !string.IsNullOrWhiteSpace(cert.PreflightSnapshot?.TaxPeriodKey)
                && !cert.PreflightSnapshot!.TaxPeriodKey.Contains(filter.PeriodKey!, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return new PayrollFinalizationGateCertificateRowDto(
                cert.Id,
                cert.CompanyId,
                cert.Company?.Name ?? "Unknown",
                cert.IssuedUtc,
                gateStatus,
                score,
                warningCount,
                paycheckCount,
                grossTotal,
                netTotal,
                recommendations);
        })
        .Where(row => row != null)
        .Cast<PayrollFinalizationGateCertificateRowDto>()
        .ToList();
    }

    public async Task<IReadOnlyList<PayrollFinalizationRiskTrendRowDto>> GetPayrollFinalizationRiskTrendAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        await using var db = new AppDbContext();

        // Reads the 25 most recently issued certificates with only the columns the trend needs.
        var rows = await db.PayrollCompletenessCertificates
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderByDescending(x => x.IssuedUtc)
            .Take(25)
            .Select(x => new
            {
                x.IssuedUtc,
                x.Recommendations,
                x.PreflightSnapshotId
            })
            .ToListAsync(cancellationToken);

        // Guid.Empty ids are skipped so no lookup is issued for certificates without a linked
        // snapshot.
        var snapshotIds = rows
            .Select(x => x.PreflightSnapshotId)
            .Where(id => id != Guid.Empty)
            .Distinct()
            .ToList();

        var snapshots = snapshotIds.Count == 0
            ? new Dictionary<Guid, PayrollReconciliationPreflightSnapshot>()
            : await db.PayrollReconciliationPreflightSnapshots
                .AsNoTracking()
                .Where(x => snapshotIds.Contains(x.Id))
                .ToDictionaryAsync(x => x.Id, cancellationToken);

        var normalized = rows
            .Select(row =>
            {
                // A missing snapshot leaves snapshot null, which puts the certificate under the
                // "n/a" period below.
                snapshots.TryGetValue(row.PreflightSnapshotId, out var snapshot);

                var details = ParseCertificateDetails(row.Recommendations ?? string.Empty);
                var gateStatus = details.GetValueOrDefault("GateStatus", "Unknown");
                var score = details.GetValueOrDefault("Score", "n/a");
                var warningCount = details.GetValueOrDefault("WarningCount", "0");
                var paycheckCount = details.GetValueOrDefault("PaycheckCount", "0");
                var grossTotal = details.GetValueOrDefault("GrossTotal", "0");
                var netTotal = details.GetValueOrDefault("NetTotal", "0");
                var recommendationText = details.GetValueOrDefault("Recommendations", row.Recommendations ?? string.Empty);
                var periodKey = snapshot?.TaxPeriodKey ?? "n/a";
                // Each certificate contributes 1 to its period's review count when its gate status
                // is NeedsReview in any casing.
                var needsReviewCount = (gateStatus?.Equals("NeedsReview", StringComparison.OrdinalIgnoreCase) ?? false) ? 1 : 0;
                // A score that does not parse becomes 0, which still counts toward the period
                // average and lowers it.
                var scoreValue = TryParseDecimal(score, out var parsedScore) ? parsedScore : 0m;

                return new
                {
                    PeriodKey = periodKey,
                    NeedsReviewCount = needsReviewCount,
                    AverageScore = scoreValue,
                    WarningCount = warningCount,
                    PaycheckCount = paycheckCount,
                    GrossTotal = grossTotal,
                    NetTotal = netTotal,
                    Recommendations = recommendationText
                };
            })
            .Where(x => string.IsNullOrWhiteSpace(filter.PeriodKey)
                || x.PeriodKey.Contains(filter.PeriodKey!, StringComparison.OrdinalIgnoreCase))
            .GroupBy(x => x.PeriodKey, StringComparer.OrdinalIgnoreCase)
            .Select(group =>
            {
                var issuanceCount = group.Count();
                var needsReviewCount = group.Sum(x => x.NeedsReviewCount);
                // Example: two certificates in period P1 scoring 80 and 91 average 85.5, and that
                // value with the review count decides the band and its colours.
                var averageScore = group.Average(x => x.AverageScore);
                var riskBand = ResolveRiskBand(needsReviewCount, averageScore);
                var riskBandBackgroundHex = ResolveRiskBandBackgroundHex(riskBand);
                var riskBandForegroundHex = ResolveRiskBandForegroundHex(riskBand);
                var sortedRecommendations = group
                    .Select(x => x.Recommendations)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .ToList();
                // Duplicate recommendation texts collapse with the default, case-sensitive
                // comparer before being joined.
                var recommendationText = string.Join(" | ", sortedRecommendations.Distinct());

                return new PayrollFinalizationRiskTrendRowDto(
                    companyId,
                    group.Key,
                    issuanceCount,
                    needsReviewCount,
                    Math.Round(averageScore, 2),
                    riskBand,
                    riskBandBackgroundHex,
                    riskBandForegroundHex,
                    string.IsNullOrWhiteSpace(recommendationText) ? "Stable" : recommendationText);
            })
            .OrderByDescending(x => x.NeedsReviewCount > 0 ? 0 : 1)
            .ThenBy(x => x.AverageScore)
            .ThenBy(x => x.PeriodKey)
            .ToList();

        // The list already implements IReadOnlyList, so this conversion never yields null.
        return normalized as IReadOnlyList<PayrollFinalizationRiskTrendRowDto>;
    }

    private async Task<PayrollContext?> LoadPayrollContextAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken)
    {
        var from = filter.FromUtc ?? DateTime.MinValue;
        var to = filter.ToUtc ?? DateTime.MaxValue;
        // Widens the end bound to the last tick of its day so paychecks paid anywhere on that day
        // qualify; a bound on the final day of DateTime.MaxValue is kept as is, because adding a
        // day would overflow.
        var toEnd = to.Date == DateTime.MaxValue.Date ? DateTime.MaxValue : to.Date.AddDays(1).AddTicks(-1);

        await using var db = new AppDbContext();

        // Pay run, employee and both company links are loaded eagerly because every in-memory
        // filter below reads through them.
        var paychecks = await db.Paychecks
            .AsNoTracking()
            .Include(p => p.PayRun)
                .ThenInclude(pr => pr.Company)
            .Include(p => p.Employee)
                .ThenInclude(e => e.Company)
            .Where(p => p.PayRun.CompanyId == companyId)
            .Where(p => p.PayRun.PayDate >= from.Date && p.PayRun.PayDate <= toEnd)
            .ToListAsync(cancellationToken);

        // Each filter below is trimmed, skipped when blank, and narrows the list left by the
        // previous one, so all set filters must match.
        var jobCode = filter.JobCode?.Trim();
        if (!string.IsNullOrWhiteSpace(jobCode))
        {
            // The job filter is matched against the first present value among the pay run
            // company's and the employee company's EIN, federal EIN and name, falling back to
            // "N/A".
            paychecks = paychecks
                .Where(p => (p.PayRun?.Company?.EIN ?? p.Employee?.Company?.EIN ?? p.PayRun?.Company?.FederalEIN ?? p.Employee?.Company?.FederalEIN ?? p.PayRun?.Company?.Name ?? p.Employee?.Company?.Name ?? "N/A")
                    .Contains(jobCode, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        var periodKey = filter.PeriodKey?.Trim();
        if (!string.IsNullOrWhiteSpace(periodKey))
        {
            // The period filter is matched against the pay date as year-month text, for example a
            // pay date in March of some year gives "yyyy-MM" text ending in "-03"; only a default
            // pay date falls back to the company identifier chain.
            paychecks = paychecks
                .Where(p => (p.PayRun?.PayDate == default
                        ? (p.Employee?.Company?.EIN ?? p.PayRun?.Company?.EIN ?? p.Employee?.Company?.FederalEIN ?? p.PayRun?.Company?.FederalEIN ?? p.Employee?.Company?.Name ?? p.PayRun?.Company?.Name ?? "N/A")
                        : p.PayRun!.PayDate.ToString("yyyy-MM"))
                    .Contains(periodKey, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        // Employees are fetched after the job and period filters, so the lookup covers those
        // paychecks but keeps entries for employees whose paychecks later filters remove.
        var employeeIds = paychecks.Select(p => p.EmployeeId).Distinct().ToList();
        var employeesById = employeeIds.Count == 0
            ? new Dictionary<Guid, Employee>()
            : await db.Employees
                .AsNoTracking()
                .Include(e => e.Company)
                .Where(e => employeeIds.Contains(e.Id))
                .ToDictionaryAsync(e => e.Id, cancellationToken);

        var businessUnitCode = filter.BusinessUnitCode?.Trim();
        if (!string.IsNullOrWhiteSpace(businessUnitCode))
        {
            paychecks = paychecks
                .Where(p =>
                {
                    // An employee missing from the lookup becomes null, and the chain falls back
                    // to company name and then "Unassigned".
                    var employee = employeesById.TryGetValue(p.EmployeeId, out var found) ? found : null;
                    var department = employee?.Department ?? employee?.Company?.Name ?? "Unassigned";
                    return department.Contains(businessUnitCode, StringComparison.OrdinalIgnoreCase);
                })
                .ToList();
        }

        var locationCode = filter.LocationCode?.Trim();
        if (!string.IsNullOrWhiteSpace(locationCode))
        {
            paychecks = paychecks
                .Where(p =>
                {
                    var employee = employeesById.TryGetValue(p.EmployeeId, out var found) ? found : null;
                    var city = employee?.City ?? employee?.Company?.City ?? "N/A";
                    var state = employee?.State ?? employee?.Company?.State ?? "N/A";
                    // Builds "City, State" with "N/A" for either missing part, so a filter of
                    // "N/A" also matches employees with no location data.
                    var location = $"{city}, {state}";
                    return location.Contains(locationCode, StringComparison.OrdinalIgnoreCase);
                })
                .ToList();
        }

        var providerName = filter.ProviderName?.Trim();
        if (!string.IsNullOrWhiteSpace(providerName))
        {
            // Any provider text containing "federal" also searches for plain "federal", so
            // "Federal withholding" matches values that merely contain "federal".
            var providerAwareBranch = providerName.Contains("federal", StringComparison.OrdinalIgnoreCase)
                ? "federal"
                : providerName;
            paychecks = paychecks
                .Where(p =>
                {
                    var employee = employeesById.TryGetValue(p.EmployeeId, out var foundEmployee) ? foundEmployee : null;
                    var provider = p.PayRun.Company?.EIN ?? employee?.Company?.EIN ?? "N/A";
                    // The branch text prefers the employee's job classification, then department,
                    // then federal EINs and company names.
                    var branch = employee?.JobClassification
                                 ?? employee?.Department
                                 ?? p.PayRun.Company?.FederalEIN
                                 ?? employee?.Company?.FederalEIN
                                 ?? p.PayRun.Company?.Name
                                 ?? employee?.Company?.Name
                                 ?? "N/A";
                    return provider.Contains(providerName!, StringComparison.OrdinalIgnoreCase)
                           || provider.Contains(providerAwareBranch, StringComparison.OrdinalIgnoreCase)
                           || branch.Contains(providerName!, StringComparison.OrdinalIgnoreCase)
                           || branch.Contains(providerAwareBranch, StringComparison.OrdinalIgnoreCase);
                })
                .ToList();
        }

        var dimensionCode = filter.DimensionCode?.Trim();
        if (!string.IsNullOrWhiteSpace(dimensionCode))
        {
            paychecks = paychecks
                .Where(p =>
                {
                    var employee = employeesById.TryGetValue(p.EmployeeId, out var found) ? found : null;
                    // A pay run type, when present, is the only text the dimension filter is
                    // compared with.
                    var scope = p.PayRun?.PayRunType
                                ?? employee?.Department
                                ?? employee?.Company?.Name
                                ?? "N/A";
                    return scope.Contains(dimensionCode, StringComparison.OrdinalIgnoreCase);
                })
                .ToList();
        }

        var projectCode = filter.ProjectCode?.Trim();
        if (!string.IsNullOrWhiteSpace(projectCode))
        {
            paychecks = paychecks
                .Where(p =>
                {
                    var employee = employeesById.TryGetValue(p.EmployeeId, out var found) ? found : null;
                    // The project filter compares against a state, preferring the employee's
                    // company state over the employee's own.
                    var project = employee?.Company?.State
                                  ?? employee?.State
                                  ?? p.PayRun?.Company?.State
                                  ?? "N/A";
                    return project.Contains(projectCode, StringComparison.OrdinalIgnoreCase);
                })
                .ToList();
        }

        // The returned paychecks are in-memory, untracked entities detached once the context is
        // disposed.
        return new PayrollContext
        {
            Paychecks = paychecks,
            EmployeesById = employeesById
        };
    }

    /// <summary>
    /// Reads six fixed numeric fields from a JSON object into a case-insensitive map; blank input
    /// returns an empty map.
    /// </summary>
    private static Dictionary<string, decimal> ParseTrace(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return new Dictionary<string, decimal>();

        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            var map = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
            foreach (var key in new[] { "replayFederalFromRuleset", "replayStateFromRuleset", "federalVariance", "stateVariance", "computedNet", "declaredNet" })
            {
                // Property lookup in the JSON is exact-case, so only these spellings are found;
                // fields that are absent or whose values fail TryGetDecimal are left out of the
                // map rather than set to zero.
                if (root.TryGetProperty(key, out var prop) && prop.TryGetDecimal(out var value))
                    map[key] = value;
            }

            return map;
        }
        catch
        {
            return new Dictionary<string, decimal>();
        }
    }

    /// <summary>
    /// Joins the string entries of a bracketBreakdown array with " | "; blank input, a missing
    /// property, a non-array value or unparsable JSON all give an empty string.
    /// </summary>
    private static string ParseBracketBreakdown(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return string.Empty;

        try
        {
            using var doc = JsonDocument.Parse(json);
            if (!doc.RootElement.TryGetProperty("bracketBreakdown", out var arr) || arr.ValueKind != JsonValueKind.Array)
                return string.Empty;

            // Non-string and blank entries are skipped, so ["a", 3, "", "b"] becomes "a | b".
            var items = arr.EnumerateArray()
                .Where(x => x.ValueKind == JsonValueKind.String)
                .Select(x => x.GetString())
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToList();
            return string.Join(" | ", items);
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Converts certificate JSON into a case-insensitive string map of six scalar fields plus a
    /// joined Recommendations entry, which the certificate and trend reports read with their own
    /// defaults.
    /// </summary>
    private static Dictionary<string, string> ParseCertificateDetails(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return new Dictionary<string, string>();

        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var key in new[] { "GateStatus", "Score", "WarningCount", "PaycheckCount", "GrossTotal", "NetTotal" })
            {
                // Numbers keep their raw JSON text, so 85.50 stays "85.50", and any other kind,
                // such as an object or true, is stored as its JSON text.
                if (root.TryGetProperty(key, out var prop))
                    map[key] = prop.ValueKind switch
                    {
                        JsonValueKind.String => prop.GetString() ?? string.Empty,
                        JsonValueKind.Number => prop.ToString(),
                        _ => prop.ToString()
                    };
            }

            // Recommendations is only added when it is an array; its non-blank strings are joined
            // with " | ", so an empty array stores an empty string rather than leaving the key
            // out.
            if (root.TryGetProperty("Recommendations", out var reco) && reco.ValueKind == JsonValueKind.Array)
            {
                var items = reco.EnumerateArray()
                    .Select(x => x.GetString())
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .ToList();
                map["Recommendations"] = string.Join(" | ", items);
            }

            return map;
        }
        catch
        {
            return new Dictionary<string, string>();
        }
    }

}
