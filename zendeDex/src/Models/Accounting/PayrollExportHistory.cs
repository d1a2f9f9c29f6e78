namespace zendeDex.Models.Accounting;

public class PayrollExportHistory
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public int EntryCount { get; set; }
    public string ExportFormat { get; set; } = string.Empty;
    public DateTime ExportedAt { get; set; }
    public string ExportedBy { get; set; } = string.Empty;
    public string FilePath { get; set; } = string.Empty;
    /// <summary>
    /// Ties the export to one payroll batch; EntryCount is how many entries it wrote.
    /// </summary>
    public Guid PayrollBatchId { get; set; }
}
