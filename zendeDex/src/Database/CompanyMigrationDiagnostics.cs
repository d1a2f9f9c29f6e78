/*
 * Runs a list of named actions one after another, timing each one and catching its exception so
 * that every step is attempted. It builds a report holding each step's outcome plus the total
 * elapsed time. The newest report for each company is kept in a process-wide concurrent
 * dictionary, replacing any earlier one. TryGetLatest can fetch it later.
 */
using System.Collections.Concurrent;
using System.Diagnostics;

namespace zendeDex.Database;

public sealed class CompanyMigrationStepDiagnostic
{
    public string Name { get; init; } = string.Empty;
    public bool Succeeded { get; init; }
    public long DurationMs { get; init; }
    public string Message { get; init; } = string.Empty;
}

public sealed class CompanyMigrationDiagnosticReport
{
    public Guid CompanyId { get; init; }
    public DateTime StartedAtUtc { get; init; }
    public long TotalDurationMs { get; init; }
    public IReadOnlyList<CompanyMigrationStepDiagnostic> Steps { get; init; } = Array.Empty<CompanyMigrationStepDiagnostic>();
    /// <summary>
    /// True when at least one step threw. An empty Steps list yields false.
    /// </summary>
    public bool HasFailures => Steps.Any(x => !x.Succeeded);
}

public static class CompanyMigrationDiagnostics
{
    /// <summary>
    /// Static, so it lives for the whole process and holds at most one report per company id.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, CompanyMigrationDiagnosticReport> _latestByCompany = new();

    public static CompanyMigrationDiagnosticReport Run(Guid companyId, IReadOnlyList<(string Name, Action Action)> steps)
    {
        var startedAt = DateTime.UtcNow;
        var totalSw = Stopwatch.StartNew();
        var results = new List<CompanyMigrationStepDiagnostic>(steps.Count);

        foreach (var step in steps)
        {
            // This is a fresh timer for each step. DurationMs is read as the result is added, so
            // it covers only that step's action.
            var sw = Stopwatch.StartNew();
            try
            {
                step.Action();
                results.Add(new CompanyMigrationStepDiagnostic
                {
                    Name = step.Name,
                    Succeeded = true,
                    DurationMs = sw.ElapsedMilliseconds,
                    Message = "ok"
                });
            }
            catch (Exception ex)
            {
                // Only the exception message is kept; its type and stack trace are dropped. The
                // loop then moves on to the next step.
                results.Add(new CompanyMigrationStepDiagnostic
                {
                    Name = step.Name,
                    Succeeded = false,
                    DurationMs = sw.ElapsedMilliseconds,
                    Message = ex.Message
                });
            }
        }

        var report = new CompanyMigrationDiagnosticReport
        {
            CompanyId = companyId,
            StartedAtUtc = startedAt,
            TotalDurationMs = totalSw.ElapsedMilliseconds,
            Steps = results
        };

        // Stored only after all steps finish, so TryGetLatest never returns a half-built report
        // for a run in progress.
        _latestByCompany[companyId] = report;
        return report;
    }

    public static bool TryGetLatest(Guid companyId, out CompanyMigrationDiagnosticReport? report) =>
        _latestByCompany.TryGetValue(companyId, out report);
}
