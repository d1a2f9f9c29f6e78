namespace zendeDex.Models.Provider;

public class AchProviderTransfer
{
    public Guid Id { get; set; }
    public decimal Amount { get; set; }
    public Guid CompanyId { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public AchTransferDirection Direction { get; set; }
    public Guid? EmployeeId { get; set; }
    public Guid? PayrollBatchId { get; set; }
    public string ProviderName { get; set; } = string.Empty;
    public string? ProviderTransferId { get; set; }
    public string? ReturnCode { get; set; }
    public string? ReturnReason { get; set; }
    public DateTime ScheduledForUtc { get; set; }
    public DateTime? SettledAtUtc { get; set; }
    public AchTransferStatus Status { get; set; }
    public DateTime? SubmittedAtUtc { get; set; }
}
