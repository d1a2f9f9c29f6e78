/*
 * Data shapes for collections and payables work: one aggregate holds receivable reminder rows,
 * payable planner, per-vendor heatmap and vendor batch rows, and two outstanding totals. A
 * separate row records one automation run. None of these types has logic, so every value and every
 * relationship between rows comes from the code that fills them.
 */
namespace zendeDex.Services.Accounting;

public sealed class CollectionsAutomationData
{
    /// <summary>
    /// Each list defaults to an empty array, so an instance built without it can still be
    /// enumerated; init stops reassignment after construction.
    /// </summary>
    public IReadOnlyList<CollectionsArReminderRow> ArReminders { get; init; } = Array.Empty<CollectionsArReminderRow>();
    public IReadOnlyList<CollectionsApPlannerRow> ApPlanner { get; init; } = Array.Empty<CollectionsApPlannerRow>();
    public IReadOnlyList<CollectionsApHeatmapRow> ApHeatmap { get; init; } = Array.Empty<CollectionsApHeatmapRow>();
    public IReadOnlyList<CollectionsApBatchRow> ApBatches { get; init; } = Array.Empty<CollectionsApBatchRow>();
    /// <summary>
    /// The totals are stored apart from the rows, so nothing here keeps them equal to the summed
    /// balances.
    /// </summary>
    public decimal TotalArOutstanding { get; init; }
    public decimal TotalApOutstanding { get; init; }
}

public sealed class CollectionsArReminderRow
{
    public Guid InvoiceId { get; set; }
    public string Customer { get; set; } = string.Empty;
    public DateTime DueDate { get; set; }
    public decimal Balance { get; set; }
    public int DaysOverdue { get; set; }
    /// <summary>
    /// The "None" defaults make an unfilled row read as no cadence, escalation or dispute rather
    /// than as blank text.
    /// </summary>
    public string ReminderCadence { get; set; } = "None";
    public string EscalationLevel { get; set; } = "None";
    public string DisputeState { get; set; } = "None";
    public string FollowUpLog { get; set; } = string.Empty;
    public string SuggestedAction { get; set; } = string.Empty;
}

public sealed class CollectionsApPlannerRow
{
    public Guid BillId { get; set; }
    public string Vendor { get; set; } = string.Empty;
    public DateTime DueDate { get; set; }
    public decimal Balance { get; set; }
    /// <summary>
    /// No range is enforced on the score, and Priority starts as "Normal" until set.
    /// </summary>
    public decimal RiskScore { get; set; }
    public string Priority { get; set; } = "Normal";
    public decimal RecommendedPayment { get; set; }
    public string SuggestedBatch { get; set; } = string.Empty;
}

public sealed class CollectionsApHeatmapRow
{
    public string Vendor { get; set; } = string.Empty;
    public int OverdueCount { get; set; }
    public int DueSoonCount { get; set; }
    public decimal OutstandingBalance { get; set; }
    public string RiskLevel { get; set; } = "Low";
}

public sealed class CollectionsApBatchRow
{
    public string Vendor { get; set; } = string.Empty;
    public int BillCount { get; set; }
    public decimal TotalAmount { get; set; }
    public DateTime DueByDate { get; set; }
}

/// <summary>
/// Unlike the aggregate, rows have public setters, so any holder can change them after creation.
/// </summary>
public sealed class CollectionsAutomationRunRow
{
    public Guid Id { get; set; }
    public string RunType { get; set; } = string.Empty;
    public string TriggeredByRole { get; set; } = string.Empty;
    public int ItemCount { get; set; }
    public decimal TotalAmount { get; set; }
    public string Notes { get; set; } = string.Empty;
    public DateTime CreatedAtUtc { get; set; }
}
