using System.ComponentModel.DataAnnotations.Schema;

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

    [NotMapped]
    public PayrollCorrectionType Type { get => CorrectionType; set => CorrectionType = value; }
    [NotMapped]
    public PayrollCorrectionType AdjustmentType { get => CorrectionType; set => CorrectionType = value; }
    [NotMapped]
    public string Reason { get => Description; set => Description = value; }
    [NotMapped]
    public DateTime CorrectionDate { get => CreatedAt; set => CreatedAt = value; }
    [NotMapped]
    public decimal NetDifference { get => NetPayDelta; set => NetPayDelta = value; }
    [NotMapped]
    public decimal DifferenceAmount { get => NetPayDelta; set => NetPayDelta = value; }
    [NotMapped]
    public decimal GrossDifference { get; set; }
    [NotMapped]
    public decimal OriginalAmount { get; set; }
    [NotMapped]
    public decimal CorrectAmount { get; set; }
    [NotMapped]
    public DateTime? ReferencePayDate { get; set; }
    [NotMapped]
    public DateTime RepaymentDate { get; set; }
    [NotMapped]
    public int AdjustmentCycleIndex { get; set; }
    [NotMapped]
    public Guid? AdjustmentCycleId { get; set; }
}
