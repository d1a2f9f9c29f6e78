namespace zendeDex.Models.Accounting;

/// <summary>
/// Summary of one collections run: how many items it covered and their total amount.
/// </summary>
public class CollectionsAutomationRun
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public int ItemCount { get; set; }
    public string Notes { get; set; } = string.Empty;
    public string RunType { get; set; } = string.Empty;
    public decimal TotalAmount { get; set; }
    public string TriggeredByRole { get; set; } = string.Empty;
}
