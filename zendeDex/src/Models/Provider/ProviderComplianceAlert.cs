namespace zendeDex.Models.Provider;

public class ProviderComplianceAlert
{
    public Guid Id { get; set; }
    public string Category { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public Guid? EmployeeId { get; set; }
    public bool IsResolved { get; set; }
    public string Message { get; set; } = string.Empty;
    public DateTime? ResolvedAtUtc { get; set; }
    public ProviderComplianceSeverity Severity { get; set; }
}
