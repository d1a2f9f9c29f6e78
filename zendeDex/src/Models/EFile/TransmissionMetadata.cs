namespace zendeDex.Models.EFile;

/// <summary>
/// Header data TransmissionService writes into an IRS MeF or NC envelope.
/// </summary>
public class TransmissionMetadata
{
    /// <summary>
    /// UTC, as the name says.
    /// </summary>
    public DateTime TimestampUtc { get; set; }
    public string SoftwareId { get; set; } = string.Empty;
    public string SoftwareVersion { get; set; } = string.Empty;
    public string ReturnType { get; set; } = string.Empty;
    /// <summary>
    /// A number, while Period is free text.
    /// </summary>
    public int TaxYear { get; set; }
    public string Period { get; set; } = string.Empty;
    public string EmployerEIN { get; set; } = string.Empty;
    public string EmployerName { get; set; } = string.Empty;
    public string EmployerAddress { get; set; } = string.Empty;
    public string EroName { get; set; } = string.Empty;
    public string EroId { get; set; } = string.Empty;
    /// <summary>
    /// Kept as a plain string alongside the header data.
    /// </summary>
    public string EmployerPin { get; set; } = string.Empty;
}
