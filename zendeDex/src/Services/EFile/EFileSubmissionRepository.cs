/*
 * Stores and reads e-file submission records through Entity Framework Core, creating a short-lived
 * database context for every call so no tracked state is shared between calls. Reads are
 * untracked, so a caller that changes a loaded record must pass it back through UpdateAsync to
 * save it. List queries return the newest submissions first. The package queries count submission
 * attempts or check whether a production submission is pending, submitted or accepted.
 */
using System.Threading;
using zendeDex.Database;
using zendeDex.Models;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.EFile;

public sealed class EFileSubmissionRepository : IEFileSubmissionRepository
{
    /// <summary>
    /// The factory is held instead of a context so that the repository can live long while each
    /// operation gets its own context, which is disposed when the operation ends.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _contextFactory;

    public EFileSubmissionRepository(IDbContextFactory<AppDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task AddAsync(EFileSubmissionRecord record, CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        db.Set<EFileSubmissionRecord>().Add(record);
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task UpdateAsync(EFileSubmissionRecord record, CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Update attaches the detached record and marks it modified, so every mapped column is
        // written from the passed object, not only the changed ones.
        db.Set<EFileSubmissionRecord>().Update(record);
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task<EFileSubmissionRecord?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Returns null when no record has this id.
        return await db.Set<EFileSubmissionRecord>()
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
    }

    public async Task<IReadOnlyList<EFileSubmissionRecord>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await db.Set<EFileSubmissionRecord>()
            .AsNoTracking()
            .OrderByDescending(x => x.SubmittedUtc)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<EFileSubmissionRecord>> GetProductionAsync(
        CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await db.Set<EFileSubmissionRecord>()
            .AsNoTracking()
            .Where(x => x.IsProduction)
            .OrderByDescending(x => x.SubmittedUtc)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Counts every record for the package, whether production or test and whatever its status, so
    /// a package submitted twice gives 2.
    /// </summary>
    public async Task<int> GetAttemptCountAsync(Guid packageId, CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await db.Set<EFileSubmissionRecord>()
            .AsNoTracking()
            .CountAsync(x => x.PackageId == packageId, cancellationToken);
    }

    /// <summary>True when this payroll package has at least one active production submission.</summary>
    public async Task<bool> HasProductionSubmissionForPackageAsync(Guid packageId, CancellationToken cancellationToken = default)
    {
        // Only production records with one of the three listed statuses count, so a production
        // record with any other status, or any test record, leaves this false.
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await db.Set<EFileSubmissionRecord>()
            .AsNoTracking()
            .AnyAsync(
                x => x.PackageId == packageId
                     && x.IsProduction
                     && (x.Status == "Submitted"
                         || x.Status == "Pending"
                         || x.Status == "Accepted"),
                cancellationToken);
    }
}
