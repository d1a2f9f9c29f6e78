namespace zendeDex.Models.EFile;

/// <summary>
/// Provider platform secrets kept in the credential vault: the Dwolla ACH key pair with its funding
/// sources, and the IRIS A2A OAuth client. Secrets are stored encrypted.
/// </summary>
public class ProviderPlatformCredentials
{
    public string DwollaKey { get; set; } = string.Empty;
    public string DwollaSecretEncrypted { get; set; } = string.Empty;
    public string? EmployerFundingSourceId { get; set; }
    public string? ProviderSettlementFundingSourceId { get; set; }
    public string IrisA2aClientId { get; set; } = string.Empty;
    public string IrisA2aClientSecretEncrypted { get; set; } = string.Empty;
}
