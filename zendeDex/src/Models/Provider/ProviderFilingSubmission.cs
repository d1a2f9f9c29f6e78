namespace zendeDex.Models.Provider;

public class ProviderFilingSubmission
{
    public Guid Id { get; set; }
    public DateTime? AcknowledgedAtUtc { get; set; }
    public string AcknowledgmentXml { get; set; } = string.Empty;
    public string AuditTrailJson { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public ProviderFilingFormType FormType { get; set; }
    public string JurisdictionCode { get; set; } = string.Empty;
    public string? PackagePath { get; set; }
    public string PayloadXml { get; set; } = string.Empty;
    public string Period { get; set; } = string.Empty;
    public ProviderSubmissionStatus Status { get; set; }
    public DateTime? SubmittedAtUtc { get; set; }
    public int TaxYear { get; set; }
    public string? TransmissionReceiptId { get; set; }
    public string ValidationErrorsJson { get; set; } = string.Empty;
}
