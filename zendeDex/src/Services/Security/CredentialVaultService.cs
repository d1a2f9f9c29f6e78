using System.Text;
using System.Text.Json;
using zendeDex.Models.EFile;
using zendeDex.Models.EFile.Credentials;
using zendeDex.Services.EFile.Compliance;

namespace zendeDex.Services.Security;

/// <summary>
/// Local store for e-file and provider platform credentials. Each credential group is one file
/// protected with <see cref="SecretProtector"/>, kept either in the workspace scope (no company) or
/// under a company id. Secrets inside a group are encrypted again with <see cref="EncryptSecret"/>.
/// Every save, load failure and delete is written to the e-file compliance log.
/// </summary>
public sealed class CredentialVaultService
{
    private const string IrsFile = "irs.vault";
    private const string SsaFile = "ssa.vault";
    private const string NcDorFile = "ncdor.vault";
    private const string ProviderFile = "provider.vault";
    private const string WorkspaceScope = "workspace";

    /// <summary>
    /// Only these three files are ever deleted. Neither delete method touches the provider file.
    /// </summary>
    private static readonly string[] EFileCredentialFiles = { IrsFile, SsaFile, NcDorFile };
    /// <summary>
    /// This is appended to every payload before encryption and checked after decryption. Changing
    /// it makes every existing vault file unreadable (LoadAsync logs and returns null) and makes
    /// every EncryptSecret value decrypt to an empty string.
    /// </summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("zendeDex-EFileVault-v1");
    /// <summary>
    /// One static gate serves every instance and scope, so loads, saves and deletes run one at a
    /// time per process. It is not reentrant, so code holding it must not call another method that
    /// waits on it.
    /// </summary>
    private static readonly SemaphoreSlim IoGate = new(1, 1);

    private readonly EFileComplianceLogger _complianceLogger;

    public CredentialVaultService(EFileComplianceLogger complianceLogger)
    {
        _complianceLogger = complianceLogger;
    }

