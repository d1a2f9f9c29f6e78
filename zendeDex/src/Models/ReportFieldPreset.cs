namespace zendeDex.Models;

/// <summary>A named set of report columns, saved in AppSettings and kept apart per report by ReportKey.</summary>
public class ReportFieldPreset
{
    public string ReportKey { get; set; } = string.Empty;
    public string PresetName { get; set; } = string.Empty;
    public List<string> SelectedColumns { get; set; } = new();
    public bool MaskSensitiveData { get; set; }
}
