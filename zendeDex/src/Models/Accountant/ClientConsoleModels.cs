using CommunityToolkit.Mvvm.ComponentModel;

namespace zendeDex.Models.Accountant;

/// <summary>What the client console shows: one card per company, the alerts across them, the bulk-action log.</summary>
public sealed class ClientConsoleAggregateSnapshot
{
    /// <summary>
    /// Empty arrays by default, so an unfilled snapshot shows empty lists rather than null.
    /// </summary>
    public IReadOnlyList<ClientConsoleCompanyItem> Companies { get; set; } = Array.Empty<ClientConsoleCompanyItem>();
    public IReadOnlyList<ClientConsoleAlertItem> Alerts { get; set; } = Array.Empty<ClientConsoleAlertItem>();
    public IReadOnlyList<ClientConsoleBulkActionItem> BulkActions { get; set; } = Array.Empty<ClientConsoleBulkActionItem>();
}

/// <summary>A company card; IsSelected is ticked on the card for bulk actions.</summary>
public sealed class ClientConsoleCompanyItem : ObservableObject
{
    private bool _isSelected;

    public Guid CompanyId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string EIN { get; set; } = string.Empty;
    public string PayrollFrequency { get; set; } = string.Empty;
    public DateTime? LastPayrollRunDate { get; set; }
    public DateTime? NextPayrollDate { get; set; }
    public bool IsPayrollLate { get; set; }
    public string PayrollStatus { get; set; } = string.Empty;
    public string EFileStatus { get; set; } = string.Empty;
    public string PaymentStatus { get; set; } = string.Empty;
    public int ComplianceScore { get; set; }
    public int AlertCount { get; set; }
    public string AlertsText { get; set; } = string.Empty;
    public ClientConsoleYearEndReadiness YearEndReadiness { get; set; } = new();
    public int FilingPendingCount { get; set; }
    public int PaymentDueCount { get; set; }
    public decimal OutstandingPaymentAmount { get; set; }

    /// <summary>
    /// Goes through SetProperty so ticking a card raises PropertyChanged; the other properties
    /// raise no notifications when changed.
    /// </summary>
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    /// <summary>Green from 90, amber from 70, red below.</summary>
    public string ComplianceBadgeBackground => ComplianceScore >= 90 ? "#DCFCE7" : ComplianceScore >= 70 ? "#FEF3C7" : "#FEE2E2";
    /// <summary>
    /// Same thresholds as the background: a score of 89 gets the amber pair, 90 the green pair, 69
    /// the red pair.
    /// </summary>
    public string ComplianceBadgeForeground => ComplianceScore >= 90 ? "#166534" : ComplianceScore >= 70 ? "#92400E" : "#991B1B";
}

/// <summary>
/// One alert line for a company; AlertType and Severity are free text, not enums.
/// </summary>
public sealed class ClientConsoleAlertItem
{
    public Guid CompanyId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string AlertType { get; set; } = string.Empty;
    public string Severity { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public DateTime? DueDate { get; set; }
}

/// <summary>
/// Outcome of one bulk action for one company; ActionType is an enum while Status stays free text.
/// </summary>
public sealed class ClientConsoleBulkActionItem
{
    public ClientConsoleBulkActionType ActionType { get; set; }
    public Guid CompanyId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
}

/// <summary>The counts the client health score deducts for.</summary>
public sealed class ClientHealthScoreInput
{
    public int MissingFilingsCount { get; set; }
    public int OverduePaymentsCount { get; set; }
    public int EFileRejectionsCount { get; set; }
    public int MissingEmployeeDataCount { get; set; }
    public bool MissingSignatures { get; set; }
    public int YearEndReadinessIssuesCount { get; set; }
    public bool PayrollLate { get; set; }
}

public sealed class ClientHealthScoreResult
{
    /// <summary>
    /// Breakdown lists the deductions per category that account for the score.
    /// </summary>
    public int Score { get; set; }
    public List<ClientHealthScoreBreakdownItem> Breakdown { get; set; } = new();
}

public sealed class ClientHealthScoreBreakdownItem
{
    public string Category { get; set; } = string.Empty;
    public int Deduction { get; set; }
    public string Details { get; set; } = string.Empty;
}

/// <summary>What still blocks W-2 and 1099 filing for a company.</summary>
public sealed class ClientConsoleYearEndReadiness
{
    /// <summary>
    /// Set by the caller; nothing here derives these flags from the missing counts below.
    /// </summary>
    public bool IsW2Ready { get; set; }
    public bool Is1099Ready { get; set; }
    public int MissingEmployeeSsnCount { get; set; }
    public int MissingVendorTinCount { get; set; }
    public int MissingEmployeeAddressCount { get; set; }
    public int MissingWageDataCount { get; set; }
    public bool MissingCompanySignature { get; set; }

    /// <summary>
    /// Display text only; it prints the flags and counts as given.
    /// </summary>
    public string SummaryText =>
        $"W-2 ready: {(IsW2Ready ? "Yes" : "No")}, 1099 ready: {(Is1099Ready ? "Yes" : "No")}. "
        + $"Missing SSN: {MissingEmployeeSsnCount}, TIN: {MissingVendorTinCount}, address: {MissingEmployeeAddressCount}, "
        + $"wage data: {MissingWageDataCount}, signature: {(MissingCompanySignature ? "Yes" : "No")}.";
}
