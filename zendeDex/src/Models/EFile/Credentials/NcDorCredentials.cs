namespace zendeDex.Models.EFile.Credentials;

/// <summary>
/// NC DOR e-file API identity; the client secret and the cached OAuth token are stored encrypted.
/// </summary>
public class NcDorCredentials
{
    public string ApiKey { get; set; } = string.Empty;
    public string ClientId { get; set; } = string.Empty;
    public string ClientSecretEncrypted { get; set; } = string.Empty;
    public string OAuthTokenEncrypted { get; set; } = string.Empty;
    public DateTime? TokenExpirationUtc { get; set; }
}
