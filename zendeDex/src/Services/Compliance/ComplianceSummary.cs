namespace zendeDex.Services.Compliance;

/// <summary>The compliance center's figures and lists for one company or all, for one year.</summary>
public sealed class ComplianceSummary
{
    /// <summary>
    /// Count fields default to zero, so a summary with no matching records reports zeros.
    /// </summary>
    public int FilingsAccepted { get; set; }
    public int FilingsRejected { get; set; }
    public int FilingsPending { get; set; }
    public int PaymentsDue { get; set; }
    public int PaymentsOverdue { get; set; }
    /// <summary>
    /// Lists start empty rather than null, so a company or year with no records can be enumerated
    /// without null checks.
    /// </summary>
    public List<ComplianceFilingStatusItem> FilingStatuses { get; set; } = new();
    public List<CompliancePaymentItem> PaymentObligations { get; set; } = new();
    public List<ComplianceAlertItem> Alerts { get; set; } = new();
    public List<ComplianceDeadlineItem> Deadlines { get; set; } = new();
}

/// <summary>
/// Pairs a company id with the name shown for it.
/// </summary>
public sealed class ComplianceCompanyOption
{
    public Guid CompanyId { get; set; }
    public string Name { get; set; } = string.Empty;
}

public sealed class ComplianceFilingStatusItem
{
    public Guid CompanyId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string FormType { get; set; } = string.Empty;
    public string Period { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public DateTime SubmittedUtc { get; set; }
    public string PackagePath { get; set; } = string.Empty;
    /// <summary>
    /// Raw acknowledgment XML and error JSON are kept as text next to ErrorSummary, so the short
    /// summary and the full detail can be shown separately.
    /// </summary>
    public string AcknowledgmentXml { get; set; } = string.Empty;
    public string ErrorMessagesJson { get; set; } = string.Empty;
    public string ErrorSummary { get; set; } = string.Empty;
}

public sealed class CompliancePaymentItem
{
    public Guid CompanyId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string PaymentType { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public DateTime DueDate { get; set; }
    public string Status { get; set; } = string.Empty;
    public string Method { get; set; } = string.Empty;
    public string TaxPeriod { get; set; } = string.Empty;
    public string ConfirmationNumber { get; set; } = string.Empty;
    public string RawResponse { get; set; } = string.Empty;
}

public sealed class ComplianceAlertItem
{
    public Guid CompanyId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string Severity { get; set; } = string.Empty;
    public string Jurisdiction { get; set; } = string.Empty;
    /// <summary>
    /// An alert may carry no due date, while every deadline item below has one.
    /// </summary>
    public DateTime? DueDate { get; set; }
    public DateTime CreatedAt { get; set; }
}

public sealed class ComplianceDeadlineItem
{
    public Guid CompanyId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string FormType { get; set; } = string.Empty;
    public string Period { get; set; } = string.Empty;
    public DateTime DueDate { get; set; }
    public ComplianceDeadlineStatus Status { get; set; }
}
