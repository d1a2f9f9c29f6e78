namespace zendeDex.Models.EFile.Credentials;

/// <summary>
/// SSA Business Services Online identity for EFW2 uploads; the BSO password is stored encrypted.
/// </summary>
public class SsaCredentials
{
    public string SubmitterId { get; set; } = string.Empty;
    public string TransmitterPin { get; set; } = string.Empty;
    public string EmployerPin { get; set; } = string.Empty;
    public string BsoUsername { get; set; } = string.Empty;
    public string BsoPasswordEncrypted { get; set; } = string.Empty;
}
