/*
 * Holds the outcome of a close-readiness check as an init-only record: a score, a status label,
 * issue and lock counts, and lists of blockers and recommendations.
 */
using System.Collections.Generic;
using zendeDex.Models.Accounting;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Accounting;

public sealed class AccountingCloseReadinessResult
{
    public int Score { get; init; }
    public string Status { get; init; } = "Unknown";
    public int CriticalCount { get; init; }
    public int WarningCount { get; init; }
    public int ActiveLockCount { get; init; }
    /// <summary>
    /// The empty-array defaults mean an unset result gives empty lists, not null.
    /// </summary>
    public IReadOnlyList<string> Blockers { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Recommendations { get; init; } = Array.Empty<string>();
}
