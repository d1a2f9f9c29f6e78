namespace zendeDex.Models.Provider;

public class EmployeeI9Record
{
    public Guid Id { get; set; }
    public string DocumentListJson { get; set; } = string.Empty;
    public Guid EmployeeId { get; set; }
    public bool IsComplete { get; set; }
    public DateTime? Section1CompletedOn { get; set; }
    public DateTime? Section2CompletedOn { get; set; }
    public string? StoragePath { get; set; }
    public DateTime UpdatedAtUtc { get; set; }
}
