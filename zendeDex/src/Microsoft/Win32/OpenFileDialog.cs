/*
 * Gives WPF-style code a file-open dialog. ShowDialog turns Filter into extension lists with
 * ParseFilter and passes them, with Title and InitialDirectory, to
 * MacNativeFileDialogs.PickOpenFile. A chosen path sets FileName and a one-item FileNames; a blank
 * result or any exception, which is logged, returns false.
 */
namespace Microsoft.Win32;

/// <summary>
/// Dialog mở file compat WPF cho mac Catalyst dùng NSOpenPanel native.
/// Luồng gọi giữ nguyên <c>new OpenFileDialog { Filter = ... }; ShowDialog(); dlg.FileName</c>.
/// </summary>
public sealed class OpenFileDialog
{
    public string Title { get; set; } = "Open";

    public string Filter { get; set; } = "All files (*.*)|*.*";

    public string FileName { get; set; } = string.Empty;

    public string[] FileNames { get; private set; } = System.Array.Empty<string>();

    public bool Multiselect { get; set; }

    public bool CheckFileExists { get; set; } = true;

    public string? InitialDirectory { get; set; }

    public bool? ShowDialog()
    {
        try
        {
            IReadOnlyList<(string Name, IReadOnlyList<string> Extensions)> types = ParseFilter(Filter);
            string? path = zendeDex.Services.Ui.MacNativeFileDialogs.PickOpenFile(Title, types, InitialDirectory);
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            FileName = path;
            FileNames = new[] { path };
            return true;
        }
        catch (System.Exception ex)
        {
            zendeDex.Services.Diagnostics.CrashLog.Write("OpenFileDialog.ShowDialog", ex);
            return false;
        }
    }

    /// <summary>
    /// Splits on '|' and keeps only parts that contain '*', then splits each on ';' and strips
    /// leading '*' and '.'. For example, "Data|*.json;*.csv" gives one entry ("Files", [json,
    /// csv]), and "*.*" becomes "*". Every entry is labelled "Files". An empty filter, or one with
    /// no usable part, returns a single ("All files", ["*"]) entry.
    /// </summary>
    internal static IReadOnlyList<(string Name, IReadOnlyList<string> Extensions)> ParseFilter(string filter)
    {
        List<(string Name, IReadOnlyList<string> Extensions)> results = new();
        string[] parts = filter.Split('|', System.StringSplitOptions.RemoveEmptyEntries);
        foreach (string part in parts)
        {
            if (!part.Contains('*'))
            {
                continue;
            }

            List<string> exts = part
                .Split(';', System.StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.TrimStart('*').TrimStart('.'))
                .Where(p => p.Length > 0)
                .ToList();
            if (exts.Count > 0)
            {
                results.Add(("Files", exts));
            }
        }

        if (results.Count == 0)
        {
            return new[] { ("All files", (IReadOnlyList<string>)new[] { "*" }) };
        }

        return results;
    }
}
