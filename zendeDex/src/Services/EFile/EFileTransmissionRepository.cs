/*
 * Stores and lists e-file transmission records through Entity Framework Core. Each call opens a
 * fresh context from the factory and disposes it when the call ends, so no context or change
 * tracking is shared between calls.
 */
using zendeDex.Database;
using zendeDex.Models;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace zendeDex.Services.EFile;

/// <summary>EF repository for e-file transmission records.</summary>
public sealed class EFileTransmissionRepository : IEFileTransmissionRepository
{
    private readonly IDbContextFactory<AppDbContext> _contextFactory;

    /// <summary>Initializes a new instance of the <see cref="EFileTransmissionRepository"/> class.</summary>
    /// <param name="contextFactory">DbContext factory.</param>
    public EFileTransmissionRepository(IDbContextFactory<AppDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    /// <inheritdoc />
    public async Task AddAsync(EFileTransmissionRecord record, CancellationToken cancellationToken = default)
    {
        await using AppDbContext db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        db.EFileTransmissionRecords.Add(record);
        // Saves immediately, so each record is written in its own unit of work.
        await db.SaveChangesAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<EFileTransmissionRecord>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        await using AppDbContext db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Read without tracking and sorted newest first by CreatedUtc; an empty table gives an
        // empty list.
        return await db.EFileTransmissionRecords
            .AsNoTracking()
            .OrderByDescending(x => x.CreatedUtc)
            .ToListAsync(cancellationToken);
    }
}
