namespace zendeDex.Models.Payroll;

/// <summary>One printed check of the check register, with its paycheck's amounts and a reprint mark.</summary>
public sealed class CheckHistoryDisplayRow
{
    public Guid CheckId { get; init; }
    public int CheckNumber { get; init; }
    public Guid EmployeeId { get; init; }
    public string EmployeeName { get; init; } = string.Empty;
    public DateTime PayDate { get; init; }
    public decimal NetPay { get; init; }
    public decimal GrossPay { get; init; }
    public DateTime PrintedAt { get; init; }
    public DateTime? ReprintedAt { get; init; }
    public bool VoidStatus { get; init; }
    public bool ReprintSelected { get; set; }
}
