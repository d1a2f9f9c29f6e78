namespace zendeDex.Models;

public class CompanyDocument
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    /// <summary>
    /// When not set, this holds the enum member whose value is 0.
    /// </summary>
    public CompanyDocumentType DocumentType { get; set; }
    public string FileName { get; set; } = string.Empty;
    public string FilePath { get; set; } = string.Empty;
    public DateTime UploadedAt { get; set; }
    public string UploadedBy { get; set; } = string.Empty;
}
