using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;

namespace zendeDex.Services;

/// <summary>
/// Lists companies on this device outside the current account: registered to another store, registered
/// to no store, or a company_{id}.db file with no registry row at all.
/// </summary>
public sealed class LocalCompanyDiscoveryService : ILocalCompanyDiscoveryService
{
    private readonly IDbContextFactory<AppDbContext> _contextFactory;
    private readonly ICompanyDbContextFactory _companyDbFactory;

    public LocalCompanyDiscoveryService(IDbContextFactory<AppDbContext> contextFactory, ICompanyDbContextFactory companyDbFactory)
    {
        _contextFactory = contextFactory;
        _companyDbFactory = companyDbFactory;
    }

    public async Task<IReadOnlyList<LocalCompanyCandidate>> ScanAsync(string currentStoreId, CancellationToken cancellationToken = default)
    {
        // A null id becomes empty, and an empty owner counts as unassigned, so an empty store id
        // skips no company.
        var storeId = (currentStoreId ?? string.Empty).Trim();
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var companies = await db.Companies.AsNoTracking().ToListAsync(cancellationToken).ConfigureAwait(false);

        var result = new List<LocalCompanyCandidate>();
        foreach (var company in companies)
        {
            var owner = company.PayrollAccountStoreId?.Trim();
            // Only companies owned by the current store are skipped; ids are trimmed and compared
            // ignoring case.
            if (!string.IsNullOrEmpty(owner) && string.Equals(owner, storeId, StringComparison.OrdinalIgnoreCase))
                continue;

            result.Add(await DescribeAsync(
                company.Id,
                string.IsNullOrWhiteSpace(company.LegalName) ? company.Name : company.LegalName,
                string.IsNullOrEmpty(owner) ? LocalCompanyCandidateKind.UnassignedRegistry : LocalCompanyCandidateKind.OtherAccount,
                owner).ConfigureAwait(false));
        }

        // This holds ids from every registry row, including skipped ones, so the current store's
        // own files are not listed as orphans.
        var known = companies.Select(c => c.Id).ToHashSet();
        var folder = Path.GetDirectoryName(DatabasePathHelper.GetDatabaseFilePath())!;
        foreach (var file in Directory.EnumerateFiles(folder, "company_*.db"))
        {
            var name = Path.GetFileNameWithoutExtension(file)["company_".Length..];
            // Only a 32-digit hex Guid in "N" format is accepted after the prefix; other files are
            // ignored.
            if (!Guid.TryParseExact(name, "N", out var id) || known.Contains(id))
                continue;

            result.Add(await DescribeAsync(id, "Company " + id.ToString()[..8], LocalCompanyCandidateKind.OrphanDatabaseFile, null).ConfigureAwait(false));
        }

        return result.OrderBy(c => c.DisplayName, StringComparer.OrdinalIgnoreCase).ToList();
    }

    private async Task<LocalCompanyCandidate> DescribeAsync(Guid companyId, string? name, LocalCompanyCandidateKind kind, string? ownerStoreId)
    {
        var path = DatabasePathHelper.GetCompanyDatabaseFilePath(companyId);
        var candidate = new LocalCompanyCandidate
        {
            CompanyId = companyId,
            DisplayName = string.IsNullOrWhiteSpace(name) ? "Company " + companyId.ToString()[..8] : name.Trim(),
            Kind = kind,
            OwnerStoreId = ownerStoreId,
            DatabaseBytes = File.Exists(path) ? new FileInfo(path).Length : 0
        };

        // Zero bytes covers a missing file and an empty one; neither is opened, so EmployeeCount
        // keeps its default.
        if (candidate.DatabaseBytes > 0)
        {
            try
            {
                await using var companyDb = _companyDbFactory.CreateDbContext(companyId);
                candidate.EmployeeCount = await companyDb.Employees.CountAsync().ConfigureAwait(false);
            }
            catch
            {
                // An unreadable database still shows up, with no employee count.
            }
        }

        return candidate;
    }
}
