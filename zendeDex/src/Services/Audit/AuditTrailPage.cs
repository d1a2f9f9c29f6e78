/*
 * Defines the data shapes for the audit trail: the filter criteria, the choices each filter list
 * offers, one display and export row, and per-user, per-module and overall summary totals. These
 * types only hold data; no filtering or counting happens here.
 */
using System;
using System.Collections.Generic;
using zendeDex.Models.Audit;

namespace zendeDex.Services.Audit;

/// <summary>
/// Filter criteria for the audit trail.
/// </summary>
public sealed class AuditFilter
{
    /// <summary>
    /// The defaults cover the month up to today and are taken when the filter is created. Both ends
    /// are midnight values from DateTime.Today.
    /// </summary>
    public DateTime StartDate { get; set; } = DateTime.Today.AddMonths(-1);
    public DateTime EndDate { get; set; } = DateTime.Today;
    public string User { get; set; } = "All";
    public string Module { get; set; } = "All";
    public string ActionType { get; set; } = "All";
    public string Store { get; set; } = "All";
    public string RiskLevel { get; set; } = "All";
    public string DeviceOrIp { get; set; } = "All";
}

public sealed class AuditFilterOptions
{
    /// <summary>
    /// Each list defaults to an empty array rather than null.
    /// </summary>
    public IReadOnlyList<string> Users { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Modules { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Actions { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Stores { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> RiskLevels { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> DevicesOrIps { get; init; } = Array.Empty<string>();
}

/// <summary>
/// Audit trail row used for display and export.
/// </summary>
public sealed class AuditEntry
{
    public Guid Id { get; set; }
    public DateTime TimestampUtc { get; set; }
    public string User { get; set; } = string.Empty;
    public string Module { get; set; } = string.Empty;
    public string ActionType { get; set; } = string.Empty;
    public string FieldChanged { get; set; } = string.Empty;
    public string OldValue { get; set; } = string.Empty;
    public string NewValue { get; set; } = string.Empty;
    public string StoreLocation { get; set; } = string.Empty;
    public string DeviceIp { get; set; } = string.Empty;
    public string Reference { get; set; } = string.Empty;
    public decimal RiskScore { get; set; }
    public string RiskLevel { get; set; } = string.Empty;
    public string EntityType { get; set; } = string.Empty;
    public string EntityId { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to {}, the same text that AuditLogger's SerializeMap produces for an empty map.
    /// </summary>
    public string OldValuesJson { get; set; } = "{}";
    public string NewValuesJson { get; set; } = "{}";
    public IReadOnlyList<AuditFieldChange> FieldChanges { get; set; } = Array.Empty<AuditFieldChange>();
}

public sealed class AuditUserSummary
{
    public string User { get; set; } = string.Empty;
    public int Changes { get; set; }
}

public sealed class AuditModuleSummary
{
    public string Module { get; set; } = string.Empty;
    public int Changes { get; set; }
}

public sealed class AuditSummary
{
    public int TotalChanges { get; set; }
    public int HighRiskChanges { get; set; }
    public int UnusualActivityFlags { get; set; }
    /// <summary>
    /// Both names default to a dash rather than empty text.
    /// </summary>
    public string UserWithMostChanges { get; set; } = "-";
    public string ModuleWithMostActivity { get; set; } = "-";
}
