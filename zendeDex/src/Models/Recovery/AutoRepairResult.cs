namespace zendeDex.Models.Recovery;

public class AutoRepairResult
{
    public Guid CompanyId { get; set; }
    public bool Success { get; set; }
    public List<string> Actions { get; set; } = new();
}
