namespace zendeDex.Models.Reports;

/// <summary>
/// Annual Form 940 (FUTA) figures built by ReportService.
/// </summary>
public class Form940Report
{
    public int Year { get; set; }
    public decimal TotalFUTAWages { get; set; }
    public decimal FUTATaxRate { get; set; }
    public decimal FUTATax { get; set; }
    public decimal CreditReduction { get; set; }
    public decimal TotalDue { get; set; }
}
