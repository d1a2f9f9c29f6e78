/*
 * Holds small view models for report fields: a column checkbox that notifies its owner when its
 * selection changes, and an immutable named preset of columns.
 */
namespace zendeDex.ViewModels.Reports;

public sealed class ReportColumnOption : ViewModelBase
{
    private readonly Action _onChanged;
    private bool _isSelected;

    public ReportColumnOption(string name, bool isSelected, Action onChanged)
    {
        Name = name;
        _isSelected = isSelected;
        _onChanged = onChanged;
    }

    public string Name { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Reassigning the current value makes SetProperty return false and skips the callback,
            // so the owner hears only real changes.
            if (!SetProperty(ref _isSelected, value))
            {
                return;
            }

            _onChanged();
        }
    }
}

public sealed class ReportFieldPresetViewModel
{
    public ReportFieldPresetViewModel(string presetName, IReadOnlyList<string> selectedColumns, bool maskSensitiveData, bool isSystemPreset)
    {
        PresetName = presetName;
        // Copied with ToList, so later edits to the caller's list do not change the preset.
        SelectedColumns = selectedColumns.ToList();
        MaskSensitiveData = maskSensitiveData;
        IsSystemPreset = isSystemPreset;
    }
    public string PresetName { get; }
    public string DisplayName => IsSystemPreset ? $"{PresetName} (System)" : PresetName;
    public IReadOnlyList<string> SelectedColumns { get; }
    public bool MaskSensitiveData { get; }
    public bool IsSystemPreset { get; }
}
