namespace zendeDex.ViewModels.Reports;

/// <summary>
/// A picker entry on the NC-5 screen: the value the view model reads and the label the picker shows.
/// </summary>
public sealed record Nc5PickerOption<T>(T Value, string Label);
