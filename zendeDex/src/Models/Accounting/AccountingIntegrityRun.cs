namespace zendeDex.Models.Accounting;

/// <summary>
/// Record of one integrity check over StartDate to EndDate; the issues are kept as JSON text, with
/// counts per severity alongside.
/// </summary>
public class AccountingIntegrityRun
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public int CriticalCount { get; set; }
    public DateTime EndDate { get; set; }
    public int FixedCount { get; set; }
    public int InfoCount { get; set; }
    public string IssuesJson { get; set; } = string.Empty;
    public string RunType { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }
    public string TriggeredBy { get; set; } = string.Empty;
    public int WarningCount { get; set; }
}
