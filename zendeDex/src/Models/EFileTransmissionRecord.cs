namespace zendeDex.Models;

public class EFileTransmissionRecord
{
    public Guid Id { get; set; }
    public DateTime CreatedUtc { get; set; }
    public string EmployerEIN { get; set; } = string.Empty;
    public string EmployerName { get; set; } = string.Empty;
    public string FormType { get; set; } = string.Empty;
    public string Jurisdiction { get; set; } = string.Empty;
    public Guid PackageId { get; set; }
    public string PackagePath { get; set; } = string.Empty;
    public string Period { get; set; } = string.Empty;
    /// <summary>
    /// An enum here, while EFileSubmissionRecord keeps its Status as a string.
    /// </summary>
    public EFileTransmissionStatus Status { get; set; }
}
