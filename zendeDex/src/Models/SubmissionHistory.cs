namespace zendeDex.Models;

public class SubmissionHistory
{
    public Guid Id { get; set; }
    public string AckXml { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    /// <summary>
    /// Optional; Year is a plain int, so a submission with no period is still placed by year.
    /// </summary>
    public string? Period { get; set; }
    public string ReturnType { get; set; } = string.Empty;
    public bool Success { get; set; }
    public DateTime Timestamp { get; set; }
    public string TrackingId { get; set; } = string.Empty;
    public int Year { get; set; }
    public string ZipPath { get; set; } = string.Empty;
}
