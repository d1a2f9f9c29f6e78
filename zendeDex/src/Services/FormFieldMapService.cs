using System.Text.Json;
using zendeDex.Models;

namespace zendeDex.Services;

/// <summary>
/// Keeps the user's overlay position overrides as one JSON file per form under the local app-data
/// folder (zendeDex/FormFieldMaps/&lt;form&gt;.json).
/// </summary>
public sealed class FormFieldMapService : IFormFieldMapService
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public static string MapsDirectory =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "zendeDex",
            "FormFieldMaps");

    public async Task<Dictionary<string, FormFieldPosition>> LoadAsync(string formName)
    {
        var path = GetMapPath(formName);
        if (!File.Exists(path))
            return new Dictionary<string, FormFieldPosition>();

        try
        {
            await using var stream = File.OpenRead(path);
            return await JsonSerializer.DeserializeAsync<Dictionary<string, FormFieldPosition>>(stream, JsonOptions).ConfigureAwait(false)
                ?? new Dictionary<string, FormFieldPosition>();
        }
        catch (JsonException)
        {
            // A damaged file counts as no overrides, so the form falls back to its default map.
            return new Dictionary<string, FormFieldPosition>();
        }
    }

    public async Task SaveAsync(string formName, Dictionary<string, FormFieldPosition> map)
    {
        ArgumentNullException.ThrowIfNull(map);
        Directory.CreateDirectory(MapsDirectory);
        await using var stream = File.Create(GetMapPath(formName));
        await JsonSerializer.SerializeAsync(stream, map, JsonOptions).ConfigureAwait(false);
    }

    private static string GetMapPath(string formName)
    {
        if (string.IsNullOrWhiteSpace(formName))
            throw new ArgumentException("Form name is required.", nameof(formName));

        return Path.Combine(MapsDirectory, ReportOutputPaths.SanitizeFileName(formName.Trim()) + ".json");
    }
}
