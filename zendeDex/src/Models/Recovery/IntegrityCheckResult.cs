namespace zendeDex.Models.Recovery;

/// <summary>
/// The findings of one integrity check of a company; critical findings call for repair or restore.
/// </summary>
public class IntegrityCheckResult
{
    public Guid CompanyId { get; set; }
    public List<IntegrityIssue> Issues { get; set; } = new();
    public bool HasCritical => Issues.Any(x => x.Severity == RecoverySeverity.Critical);
}

public class IntegrityIssue
{
    public string Check { get; set; } = string.Empty;
    public RecoverySeverity Severity { get; set; }
    public string Details { get; set; } = string.Empty;
}
