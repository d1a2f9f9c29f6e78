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
}
