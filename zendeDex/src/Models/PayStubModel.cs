namespace zendeDex.Models;

/// <summary>The figures one pay stub shows: employer, employee, period, earnings, withholdings, deductions and YTD.</summary>
public sealed class PayStubModel
{
    /// <summary>
    /// Company and employee texts start empty rather than null.
    /// </summary>
    public string CompanyName { get; set; } = string.Empty;
    public string CompanyAddress { get; set; } = string.Empty;
    public string CompanyPhone { get; set; } = string.Empty;
    public string EmployeeName { get; set; } = string.Empty;
    public string EmployeeAddress { get; set; } = string.Empty;
    public string EmployeeSsnMasked { get; set; } = string.Empty;
    public DateTime PayDate { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    /// <summary>
    /// Nullable, matching Paycheck.CheckNumber.
    /// </summary>
    public int? CheckNumber { get; set; }
    public decimal HoursWorked { get; set; }
    public decimal OvertimeHours { get; set; }
    public decimal PieceWork { get; set; }
    public decimal TipCash { get; set; }
    public decimal TipCheck { get; set; }
    public decimal TipPay { get; set; }
    public decimal GrossPay { get; set; }
    /// <summary>
    /// The period amounts carry the same names as the Paycheck fields they mirror.
    /// </summary>
    public decimal FederalWithholding { get; set; }
    public decimal StateWithholding { get; set; }
    public decimal LocalWithholding { get; set; }
    public decimal SocialSecurityTax { get; set; }
    public decimal MedicareTax { get; set; }
    public decimal BenefitPreTaxDeductions { get; set; }
    public decimal BenefitPostTaxDeductions { get; set; }
    public decimal EmployerBenefitContributions { get; set; }
    public decimal GarnishmentWithholding { get; set; }
    public decimal OtherDeductions { get; set; }
    public decimal NetPay { get; set; }
    /// <summary>
    /// There is no year-to-date local withholding figure, though the period has LocalWithholding.
    /// </summary>
    public decimal YtdGross { get; set; }
    public decimal YtdFederal { get; set; }
    public decimal YtdState { get; set; }
    public decimal YtdSs { get; set; }
    public decimal YtdMedicare { get; set; }
    public decimal YtdBenefitEmployee { get; set; }
    public decimal YtdBenefitEmployer { get; set; }
    public decimal YtdGarnishment { get; set; }
    public decimal YtdNet { get; set; }
}
