namespace zendeDex.Models.EFile.Credentials;

/// <summary>
/// IRS MeF identity kept in the credential vault. The MeF password is stored encrypted
/// (CredentialVaultService.EncryptSecret); keys and certificates are raw bytes.
/// </summary>
public class IrsCredentials
{
    public string EFIN { get; set; } = string.Empty;
    public string SoftwareId { get; set; } = string.Empty;
    public string MeFUserId { get; set; } = string.Empty;
    public string MeFPasswordEncrypted { get; set; } = string.Empty;
    public byte[] PublicKey { get; set; } = Array.Empty<byte>();
    public byte[] TdsCertificate { get; set; } = Array.Empty<byte>();
    public byte[] TdsPrivateKey { get; set; } = Array.Empty<byte>();
    public bool TINMatchingEnabled { get; set; }
}
