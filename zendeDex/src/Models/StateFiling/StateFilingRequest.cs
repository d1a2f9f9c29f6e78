namespace zendeDex.Models.StateFiling;

/// <summary>One state withholding return to submit to a state portal.</summary>
public sealed class StateFilingRequest
{
    public Guid CompanyId { get; set; }
    public string StateCode { get; set; } = string.Empty;
    public StateFilingType FilingType { get; set; }
    public string Period { get; set; } = string.Empty;
    public decimal LiabilityAmount { get; set; }
    public decimal WithholdingAmount { get; set; }
    public decimal WagesPaid { get; set; }
    public int EmployeeCount { get; set; }
    public string? PaymentConfirmationNumber { get; set; }
    /// <summary>
    /// Keys match regardless of case, so two keys differing only in case name the same entry.
    /// </summary>
    public Dictionary<string, string> AdditionalData { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

/// <summary>
/// All string members start as empty strings rather than null.
/// </summary>
public sealed class StateFilingResult
{
    public bool Success { get; set; }
    public string ConfirmationNumber { get; set; } = string.Empty;
    public DateTime Timestamp { get; set; }
    public string ErrorMessage { get; set; } = string.Empty;
    public string RawResponse { get; set; } = string.Empty;
}
