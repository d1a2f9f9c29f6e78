namespace zendeDex.Models.Reports;

/// <summary>
/// Form 941 totals for one quarter. The monthly accrual lines are filled only when the company
/// posted payroll accrual rows for the quarter.
/// </summary>
public sealed class Form941Report
{
    public int Year { get; set; }
    /// <summary>
    /// Quarter of the year, 1 to 4.
    /// </summary>
    public int Quarter { get; set; }
    public int NumberOfEmployees { get; set; }
    public decimal TotalWages { get; set; }
    public decimal FederalWithholding { get; set; }
    public decimal SocialSecurityWages { get; set; }
    public decimal SocialSecurityTax { get; set; }
    public decimal MedicareWages { get; set; }
    public decimal MedicareTax { get; set; }
    public decimal Adjustments { get; set; }
    public decimal TotalTaxLiability { get; set; }

    /// <summary>
    /// When false, the three accrual month groups below keep their defaults: empty labels and zero
    /// amounts.
    /// </summary>
    public bool HasAccrualBasedMonthly941 { get; set; }
    /// <summary>
    /// Month1 to Month3 are the quarter's three months in order, each with its own label and
    /// totals.
    /// </summary>
    public string Form941AccrualMonth1Label { get; set; } = string.Empty;
    public decimal Form941AccrualMonth1Amount { get; set; }
    public decimal Form941AccrualMonth1FederalWithholding { get; set; }
    public decimal Form941AccrualMonth1Form941Fica { get; set; }
    public string Form941AccrualMonth2Label { get; set; } = string.Empty;
    public decimal Form941AccrualMonth2Amount { get; set; }
    public decimal Form941AccrualMonth2FederalWithholding { get; set; }
    public decimal Form941AccrualMonth2Form941Fica { get; set; }
    public string Form941AccrualMonth3Label { get; set; } = string.Empty;
    public decimal Form941AccrualMonth3Amount { get; set; }
    public decimal Form941AccrualMonth3FederalWithholding { get; set; }
    public decimal Form941AccrualMonth3Form941Fica { get; set; }
}

/// <summary>Form 940 FUTA totals for one year.</summary>
public sealed class Form940Report
{
    /// <summary>
    /// Form 940 is annual, so there is no quarter here.
    /// </summary>
    public int Year { get; set; }
    public decimal TotalFUTAWages { get; set; }
    public decimal FUTATaxRate { get; set; }
    public decimal FUTATax { get; set; }
    public decimal CreditReduction { get; set; }
    public decimal TotalDue { get; set; }
}
