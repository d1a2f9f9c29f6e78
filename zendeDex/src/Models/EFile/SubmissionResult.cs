namespace zendeDex.Models.EFile;

/// <summary>
/// Outcome of a simulated submission: the receiver's tracking id and its acknowledgement XML.
/// </summary>
public class SubmissionResult
{
    public bool Success { get; set; }
    public string TrackingId { get; set; } = string.Empty;
    public DateTime Timestamp { get; set; }
    public string AckXml { get; set; } = string.Empty;
    public string ErrorMessage { get; set; } = string.Empty;
}
