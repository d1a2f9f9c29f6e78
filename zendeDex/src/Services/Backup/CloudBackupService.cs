/*
 * Uploads, lists and downloads backup files through an HTTP portal API, and only when the opt-in
 * cloud setting is on. Every public method first calls GetCloudConfigAsync, which reloads
 * settings, fills in fallbacks and throws InvalidOperationException if anything required is
 * missing. It then builds a new HttpClient that carries the credentials as request headers and
 * disposes it when the call ends. Uploads are multipart POSTs, lists read a JSON array of
 * BackupMetadata, and downloads copy the response body into a named file. Any non-success status
 * raises HttpRequestException through EnsureSuccessStatusCode.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using zendeDex.Models;
using zendeDex.Models.Backup;

namespace zendeDex.Services.Backup;

public sealed class CloudBackupService : ICloudBackupService
{
    private readonly ISettingsService _settingsService;

    public CloudBackupService(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    /// <summary>
    /// The file check runs before settings are read, so a missing file is reported as
    /// FileNotFoundException even when cloud backup is off.
    /// </summary>
    public async Task UploadAsync(Guid companyId, string filePath, BackupMetadata metadata, int retentionCount, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("Backup file does not exist.", filePath);
        }

        var (baseUrl, apiKey, password, username, storeId, userPasscode) = await GetCloudConfigAsync(cancellationToken);
        using var client = CreateClient(baseUrl, apiKey, password, username, storeId, userPasscode);
        await using FileStream stream = File.OpenRead(filePath);
        using var content = new MultipartFormDataContent();
        var streamContent = new StreamContent(stream);
        streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        // The backup goes in the "file" part under its own file name; the remaining parts are
        // plain text form fields.
        content.Add(streamContent, "file", Path.GetFileName(filePath));
        content.Add(new StringContent(companyId.ToString("D")), "companyId");
        content.Add(new StringContent(metadata.BackupId.ToString("D")), "backupId");
        content.Add(new StringContent(metadata.CreatedBy), "createdBy");
        // Null notes are sent as an empty field, whereas a blank company name leaves that field
        // out entirely.
        content.Add(new StringContent(metadata.Notes ?? string.Empty), "notes");
        content.Add(new StringContent(metadata.Version), "version");
        if (!string.IsNullOrWhiteSpace(metadata.CompanyName))
        {
            content.Add(new StringContent(metadata.CompanyName), "companyName");
        }
        content.Add(new StringContent(retentionCount.ToString()), "retentionCount");

        var response = await client.PostAsync("api/backup/upload", content, cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    public async Task<IReadOnlyList<BackupMetadata>> ListAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        var (baseUrl, apiKey, password, username, storeId, userPasscode) = await GetCloudConfigAsync(cancellationToken);
        using var client = CreateClient(baseUrl, apiKey, password, username, storeId, userPasscode);
        var response = await client.GetAsync($"api/backup/list?companyId={companyId:D}", cancellationToken);
        response.EnsureSuccessStatusCode();
        // A JSON null body gives an empty list rather than null.
        return (await response.Content.ReadFromJsonAsync<List<BackupMetadata>>(cancellationToken)) ?? new List<BackupMetadata>();
    }

    public async Task<string> DownloadAsync(Guid companyId, Guid backupId, string destinationDirectory, CancellationToken cancellationToken = default)
    {
        var (baseUrl, apiKey, password, username, storeId, userPasscode) = await GetCloudConfigAsync(cancellationToken);
        using var client = CreateClient(baseUrl, apiKey, password, username, storeId, userPasscode);
        var response = await client.GetAsync($"api/backup/download?companyId={companyId:D}&backupId={backupId:D}", cancellationToken);
        response.EnsureSuccessStatusCode();
        Directory.CreateDirectory(destinationDirectory);
        // The name depends only on the company and backup IDs, so downloading the same backup into
        // the same folder again overwrites the earlier file, since File.Create truncates.
        var fileName = $"cloud_backup_{companyId:N}_{backupId:N}.iqpbackup";
        var destinationPath = Path.Combine(destinationDirectory, fileName);
        await using FileStream fs = File.Create(destinationPath);
        await response.Content.CopyToAsync(fs, cancellationToken);
        return destinationPath;
    }

    /// <summary>
    /// The storeId argument must be non-blank, but the store ID resolved from settings takes
    /// precedence over it, and the chosen value is URL-escaped for the query string.
    /// </summary>
    public async Task<IReadOnlyList<BackupMetadata>> ListByStoreAsync(string storeId, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(storeId))
        {
            throw new ArgumentException("storeId is required.", nameof(storeId));
        }

        var (baseUrl, apiKey, password, username, userStoreId, userPasscode) = await GetCloudConfigAsync(cancellationToken);
        var effectiveStoreId = string.IsNullOrWhiteSpace(userStoreId) ? storeId.Trim() : userStoreId;
        using var client = CreateClient(baseUrl, apiKey, password, username, effectiveStoreId, userPasscode);
        var response = await client.GetAsync($"api/backup/list-by-store?storeId={Uri.EscapeDataString(effectiveStoreId)}", cancellationToken);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<List<BackupMetadata>>(cancellationToken)) ?? new List<BackupMetadata>();
    }

    public async Task<string> DownloadByStoreAsync(string storeId, Guid backupId, string destinationDirectory, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(storeId))
        {
            throw new ArgumentException("storeId is required.", nameof(storeId));
        }

        var (baseUrl, apiKey, password, username, userStoreId, userPasscode) = await GetCloudConfigAsync(cancellationToken);
        var effectiveStoreId = string.IsNullOrWhiteSpace(userStoreId) ? storeId.Trim() : userStoreId;
        using var client = CreateClient(baseUrl, apiKey, password, username, effectiveStoreId, userPasscode);
        var response = await client.GetAsync($"api/backup/download-by-store?storeId={Uri.EscapeDataString(effectiveStoreId)}&backupId={backupId:D}", cancellationToken);
        response.EnsureSuccessStatusCode();
        Directory.CreateDirectory(destinationDirectory);
        // Unlike DownloadAsync, this name carries only the backup ID, so backups from two stores
        // with the same ID would share one file name.
        var fileName = $"cloud_backup_store_{backupId:N}.iqpbackup";
        var destinationPath = Path.Combine(destinationDirectory, fileName);
        await using FileStream fs = File.Create(destinationPath);
        await response.Content.CopyToAsync(fs, cancellationToken);
        return destinationPath;
    }

    /// <summary>
    /// The checks run in order: the opt-in switch, then base URL and API key, then the scoped user
    /// fields, each failing with its own InvalidOperationException message.
    /// </summary>
    private async Task<(string BaseUrl, string ApiKey, string Password, string Username, string StoreId, string UserPasscode)> GetCloudConfigAsync(CancellationToken cancellationToken)
    {
        var settings = await _settingsService.LoadAsync(cancellationToken);
        if (!settings.OptInCloudBackupEnabled)
        {
            throw new InvalidOperationException("Optional server (cloud) backup is turned off. Enable it under Settings → Cloud Backup Setup to upload, list, or download backups from the server.");
        }
        var baseUrl = settings.PortalBackupApiBaseUrl;
        var apiKey = settings.PortalBackupApiKey;
        var password = settings.PortalBackupApiPassword;
        // Username falls back from the portal username to the onboarding account email, then to
        // the account full name. The store ID falls back from the portal store ID to the
        // onboarding one.
        var username = string.IsNullOrWhiteSpace(settings.PortalBackupUsername)
            ? (string.IsNullOrWhiteSpace(settings.Onboarding.AccountEmail)
                ? settings.Onboarding.AccountFullName
                : settings.Onboarding.AccountEmail)
            : settings.PortalBackupUsername;
        var storeId = string.IsNullOrWhiteSpace(settings.PortalBackupStoreId)
            ? settings.Onboarding.StoreId
            : settings.PortalBackupStoreId;
        var userPasscode = settings.PortalBackupUserPasscode;

        if (string.IsNullOrWhiteSpace(baseUrl) || string.IsNullOrWhiteSpace(apiKey))
        {
            throw new InvalidOperationException("Cloud backup is optional and currently not configured. Set Portal backup URL and API key in settings.");
        }
        if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(storeId) || string.IsNullOrWhiteSpace(userPasscode))
        {
            throw new InvalidOperationException("Cloud backup scoped access requires username, store ID, and user passcode in settings.");
        }

        // The base URL ends with exactly one slash so relative paths append to it. A base ending
        // in "/portal" would resolve "api/backup/upload" against its parent and drop "portal",
        // while "/portal/" keeps it. A null password becomes empty, and the username and store ID
        // are trimmed.
        return (baseUrl.TrimEnd('/') + "/", apiKey, password ?? string.Empty, username.Trim(), storeId.Trim(), userPasscode);
    }

    private static HttpClient CreateClient(string baseUrl, string apiKey, string password, string username, string storeId, string userPasscode)
    {
        // Each request, uploads included, is cut off after two minutes, and a base URL that is not
        // absolute makes the Uri constructor throw.
        var client = new HttpClient
        {
            BaseAddress = new Uri(baseUrl, UriKind.Absolute),
            Timeout = TimeSpan.FromMinutes(2)
        };
        client.DefaultRequestHeaders.Add("X-Backup-Api-Key", apiKey);
        // The password header is sent only when a password is set. The other four headers are
        // always present, and GetCloudConfigAsync has already checked their values are non-blank.
        if (!string.IsNullOrWhiteSpace(password))
        {
            client.DefaultRequestHeaders.Add("X-Backup-Password", password);
        }
        client.DefaultRequestHeaders.Add("X-Backup-Username", username);
        client.DefaultRequestHeaders.Add("X-Backup-StoreId", storeId);
        client.DefaultRequestHeaders.Add("X-Backup-UserPasscode", userPasscode);
        return client;
    }
}
