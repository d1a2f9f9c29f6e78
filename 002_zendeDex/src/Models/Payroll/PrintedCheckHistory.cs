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
}
