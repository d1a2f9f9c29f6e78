/*
 * Carries a preset's name, its column list and whether it is a system preset, for display.
 */
using System.Collections.Generic;
using System.Linq;

namespace zendeDex.ViewModels.Accounting;

public sealed class PayrollPresetItemViewModel
{
    public PayrollPresetItemViewModel(string presetName, IReadOnlyList<string> selectedColumns, bool isSystemPreset)
    {
        PresetName = presetName;
        // ToList copies the columns, so later edits to the caller's list leave this preset
        // unchanged.
        SelectedColumns = selectedColumns.ToList();
        IsSystemPreset = isSystemPreset;
    }

    public string PresetName { get; }

    public string DisplayName => IsSystemPreset ? $"{PresetName} (System)" : PresetName;

    public IReadOnlyList<string> SelectedColumns { get; }

    public bool IsSystemPreset { get; }
}
