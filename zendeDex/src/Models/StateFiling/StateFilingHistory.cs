namespace zendeDex.Models.StateFiling;

/// <summary>
/// A stored record of one state filing; RawResponse is optional here, unlike on StateFilingResult.
/// </summary>
public class StateFilingHistory
{
    public Guid Id { get; set; }
    public decimal AmountFiled { get; set; }
    public Guid CompanyId { get; set; }
    public string ConfirmationNumber { get; set; } = string.Empty;
    public string FilingType { get; set; } = string.Empty;
    public string Period { get; set; } = string.Empty;
    public string? RawResponse { get; set; }
    public string StateCode { get; set; } = string.Empty;
    public StateFilingStatus Status { get; set; }
    public DateTime Timestamp { get; set; }
}
