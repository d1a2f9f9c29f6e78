namespace zendeDex.Models;

/// <summary>
/// Secrets split off <see cref="AppSettings"/> and kept encrypted by the local secrets store.
/// </summary>
public class LocalUserSecrets
{
    public string AuthToken { get; set; } = string.Empty;
    public string DeviceToken { get; set; } = string.Empty;
    public string AccountPasscodeHash { get; set; } = string.Empty;
    public string AccountPasscodeSalt { get; set; } = string.Empty;
    public string SubscriptionOfflineCredentialMarker { get; set; } = string.Empty;
    public string? PortalBackupApiKey { get; set; }
    public string? PortalBackupApiPassword { get; set; }
    public string? PortalBackupUserPasscode { get; set; }
    public string? BackupEncryptionPassphrase { get; set; }
    public string? OpenAiApiKey { get; set; }
    public string? ManagedEFileApiKey { get; set; }
}
