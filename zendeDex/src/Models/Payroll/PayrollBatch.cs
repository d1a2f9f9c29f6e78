using System.ComponentModel.DataAnnotations.Schema;

namespace zendeDex.Models.Payroll;

/// <summary>
/// One pay run. The columns follow the PayrollBatches table; Id, PeriodFrom/PeriodTo, CreatedOnUtc,
/// FinalizedOnUtc, ReviewedOnUtc, ApprovedOnUtc, LockedBy/LockedOnUtc and TotalDirectDeposit are
/// other names the code uses for the same columns. Employees is stored as one JSON text column.
/// </summary>
public class PayrollBatch
{
    /// <summary>
    /// No id is generated on construction, unlike GarnishmentOrder.GarnishmentId.
    /// </summary>
    public Guid BatchId { get; set; }
    public Guid CompanyId { get; set; }
    public DateTime PayPeriodStart { get; set; }
    public DateTime PayPeriodEnd { get; set; }
    public DateTime PayDate { get; set; }
    public List<PayrollBatchEmployeeItem> Employees { get; set; } = new();
    /// <summary>
    /// TotalGross through TotalEmployerTax and DirectDepositTotal are stored figures; nothing here
    /// sums them from Employees, so they hold whatever was last assigned.
    /// </summary>
    public decimal TotalGross { get; set; }
    public decimal TotalNet { get; set; }
    public decimal TotalTaxes { get; set; }
    public decimal TotalEmployerTax { get; set; }
    /// <summary>
    /// Status and ApprovalStatus are separate enums; a new batch starts both at their zero member.
    /// </summary>
    public PayrollBatchStatus Status { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// FinalizedAt, ReviewedAt, ApprovedAt and PeriodLockedAt are nullable and null until set;
    /// CreatedAt is not nullable and starts at DateTime.MinValue.
    /// </summary>
    public DateTime? FinalizedAt { get; set; }
    public string? FinalizedBy { get; set; }
    public string? FinalizedImportCode { get; set; }
    public DateTime? UpdatedOnUtc { get; set; }
    public string? NachaFilePath { get; set; }
    public DateTime? NachaGeneratedAt { get; set; }
    public DateTime? NachaSentAt { get; set; }
    public decimal DirectDepositTotal { get; set; }
    public bool IsCorrectionBatch { get; set; }
    public Guid? CorrectionSourceBatchId { get; set; }
    public DateTime? EmployerPayrollTaxRemittanceDate { get; set; }
    public PayrollBatchApprovalStatus ApprovalStatus { get; set; }
    public string? ReviewedBy { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public string? ApprovedBy { get; set; }
    public DateTime? ApprovedAt { get; set; }
    /// <summary>
    /// The stored period lock, separate from the unmapped IsLockedForUpdate below.
    /// </summary>
    public bool IsPeriodLocked { get; set; }
    public string? PeriodLockedBy { get; set; }
    public DateTime? PeriodLockedAt { get; set; }
    public string? VoucherNumber { get; set; }
    public bool IncludeQuarterlyPrint { get; set; }
    /// <summary>
    /// Plain ints starting at zero; nothing here derives them from PayDate.
    /// </summary>
    public int CalendarQuarter { get; set; }
    public int CalendarYear { get; set; }
    public string? Notes { get; set; }
    public string? ImportSourceFileName { get; set; }
    public string? ImportedBy { get; set; }
    public DateTime? ImportedOnUtc { get; set; }
    public string? StatePayrollZone { get; set; }
    public DateTime? AchProviderSubmittedAtUtc { get; set; }
    public string? AchProviderStatus { get; set; }

    /// <summary>
    /// Set on a returned copy by the update lock; not stored.
    /// </summary>
    [NotMapped]
    public bool IsLockedForUpdate { get; set; }

    [NotMapped]
    public Guid Id { get => BatchId; set => BatchId = value; }
    [NotMapped]
    public DateTime PeriodFrom { get => PayPeriodStart; set => PayPeriodStart = value; }
    [NotMapped]
    public DateTime PeriodTo { get => PayPeriodEnd; set => PayPeriodEnd = value; }
    [NotMapped]
    public DateTime CreatedOnUtc { get => CreatedAt; set => CreatedAt = value; }
    [NotMapped]
    public DateTime? FinalizedOnUtc { get => FinalizedAt; set => FinalizedAt = value; }
    [NotMapped]
    public DateTime? ReviewedOnUtc { get => ReviewedAt; set => ReviewedAt = value; }
    [NotMapped]
    public DateTime? ApprovedOnUtc { get => ApprovedAt; set => ApprovedAt = value; }
    [NotMapped]
    public string? LockedBy { get => PeriodLockedBy; set => PeriodLockedBy = value; }
    [NotMapped]
    public DateTime? LockedOnUtc { get => PeriodLockedAt; set => PeriodLockedAt = value; }
    [NotMapped]
    public decimal TotalDirectDeposit { get => DirectDepositTotal; set => DirectDepositTotal = value; }
}

/// <summary>
/// One employee's hours, extra pay and results inside a batch; a list of these fills
/// PayrollBatch.Employees.
/// </summary>
public class PayrollBatchEmployeeItem
{
    public Guid EmployeeId { get; set; }
    public string EmployeeName { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so an item can exist without a paycheck id.
    /// </summary>
    public Guid? PaycheckId { get; set; }
    public decimal RegularHours { get; set; }
    public decimal OvertimeHours { get; set; }
    public decimal PtoHours { get; set; }
    public decimal SickHours { get; set; }
    public decimal Bonus { get; set; }
    public decimal Commission { get; set; }
    public decimal PieceWork { get; set; }
    public decimal TipCash { get; set; }
    public decimal TipCheck { get; set; }
    public decimal TipPay { get; set; }
    public decimal AdditionalDeductions { get; set; }
    /// <summary>
    /// Per-employee amounts; this class does not compute the batch totals from them.
    /// </summary>
    public decimal GrossPay { get; set; }
    public decimal NetPay { get; set; }
    public decimal TotalTaxes { get; set; }
    public bool IsDirectDeposit { get; set; }
}
