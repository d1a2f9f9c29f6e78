namespace zendeDex.Models.Compliance;

public class ComplianceScoreHistory
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    /// <summary>
    /// One saved score at Timestamp, used to build the score's history over time.
    /// </summary>
    public int Score { get; set; }
    public DateTime Timestamp { get; set; }
}
