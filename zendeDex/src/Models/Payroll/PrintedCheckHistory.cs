using System.ComponentModel.DataAnnotations.Schema;

namespace zendeDex.Models.Payroll;

public class PrintedCheckHistory
{
    public Guid CheckId { get; set; }
    public int CheckNumber { get; set; }
    public Guid EmployeeId { get; set; }
    public Guid PayrollBatchId { get; set; }
    public DateTime PrintedAt { get; set; }
    public DateTime? ReprintedAt { get; set; }
    public bool VoidStatus { get; set; }

    [NotMapped]
    public Guid PaycheckId { get => CheckId; set => CheckId = value; }
    [NotMapped]
    public DateTime PrintedOnUtc { get => PrintedAt; set => PrintedAt = value; }
    [NotMapped]
    public Guid CompanyId { get; set; }
    [NotMapped]
    public string? EmployeeNumber { get; set; }
    [NotMapped]
    public string EmployeeName { get; set; } = string.Empty;
    [NotMapped]
    public DateTime PayDate { get; set; }
    [NotMapped]
    public decimal NetAmount { get; set; }
    [NotMapped]
    public CheckPrintMode PrintMode { get; set; }
}
