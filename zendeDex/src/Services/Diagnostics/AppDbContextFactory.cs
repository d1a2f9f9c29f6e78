using Microsoft.EntityFrameworkCore;
using zendeDex.Database;

namespace zendeDex.Services.Diagnostics;

/// <summary>
/// Hands out app.db contexts built from one set of options; the caller disposes each context.
/// </summary>
public sealed class AppDbContextFactory : IDbContextFactory<AppDbContext>
{
    private readonly DbContextOptions<AppDbContext> _options;

    public AppDbContextFactory(DbContextOptions<AppDbContext> options)
    {
        _options = options;
    }

    public AppDbContext CreateDbContext() => new(_options);
}