    /// <summary>
    /// Each scope is a subfolder of this directory: "workspace" for no company, otherwise the
    /// company id.
    /// </summary>
    public static string VaultDirectory =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "zendeDex", "Security", "EFileVault");

    public Task<IrsCredentials?> LoadIrsCredentialsAsync(CancellationToken cancellationToken = default)
        => LoadAsync<IrsCredentials>(null, IrsFile, "IRS", cancellationToken);

    public Task<IrsCredentials?> LoadIrsCredentialsAsync(Guid companyId, CancellationToken cancellationToken = default)
        => LoadAsync<IrsCredentials>(companyId, IrsFile, "IRS", cancellationToken);

    public Task SaveIrsCredentialsAsync(IrsCredentials credentials, CancellationToken cancellationToken = default)
        => SaveAsync(null, IrsFile, "IRS", credentials, cancellationToken);

    public Task SaveIrsCredentialsAsync(Guid companyId, IrsCredentials credentials, CancellationToken cancellationToken = default)
        => SaveAsync(companyId, IrsFile, "IRS", credentials, cancellationToken);

    public Task<SsaCredentials?> LoadSsaCredentialsAsync(CancellationToken cancellationToken = default)
        => LoadAsync<SsaCredentials>(null, SsaFile, "SSA", cancellationToken);

    public Task<SsaCredentials?> LoadSsaCredentialsAsync(Guid companyId, CancellationToken cancellationToken = default)
        => LoadAsync<SsaCredentials>(companyId, SsaFile, "SSA", cancellationToken);

    public Task SaveSsaCredentialsAsync(SsaCredentials credentials, CancellationToken cancellationToken = default)
        => SaveAsync(null, SsaFile, "SSA", credentials, cancellationToken);

    public Task SaveSsaCredentialsAsync(Guid companyId, SsaCredentials credentials, CancellationToken cancellationToken = default)
        => SaveAsync(companyId, SsaFile, "SSA", credentials, cancellationToken);

    public Task<NcDorCredentials?> LoadNcDorCredentialsAsync(CancellationToken cancellationToken = default)
        => LoadAsync<NcDorCredentials>(null, NcDorFile, "NC", cancellationToken);

    public Task<NcDorCredentials?> LoadNcDorCredentialsAsync(Guid companyId, CancellationToken cancellationToken = default)
        => LoadAsync<NcDorCredentials>(companyId, NcDorFile, "NC", cancellationToken);

    public Task SaveNcDorCredentialsAsync(NcDorCredentials credentials, CancellationToken cancellationToken = default)
        => SaveAsync(null, NcDorFile, "NC", credentials, cancellationToken);

    public Task SaveNcDorCredentialsAsync(Guid companyId, NcDorCredentials credentials, CancellationToken cancellationToken = default)
        => SaveAsync(companyId, NcDorFile, "NC", credentials, cancellationToken);

    public Task<ProviderPlatformCredentials?> LoadProviderPlatformCredentialsAsync(CancellationToken cancellationToken = default)
        => LoadAsync<ProviderPlatformCredentials>(null, ProviderFile, "ProviderPlatform", cancellationToken);

    public Task<ProviderPlatformCredentials?> LoadProviderPlatformCredentialsAsync(Guid companyId, CancellationToken cancellationToken = default)
        => LoadAsync<ProviderPlatformCredentials>(companyId, ProviderFile, "ProviderPlatform", cancellationToken);

    public Task SaveProviderPlatformCredentialsAsync(Guid companyId, ProviderPlatformCredentials credentials, CancellationToken cancellationToken = default)
        => SaveAsync(companyId, ProviderFile, "ProviderPlatform", credentials, cancellationToken);

    /// <summary>
    /// Deletes the IRS, SSA and NC credential files of one scope (the company, or the workspace
    /// when no company is given) and returns how many files were removed.
    /// </summary>
    public async Task<int> DeleteEFileCredentialsAsync(Guid? companyId, CancellationToken cancellationToken = default)
    {
        // A null company id deletes the workspace files, not every scope.
        var deleted = await DeleteFilesAsync(new[] { GetScopeDirectory(companyId) }, cancellationToken);
        await _complianceLogger.LogCredentialAccessAsync("EFile", "Delete", true, $"Scope={ScopeName(companyId)};Files={deleted}", cancellationToken);
        return deleted;
    }

    /// <summary>
    /// Deletes the IRS, SSA and NC credential files of every scope, so the device keeps no e-file
    /// credentials; provider platform credentials stay.
    /// </summary>
    public async Task<int> DeleteAllEFileCredentialsAsync(CancellationToken cancellationToken = default)
    {
        // Every subfolder counts as a scope. A missing vault directory deletes nothing, and the
        // log still records Files=0.
        var scopes = Directory.Exists(VaultDirectory)
            ? Directory.GetDirectories(VaultDirectory)
            : Array.Empty<string>();
        var deleted = await DeleteFilesAsync(scopes, cancellationToken);
        await _complianceLogger.LogCredentialAccessAsync("EFile", "DeleteAll", true, $"Files={deleted}", cancellationToken);
        return deleted;
    }

    /// <summary>Encrypts one secret for storage inside a credential group; blank input gives an empty string.</summary>
    public string EncryptSecret(string? plainText)
    {
        // Whitespace-only plaintext is still encrypted, but DecryptSecret turns whitespace-only
        // input into an empty string.
        if (string.IsNullOrEmpty(plainText))
            return string.Empty;

        return Convert.ToBase64String(SecretProtector.Protect(Encoding.UTF8.GetBytes(plainText), Entropy));
    }

    /// <summary>Reverses <see cref="EncryptSecret"/>; blank or unreadable input gives an empty string.</summary>
    public string DecryptSecret(string? encrypted)
    {
        if (string.IsNullOrWhiteSpace(encrypted))
            return string.Empty;

        try
        {
            // Bad base64, a wrong key or mismatched entropy all give an empty string, so callers
            // cannot tell a missing secret from a damaged one.
            return Encoding.UTF8.GetString(SecretProtector.Unprotect(Convert.FromBase64String(encrypted), Entropy));
        }
        catch (Exception ex) when (ex is FormatException or System.Security.Cryptography.CryptographicException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// A missing file returns null without logging. JSON, crypto and IO failures are logged and
    /// also return null. Any other exception escapes. A file holding JSON null also gives null.
    /// </summary>
    private async Task<T?> LoadAsync<T>(Guid? companyId, string fileName, string provider, CancellationToken cancellationToken)
        where T : class
    {
        var path = Path.Combine(GetScopeDirectory(companyId), fileName);
        // WaitAsync sits outside the try, so a cancellation while waiting never releases a gate
        // that was not taken.
        await IoGate.WaitAsync(cancellationToken);
        try
        {
            if (!File.Exists(path))
                return null;

            var protectedBytes = await File.ReadAllBytesAsync(path, cancellationToken);
            var json = SecretProtector.Unprotect(protectedBytes, Entropy);
            return JsonSerializer.Deserialize<T>(json);
        }
        catch (Exception ex) when (ex is JsonException or System.Security.Cryptography.CryptographicException or IOException)
        {
            await _complianceLogger.LogCredentialAccessAsync(provider, "Load", false, $"Scope={ScopeName(companyId)};{ex.Message}", cancellationToken);
            return null;
        }
        finally
        {
            IoGate.Release();
        }
    }

    /// <summary>
    /// The whole file is replaced. The success log is written only after the write finishes and the
    /// gate is released. A failed write throws and logs nothing.
    /// </summary>
    private async Task SaveAsync<T>(Guid? companyId, string fileName, string provider, T credentials, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(credentials);
        var dir = GetScopeDirectory(companyId);
        await IoGate.WaitAsync(cancellationToken);
        try
        {
            // The scope folder is created on the first save.
            Directory.CreateDirectory(dir);
            var json = JsonSerializer.SerializeToUtf8Bytes(credentials);
            await File.WriteAllBytesAsync(Path.Combine(dir, fileName), SecretProtector.Protect(json, Entropy), cancellationToken);
        }
        finally
        {
            IoGate.Release();
        }

        await _complianceLogger.LogCredentialAccessAsync(provider, "Save", true, $"Scope={ScopeName(companyId)}", cancellationToken);
    }

    /// <summary>
    /// If File.Delete throws, the exception escapes, the count so far is lost, and the caller
    /// writes no log entry.
    /// </summary>
    private static async Task<int> DeleteFilesAsync(IEnumerable<string> scopeDirectories, CancellationToken cancellationToken)
    {
        var deleted = 0;
        await IoGate.WaitAsync(cancellationToken);
        try
        {
            foreach (var dir in scopeDirectories)
            {
                foreach (var name in EFileCredentialFiles)
                {
                    var path = Path.Combine(dir, name);
                    if (!File.Exists(path))
                        continue;
                    File.Delete(path);
                    deleted++;
                }
            }
        }
        finally
        {
            IoGate.Release();
        }

        return deleted;
    }

    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens. It cannot equal "workspace", so a
    /// company scope never shares the workspace folder.
    /// </summary>
    private static string ScopeName(Guid? companyId) => companyId?.ToString("N") ?? WorkspaceScope;

    private static string GetScopeDirectory(Guid? companyId) => Path.Combine(VaultDirectory, ScopeName(companyId));
}
