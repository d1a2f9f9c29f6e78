namespace zendeDex.Models.Payroll;

public class PayrollCorrection
{
    public Guid CorrectionId { get; set; }
    public decimal BonusDelta { get; set; }
    public decimal CommissionDelta { get; set; }
    public PayrollCorrectionType CorrectionType { get; set; }
    public DateTime CreatedAt { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public Guid EmployeeId { get; set; }
    public decimal FederalIncomeTaxAdjustment { get; set; }
    public decimal FicaAdjustment { get; set; }
    public decimal MedicareAdjustment { get; set; }
    public decimal NetPayDelta { get; set; }
    public Guid OriginalPayrollBatchId { get; set; }
    public decimal OvertimeHoursDelta { get; set; }
    public decimal PtoHoursDelta { get; set; }
    public decimal RegularHoursDelta { get; set; }
    public decimal SickHoursDelta { get; set; }
    public decimal StateTaxAdjustment { get; set; }
    public PayrollCorrectionStatus Status { get; set; }
}
