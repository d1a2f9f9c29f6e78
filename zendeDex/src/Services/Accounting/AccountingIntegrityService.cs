/*
 * Defines the data an accounting integrity check produces: issues tagged with a severity, code,
 * module, message and entity reference, gathered into a timestamped report.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Accounting;

public enum AccountingIntegritySeverity
{
    Info = 0,
    Warning = 1,
    Critical = 2
}

public sealed class AccountingIntegrityIssue
{
    public AccountingIntegritySeverity Severity { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Module { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string EntityRef { get; set; } = string.Empty;
}

public sealed class AccountingIntegrityReport
{
    public DateTime GeneratedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Counts are recomputed from Issues on every read, and Info issues have no counter of their
    /// own.
    /// </summary>
    public int CriticalCount => Issues.Count(x => x.Severity == AccountingIntegritySeverity.Critical);
    public int WarningCount => Issues.Count(x => x.Severity == AccountingIntegritySeverity.Warning);
    public IReadOnlyList<AccountingIntegrityIssue> Issues { get; init; } = Array.Empty<AccountingIntegrityIssue>();
}
