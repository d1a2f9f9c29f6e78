/*
 * Records e-filing audit events as one compact JSON object per line, appended to a monthly file
 * named after the UTC year and month under LocalApplicationData\zendeDex\Compliance\EFile. Each
 * public Log method sets a category and maps its arguments onto subject, action and details before
 * calling WriteAsync. WriteAsync also stamps each entry with the current user and machine.
 * CleanupOldLogsAsync runs separately and deletes log files created more than seven years ago.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using zendeDex.Models.EFile;

namespace zendeDex.Services.EFile.Compliance;

/// <summary>
/// Per-user, non-blocking compliance audit logger for the e-filing stack.
/// Entries are written to <c>%LOCALAPPDATA%\iRalbelorPayroll\Compliance\EFile\</c> and retained
/// for a 7-year record-keeping window.
/// </summary>
public sealed class EFileComplianceLogger
{
    private const int RetentionYears = 7;
    /// <summary>
    /// Turning off indentation keeps each serialized entry on a single line, which the
    /// one-entry-per-line format relies on.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = false };

    public Task LogCredentialAccessAsync(string provider, string action, bool succeeded, string? details = null, CancellationToken cancellationToken = default)
        => WriteAsync("CredentialAccess", provider, action, succeeded, details, cancellationToken);

    public Task LogSubmissionAttemptAsync(string provider, EFileEnvironment environment, bool succeeded, string? details = null, CancellationToken cancellationToken = default)
        => WriteAsync("SubmissionAttempt", provider, environment.ToString(), succeeded, details, cancellationToken);

    /// <summary>
    /// The action becomes the two environment names joined by "-&gt;", the changer goes into
    /// details as "ChangedBy=…", and the event is always logged as succeeded.
    /// </summary>
    public Task LogEnvironmentChangeAsync(EFileEnvironment from, EFileEnvironment to, string changedBy, CancellationToken cancellationToken = default)
        => WriteAsync("EnvironmentChange", "EFile", $"{from}->{to}", succeeded: true, details: $"ChangedBy={changedBy}", cancellationToken);

    /// <summary>
    /// Audit event for a payload sent to the production endpoint: which employer, which endpoint,
    /// from which IP address, and the outcome.
    /// </summary>
    public Task LogProductionSubmissionAsync(string provider, string formType, string employer, string endpoint, string ipAddress, bool succeeded, string? details = null, CancellationToken cancellationToken = default)
        => WriteAsync("ProductionSubmission", provider, "Transmit", succeeded,
                      $"FormType={formType};Employer={employer};Endpoint={endpoint};IpAddress={ipAddress};Environment={EFileEnvironment.Production};{details}",
                      cancellationToken);

    /// <summary>Prunes monthly log files older than the 7-year retention window.</summary>
    public async Task CleanupOldLogsAsync(CancellationToken cancellationToken = default)
    {
        var dir = GetLogDirectory();
        // Returns early when nothing has been logged yet, since EnumerateFiles throws on a missing
        // folder.
        if (!Directory.Exists(dir)) return;
        var cutoff = DateTime.UtcNow.AddYears(-RetentionYears);
        foreach (var file in Directory.EnumerateFiles(dir, "*.log"))
        {
            // Age is judged by the file's creation time, not by the year and month in its name.
            if (File.GetCreationTimeUtc(file) < cutoff)
                File.Delete(file);
        }
        // The deletions above run synchronously on the caller's thread before this method returns.
        await Task.CompletedTask;
    }

    private static async Task WriteAsync(string category, string subject, string action, bool succeeded, string? details, CancellationToken cancellationToken)
    {
        var dir = GetLogDirectory();
        // Creating a directory that already exists does nothing, so every write can safely call
        // it.
        Directory.CreateDirectory(dir);
        // Entries land in the file for the current UTC month, named yyyy-MM.log.
        var file = Path.Combine(dir, $"{DateTime.UtcNow:yyyy-MM}.log");
        var entry = new ComplianceLogEntry
        {
            TimestampUtc = DateTime.UtcNow,
            Category = category,
            Subject = subject,
            Action = action,
            Succeeded = succeeded,
            User = Environment.UserName,
            Machine = Environment.MachineName,
            Details = details ?? string.Empty
        };
        var line = JsonSerializer.Serialize(entry, JsonOptions) + Environment.NewLine;
        // AppendAllTextAsync creates the file on the first write of a month and otherwise adds to
        // its end.
        await File.AppendAllTextAsync(file, line, cancellationToken);
    }

    private static string GetLogDirectory() =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "zendeDex", "Compliance", "EFile");

    /// <summary>
    /// Serialized with the property names exactly as written here, since JsonOptions sets no naming
    /// policy.
    /// </summary>
    private sealed class ComplianceLogEntry
    {
        public DateTime TimestampUtc { get; set; }
        public string Category { get; set; } = string.Empty;
        public string Subject { get; set; } = string.Empty;
        public string Action { get; set; } = string.Empty;
        public bool Succeeded { get; set; }
        public string User { get; set; } = string.Empty;
        public string Machine { get; set; } = string.Empty;
        public string Details { get; set; } = string.Empty;
    }
}
