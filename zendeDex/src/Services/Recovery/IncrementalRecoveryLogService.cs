/*
 * Keeps one append-only JSON-lines file per company under the roaming application data folder,
 * creating the folder on first write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace zendeDex.Services.Recovery;

/// <summary>
/// Appends a JSONL marker per logged write operation for each company
/// and reads back the most recent ones.
/// </summary>
public sealed class IncrementalRecoveryLogService : IIncrementalRecoveryLogService
{
    public async Task LogWriteOperationAsync(Guid companyId, string operation, string payloadSummary, CancellationToken cancellationToken = default)
    {
        var path = GetPath(companyId);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Each line holds one JSON object with a UTC timestamp, the operation name and the
        // summary.
        var line = JsonSerializer.Serialize(new { timestamp = DateTime.UtcNow, operation, payloadSummary });
        await File.AppendAllTextAsync(path, line + Environment.NewLine, cancellationToken);
    }

    public async Task<IReadOnlyList<string>> GetRecentOperationsAsync(Guid companyId, int take = 200, CancellationToken cancellationToken = default)
    {
        var path = GetPath(companyId);
        if (!File.Exists(path))
        {
            return Array.Empty<string>();
        }

        var lines = await File.ReadAllLinesAsync(path, cancellationToken);
        // Reads the whole file and returns the lines newest first. Take is raised to at least 1,
        // so take 0 still returns the last line.
        return lines.Reverse().Take(Math.Max(1, take)).ToList();
    }

    private static string GetPath(Guid companyId)
    {
        var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "zendeDex", "Recovery");
        return Path.Combine(root, $"incremental_{companyId:N}.jsonl");
    }
}
