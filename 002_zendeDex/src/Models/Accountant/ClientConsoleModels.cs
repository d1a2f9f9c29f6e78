using CommunityToolkit.Mvvm.ComponentModel;

namespace zendeDex.Models.Accountant;

/// <summary>
/// Everything the accountant console shows at once: one card per active company, the alerts of
/// all companies, and the bulk actions run so far.
/// </summary>
public sealed class ClientConsoleAggregateSnapshot
{
    public IReadOnlyList<ClientConsoleCompanyItem> Companies { get; init; } = Array.Empty<ClientConsoleCompanyItem>();
    public IReadOnlyList<ClientConsoleAlertItem> Alerts { get; init; } = Array.Empty<ClientConsoleAlertItem>();
    public IReadOnlyList<ClientConsoleBulkActionItem> BulkActions { get; init; } = Array.Empty<ClientConsoleBulkActionItem>();
}

/// <summary>
/// One company card. IsSelected is ticked on the card and picks the companies of a bulk action.
/// </summary>
public sealed class ClientConsoleCompanyItem : ObservableObject
{
    private bool _isSelected;

    public Guid CompanyId { get; init; }
    public string CompanyName { get; init; } = string.Empty;
    public string EIN { get; init; } = string.Empty;
    public string PayrollFrequency { get; init; } = string.Empty;
    public DateTime? LastPayrollRunDate { get; init; }
    public DateTime? NextPayrollDate { get; init; }
    public bool IsPayrollLate { get; init; }
    public string PayrollStatus { get; init; } = string.Empty;
    public string EFileStatus { get; init; } = string.Empty;
    public string PaymentStatus { get; init; } = string.Empty;
    public int ComplianceScore { get; init; }
    public int AlertCount { get; init; }
    public string AlertsText { get; init; } = string.Empty;
    public ClientConsoleYearEndReadiness YearEndReadiness { get; init; } = new();
    public int FilingPendingCount { get; init; }
    public int PaymentDueCount { get; init; }
    public decimal OutstandingPaymentAmount { get; init; }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    /// <summary>
    /// Bands as the compliance scoring service ranks risk: 90 and up green, 70 and up amber, else red.
    /// </summary>
    public string ComplianceBadgeBackground => ComplianceScore >= 90 ? "#E8F5E9" : ComplianceScore >= 70 ? "#FFF8E1" : "#FDECEC";

    public string ComplianceBadgeForeground => ComplianceScore >= 90 ? "#14532D" : ComplianceScore >= 70 ? "#92400E" : "#991B1B";
}

public sealed class ClientConsoleYearEndReadiness
{
    public bool IsW2Ready { get; init; }
    public bool Is1099Ready { get; init; }
    public int MissingEmployeeSsnCount { get; init; }
    public int MissingVendorTinCount { get; init; }
    public int MissingEmployeeAddressCount { get; init; }
    public int MissingWageDataCount { get; init; }
    public bool MissingCompanySignature { get; init; }

    /// <summary>
    /// For example "W-2: not ready (1 SSN, 0 address, 2 wage data missing; signature missing) | 1099: ready".
    /// </summary>
    public string SummaryText =>
        (IsW2Ready
            ? "W-2: ready"
            : $"W-2: not ready ({MissingEmployeeSsnCount} SSN, {MissingEmployeeAddressCount} address, {MissingWageDataCount} wage data missing"
              + (MissingCompanySignature ? "; signature missing)" : ")"))
        + (Is1099Ready ? " | 1099: ready" : $" | 1099: not ready ({MissingVendorTinCount} vendor TIN missing)");
}

public sealed class ClientConsoleAlertItem
{
    public Guid CompanyId { get; init; }
    public string CompanyName { get; init; } = string.Empty;
    public string AlertType { get; init; } = string.Empty;
    public string Severity { get; init; } = string.Empty;
    public string Message { get; init; } = string.Empty;
    public DateTime? DueDate { get; init; }
}

public sealed class ClientConsoleBulkActionItem
{
    public ClientConsoleBulkActionType ActionType { get; init; }
    public Guid CompanyId { get; init; }
    public string CompanyName { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public string Message { get; init; } = string.Empty;
}

public sealed class ClientHealthScoreInput
{
    public int MissingFilingsCount { get; init; }
    public int OverduePaymentsCount { get; init; }
    public int EFileRejectionsCount { get; init; }
    public int MissingEmployeeDataCount { get; init; }
    public bool MissingSignatures { get; init; }
    public int YearEndReadinessIssuesCount { get; init; }
    public bool PayrollLate { get; init; }
}

public sealed class ClientHealthScoreResult
{
    public int Score { get; init; }
    public IReadOnlyList<ClientHealthScoreBreakdownItem> Breakdown { get; init; } = Array.Empty<ClientHealthScoreBreakdownItem>();
}

public sealed class ClientHealthScoreBreakdownItem
{
    public string Category { get; init; } = string.Empty;
    public int Deduction { get; init; }
    public string Details { get; init; } = string.Empty;
}
