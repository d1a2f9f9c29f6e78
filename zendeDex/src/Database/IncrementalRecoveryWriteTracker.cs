/*
 * Appends one JSON line per call to a recovery journal recording which entity types were added,
 * modified or deleted, with a UTC timestamp, the company id and the database name. TrackAsync
 * reads the change tracker, so it has to run before SaveChanges, after which the entries are no
 * longer in those states.
 */
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace zendeDex.Database;

internal static class IncrementalRecoveryWriteTracker
{
    public static Task TrackAsync(DbContext context, Guid? companyId = null, CancellationToken cancellationToken = default)
    {
        var changes = context.ChangeTracker
            .Entries()
            .Where(e => e.State is EntityState.Added or EntityState.Modified or EntityState.Deleted)
            .Select(e => new
            {
                Entity = e.Entity.GetType().Name,
                State = e.State.ToString()
            })
            .ToList();

        // When nothing is pending, no line is written and no folder or file is created.
        if (changes.Count == 0)
        {
            return Task.CompletedTask;
        }

        var path = GetPath(companyId);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);

        var line = JsonSerializer.Serialize(new
        {
            TimestampUtc = DateTime.UtcNow,
            CompanyId = companyId,
            Database = context.Database.GetDbConnection().Database,
            Changes = changes
        });

        return File.AppendAllTextAsync(path, line + Environment.NewLine, cancellationToken);
    }

    private static string GetPath(Guid? companyId)
    {
        var folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "zendeDex",
            "Recovery");

        // Each company gets its own journal file; a null id writes to the global one.
        var scope = companyId?.ToString("N") ?? "global";
        return Path.Combine(folder, $"incremental_{scope}.jsonl");
    }
}
