/*
 * Holds one audit result as a summary plus lists of entries and per-user and per-module summaries,
 * settable only during object initialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace zendeDex.Services.Audit;

public sealed class AuditTrailData
{
    public AuditSummary Summary { get; init; } = new();
    /// <summary>
    /// When no values are supplied, the lists default to empty arrays and the summary to a new
    /// instance.
    /// </summary>
    public IReadOnlyList<AuditEntry> Entries { get; init; } = Array.Empty<AuditEntry>();
    public IReadOnlyList<AuditUserSummary> Users { get; init; } = Array.Empty<AuditUserSummary>();
    public IReadOnlyList<AuditModuleSummary> Modules { get; init; } = Array.Empty<AuditModuleSummary>();
}
