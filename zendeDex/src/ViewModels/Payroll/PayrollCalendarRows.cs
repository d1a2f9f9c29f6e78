namespace zendeDex.ViewModels.Payroll;

/// <summary>One day cell of the payroll calendar, with its badge and selection highlights.</summary>
public sealed class PayrollCalendarDayItem : ViewModelBase
{
    private bool _isSelectedDate;
    private bool _isInSelectedPeriod;

    public DateTime Date { get; init; }
    public bool IsCurrentMonth { get; init; }
    public bool IsToday { get; init; }
    public string BadgeText { get; init; } = string.Empty;
    /// <summary>
    /// These defaults match the no-badge result of ResolveBadge, so a day built without badge
    /// values looks the same as a day with no badge.
    /// </summary>
    public string BadgeBackground { get; init; } = "Transparent";
    public string BadgeForeground { get; init; } = "#64748B";

    /// <summary>
    /// Both highlight flags raise change notifications, so selection can be updated in place
    /// without rebuilding the day collection.
    /// </summary>
    public bool IsSelectedDate
    {
        get => _isSelectedDate;
        set => SetProperty(ref _isSelectedDate, value);
    }

    public bool IsInSelectedPeriod
    {
        get => _isInSelectedPeriod;
        set => SetProperty(ref _isInSelectedPeriod, value);
    }
}

/// <summary>The payroll batches and tax liabilities of one calendar day.</summary>
public sealed record PayrollCalendarDayDetail(
    DateTime Date,
    int PayrollBatchCount,
    int LiabilityCount,
    decimal OutstandingLiability,
    IReadOnlyList<PayrollBatchDetailRow> PayrollBatchRows,
    IReadOnlyList<PayrollLiabilityDetailRow> LiabilityRows);

/// <summary>
/// Text fields hold display-ready strings: status names and culture short dates.
/// </summary>
public sealed record PayrollBatchDetailRow(string Status, string Period, string PayDate, decimal Gross, decimal Taxes, decimal Net);

public sealed record PayrollLiabilityDetailRow(string Jurisdiction, string LiabilityType, string DueDate, decimal Outstanding, string Status);
