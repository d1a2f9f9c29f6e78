using System.Text.Json;
using zendeDex.Models;
using zendeDex.Services.Security;

namespace zendeDex.Services;

/// <summary>
/// Keeps <see cref="AppSettings"/> in Documents/zendeDex/settings.json. Tokens, passcode hashes and
/// API keys never land in that file: they are split off into the local secrets store on save and put
/// back on load.
/// </summary>
public sealed class SettingsService : ISettingsService
{
    private const string SettingsFileName = "settings.json";
    /// <summary>
    /// One gate covers both load and save. LoadAsync calls WriteAsync directly because it already
    /// holds the non-reentrant gate, and calling SaveAsync would wait forever.
    /// </summary>
    private static readonly SemaphoreSlim Gate = new(1, 1);
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public static string GetDataFolderPath()
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex");
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static string GetSettingsFilePath() => Path.Combine(GetDataFolderPath(), SettingsFileName);

    public async Task<AppSettings> LoadAsync(CancellationToken cancellationToken = default)
    {
        await Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var settings = await ReadFileAsync(cancellationToken).ConfigureAwait(false);
            var secrets = await LocalUserSecretsStore.LoadAsync(cancellationToken).ConfigureAwait(false);
            if (secrets is not null)
            {
                LocalUserSecretsStore.ApplyTo(settings, secrets);
            }
            else if (LocalUserSecretsStore.HasLegacyPlaintextSecrets(settings))
            {
                // Secrets written in plain text by an older build move to the protected store.
                await WriteAsync(settings, cancellationToken).ConfigureAwait(false);
            }

            return settings;
        }
        finally
        {
            Gate.Release();
        }
    }

    public async Task SaveAsync(AppSettings settings, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(settings);
        await Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await WriteAsync(settings, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            Gate.Release();
        }
    }

    private static async Task<AppSettings> ReadFileAsync(CancellationToken cancellationToken)
    {
        var path = GetSettingsFilePath();
        if (!File.Exists(path))
            return new AppSettings();

        var json = await File.ReadAllTextAsync(path, cancellationToken).ConfigureAwait(false);
        // An empty file or JSON null gives defaults. Malformed JSON throws out of LoadAsync.
        if (string.IsNullOrWhiteSpace(json))
            return new AppSettings();

        return JsonSerializer.Deserialize<AppSettings>(json, JsonOptions) ?? new AppSettings();
    }

    private static async Task WriteAsync(AppSettings settings, CancellationToken cancellationToken)
    {
        // Secrets are stored before settings.json is rewritten, so a failed file write still
        // leaves them in the secrets store.
        await LocalUserSecretsStore.SaveAsync(LocalUserSecretsStore.ExtractFrom(settings), cancellationToken).ConfigureAwait(false);

        // The caller keeps its secrets in memory; only the written copy is cleared.
        var copy = JsonSerializer.Deserialize<AppSettings>(JsonSerializer.Serialize(settings, JsonOptions), JsonOptions)!;
        LocalUserSecretsStore.ClearFromPublicSurface(copy);

        var path = GetSettingsFilePath();
        // The file is written to a temp path and moved over, so an interrupted write leaves the
        // previous settings.json whole rather than truncated.
        var temp = path + ".tmp";
        await File.WriteAllTextAsync(temp, JsonSerializer.Serialize(copy, JsonOptions), cancellationToken).ConfigureAwait(false);
        File.Move(temp, path, overwrite: true);
    }
}
