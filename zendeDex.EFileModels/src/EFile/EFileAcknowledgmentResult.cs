namespace zendeDex.EFile.Models.EFile;

/// <summary>
/// A parsed acknowledgement from an e-file receiver: its status and the error codes, messages and
/// fields it lists (three separate lists, which need not line up).
/// </summary>
public sealed class EFileAcknowledgmentResult
{
    public EFileSubmissionStatus Status { get; set; }
    public List<string> ErrorCodes { get; set; } = new();
    public List<string> ErrorMessages { get; set; } = new();
    public List<string> ErrorFields { get; set; } = new();
    public DateTime TimestampUtc { get; set; }
    public string AcknowledgmentXml { get; set; } = string.Empty;
}
