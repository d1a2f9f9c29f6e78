namespace zendeDex.Models.Reports;

/// <summary>
/// NC-5 withholding figures for one month or quarter. ReportService sets the date range and its
/// label; the year and the period text follow from them.
/// </summary>
public class Nc5Report
{
    public string PeriodLabel { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public decimal TotalWages { get; set; }
    public decimal TotalStateWithholding { get; set; }
    public int EmployeeCount { get; set; }

    public int Year => StartDate.Year;
    public string Period => PeriodLabel;
}
