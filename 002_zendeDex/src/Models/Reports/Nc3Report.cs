namespace zendeDex.Models.Reports;

/// <summary>
/// Annual NC-3 withholding reconciliation figures built by ReportService.
/// </summary>
public class Nc3Report
{
    public int Year { get; set; }
    public decimal TotalWages { get; set; }
    public decimal TotalStateWithholding { get; set; }
    public int EmployeeCount { get; set; }
}
