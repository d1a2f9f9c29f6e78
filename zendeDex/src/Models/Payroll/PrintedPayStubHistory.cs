using System.ComponentModel.DataAnnotations.Schema;

namespace zendeDex.Models.Payroll;

public class PrintedPayStubHistory
{
    public Guid PaycheckId { get; set; }
    public Guid EmployeeId { get; set; }
    public DateTime PayDate { get; set; }
    public Guid PayrollBatchId { get; set; }
    public string PrintLayout { get; set; } = string.Empty;
    public DateTime PrintedAt { get; set; }
    public DateTime? ReprintedAt { get; set; }

    [NotMapped]
    public string Layout { get => PrintLayout; set => PrintLayout = value; }
    [NotMapped]
    public DateTime PrintedOnUtc { get => PrintedAt; set => PrintedAt = value; }
    [NotMapped]
    public Guid CompanyId { get; set; }
    [NotMapped]
    public string? EmployeeNumber { get; set; }
    [NotMapped]
    public string EmployeeName { get; set; } = string.Empty;
    [NotMapped]
    public decimal NetAmount { get; set; }
    [NotMapped]
    public bool ReprintSelected { get; set; }
}
