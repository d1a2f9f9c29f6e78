/*
 * Compares two JSON payloads of a snapshot field by field for a dialog. On construction the view
 * model starts loading both payloads. It flattens each document into a map from path to scalar
 * text on a worker thread. It then fills Rows with one SnapshotDiffRow for each path whose values
 * differ. StatusMessage reports progress, the count of changed fields, or the failure.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows.Input;
using zendeDex.Models.Versioning;
using zendeDex.Services.Versioning;

namespace zendeDex.ViewModels.Versioning;

/// <summary>
/// Represents one differing path, with both sides already rendered as text; "(null)" marks a side
/// where the path is absent or holds JSON null.
/// </summary>
public sealed class SnapshotDiffRow
{
    public string Field { get; set; } = string.Empty;
    public string CurrentValue { get; set; } = string.Empty;
    public string SnapshotValue { get; set; } = string.Empty;
}

/// <summary>
/// Compares the decrypted snapshot payload with a payload built from current data (or, when given,
/// with a later snapshot's payload) and lists only the fields that differ.
/// </summary>
public sealed class SnapshotDiffViewModel : ViewModelBase
{
    private readonly ISnapshotService _snapshotService;
    private readonly Snapshot _snapshot;
    private readonly Snapshot? _against;
    private readonly Action _close;
    private string _statusMessage = string.Empty;

    public SnapshotDiffViewModel(ISnapshotService snapshotService, Snapshot snapshot, Action close, Snapshot? against = null)
    {
        _snapshotService = snapshotService;
        _snapshot = snapshot;
        _against = against;
        _close = close;
        Rows = [];
        CloseCommand = new RelayCommand(_close);
        // Loading starts without awaiting, so the dialog can appear before Rows is filled.
        _ = LoadAsync();
    }

    public ObservableCollection<SnapshotDiffRow> Rows { get; }
    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public ICommand CloseCommand { get; }

    private async Task LoadAsync()
    {
        try
        {
            StatusMessage = "Comparing snapshot to current data...";

            var snapshotJson = await _snapshotService.GetDecryptedPayloadJsonAsync(_snapshot);
            // With no second snapshot, the current side is rebuilt from live data for the same
            // snapshot.
            var currentJson = _against is null
                ? await _snapshotService.BuildCurrentPayloadJsonAsync(_snapshot)
                : await _snapshotService.GetDecryptedPayloadJsonAsync(_against);

            // Parsing and comparison run on the thread pool. ConfigureAwait(true) resumes on the
            // captured context, so the bound Rows collection is changed there.
            var diffRows = await Task.Run(() =>
            {
                var snapshotFlat = FlattenJson(snapshotJson);
                var currentFlat = FlattenJson(currentJson);

                // Keys come from both sides so that added and removed paths appear too, and a
                // missing key reads as null. For example, snapshot {"a":1} and current
                // {"a":2,"b":null} give one row, for $.a, because $.b is null on both sides.
                var allKeys = snapshotFlat.Keys.Union(currentFlat.Keys).OrderBy(x => x).ToList();
                var list = new List<SnapshotDiffRow>();
                foreach (var key in allKeys)
                {
                    snapshotFlat.TryGetValue(key, out var sValue);
                    currentFlat.TryGetValue(key, out var cValue);
                    if (!string.Equals(sValue, cValue, StringComparison.Ordinal))
                    {
                        list.Add(new SnapshotDiffRow
                        {
                            Field = key,
                            CurrentValue = cValue ?? "(null)",
                            SnapshotValue = sValue ?? "(null)"
                        });
                    }
                }
                return list;
            }).ConfigureAwait(true);

            Rows.Clear();
            foreach (var row in diffRows)
                Rows.Add(row);

            StatusMessage = Rows.Count == 0
                ? "No differences detected."
                : $"{Rows.Count} changed field(s) detected.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Compare failed: " + ex.Message;
        }
    }

    private static Dictionary<string, string?> FlattenJson(string json)
    {
        using var doc = JsonDocument.Parse(json);
        // Paths are looked up ignoring case; within one document, paths differing only in case
        // share one entry, and the last one visited wins.
        var result = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
        Traverse(doc.RootElement, "$", result);
        return result;
    }

    /// <summary>
    /// Builds paths from "$" for the root, ".Name" for properties and "[i]" for array items, for
    /// example $.Employees[0].Name; only scalars and empty arrays become entries.
    /// </summary>
    private static void Traverse(JsonElement element, string path, IDictionary<string, string?> output)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                foreach (var prop in element.EnumerateObject())
                    Traverse(prop.Value, path + "." + prop.Name, output);
                break;
            case JsonValueKind.Array:
                var index = 0;
                foreach (var item in element.EnumerateArray())
                    Traverse(item, $"{path}[{index++}]", output);

                // An empty array gets its own entry so that emptying or filling a list still shows
                // as a change; an empty object adds nothing.
                if (index == 0)
                    output[path] = "[]";
                break;
            case JsonValueKind.String:
                output[path] = element.GetString();
                break;
            case JsonValueKind.Number:
            case JsonValueKind.True:
            case JsonValueKind.False:
                // Numbers keep their JSON text, so 1 and 1.0 count as different values.
                output[path] = element.ToString();
                break;
            case JsonValueKind.Null:
            case JsonValueKind.Undefined:
                // JSON null stores a null value, which compares equal to an absent path.
                output[path] = null;
                break;
        }
    }
}
