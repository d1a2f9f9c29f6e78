namespace zendeDex.Models.YearEnd;

public class YearEndJob
{
    public Guid JobId { get; set; }
    public Guid CompanyId { get; set; }
    public int Year { get; set; }
    public YearEndJobStatus Status { get; set; }
    public DateTime StartedAt { get; set; }
    /// <summary>
    /// Null while the job has not completed.
    /// </summary>
    public DateTime? CompletedAt { get; set; }
    public List<string> Errors { get; set; } = new();
    public List<string> GeneratedDocuments { get; set; } = new();
    /// <summary>
    /// Documents and files are tracked in separate lists.
    /// </summary>
    public List<string> GeneratedFiles { get; set; } = new();
}
