namespace zendeDex.Models.Reports;

/// <summary>The month or quarter an NC-5 return covers; Index is the month (1-12) or quarter (1-4).</summary>
public readonly record struct Nc5Period(Nc5PeriodKind Kind, int Index);

/// <summary>NC-5 withholding return totals for one month or quarter.</summary>
public sealed class Nc5Report
{
    public string PeriodLabel { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public decimal TotalWages { get; set; }
    public decimal TotalStateWithholding { get; set; }
    public int EmployeeCount { get; set; }

    /// <summary>The report is built with its dates and label; year and period are read from them.</summary>
    public int Year => StartDate.Year;
    public string Period => PeriodLabel;
}

/// <summary>NC-3 annual withholding reconciliation totals.</summary>
public sealed class Nc3Report
{
    public int Year { get; set; }
    public decimal TotalStateWithholding { get; set; }
    public decimal TotalWages { get; set; }
    public int EmployeeCount { get; set; }

    /// <summary>The names the NC-3 screen shows the totals under.</summary>
    public decimal TotalNcWithholding => TotalStateWithholding;
    public int EmployeesWithPay => EmployeeCount;
}
