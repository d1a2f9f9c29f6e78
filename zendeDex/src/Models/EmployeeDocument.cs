namespace zendeDex.Models;

public class EmployeeDocument
{
    public Guid Id { get; set; }
    public EmployeeDocumentType DocumentType { get; set; }
    public Guid EmployeeId { get; set; }
    public string FileName { get; set; } = string.Empty;
    /// <summary>
    /// FileName and FilePath are stored separately; nothing here keeps them in step.
    /// </summary>
    public string FilePath { get; set; } = string.Empty;
    public DateTime UploadedAt { get; set; }
    public string UploadedBy { get; set; } = string.Empty;
}
