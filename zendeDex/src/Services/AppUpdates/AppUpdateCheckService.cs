using System.Text.Json;

namespace zendeDex.Services.AppUpdates;

/// <summary>
/// Reads the sideload update manifest (JSON: version, downloadUrl, message) and compares its version
/// with this build. No manifest, an unreachable one or a timeout all count as up to date.
/// </summary>
public sealed class AppUpdateCheckService : IAppUpdateCheckService
{
    /// <summary>
    /// One static client is shared by every check.
    /// </summary>
    private static readonly HttpClient Http = new();

    public async Task<AppUpdateCheckResult> CheckForUpdatesAsync(
        string sideloadManifestUrl,
        string? sideloadProductId,
        TimeSpan timeout,
        CancellationToken cancellationToken = default)
    {
        var channel = AppDistributionInfo.ResolveKind().ToString();
        // A blank or relative manifest URL returns a not-updated result without making any
        // request.
        if (string.IsNullOrWhiteSpace(sideloadManifestUrl)
            || !Uri.TryCreate(sideloadManifestUrl.Trim(), UriKind.Absolute, out var manifestUri))
        {
            return new AppUpdateCheckResult { ChannelLabel = channel, StoreProductId = sideloadProductId };
        }

        try
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The timeout is added to the caller's token; a cancellation by the caller is caught
            // below too and reported as no update.
            cts.CancelAfter(timeout);
            var json = await Http.GetStringAsync(manifestUri, cts.Token).ConfigureAwait(false);
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            // A manifest with a missing, non-string or unparsable version counts as up to date.
            if (!Version.TryParse(Read(root, "version"), out var remote))
                return new AppUpdateCheckResult { ChannelLabel = channel, StoreProductId = sideloadProductId };

            // Only a strictly newer version is an update; equal or older versions are not.
            var hasUpdate = remote > AppDistributionInfo.CurrentAssemblyVersion;
            return new AppUpdateCheckResult
            {
                HasUpdate = hasUpdate,
                ChannelLabel = channel,
                DetailMessage = hasUpdate ? Read(root, "message") : null,
                StoreProductId = sideloadProductId,
                SideloadDownloadPageUrl = Read(root, "downloadUrl"),
                RemoteVersion = remote
            };
        }
        catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException or JsonException)
        {
            return new AppUpdateCheckResult { ChannelLabel = channel, StoreProductId = sideloadProductId };
        }
    }

    private static string? Read(JsonElement root, string name)
    {
        if (root.ValueKind != JsonValueKind.Object)
            return null;

        foreach (var property in root.EnumerateObject())
        {
            // Property names match ignoring case, the first matching string property wins, and
            // values of any other JSON type are ignored.
            if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase) && property.Value.ValueKind == JsonValueKind.String)
                return property.Value.GetString();
        }

        return null;
    }
}
