/*
 * Code-behind that turns the picker's selected text into the view model's snapshot type filter.
 */
using Microsoft.Maui.Controls;
using zendeDex.Models.Versioning;
using zendeDex.Ui;
using zendeDex.ViewModels.Versioning;

namespace zendeDex.Views.Maui.Modules.Modals.Recovery;

public partial class SnapshotBrowserModuleView : MacSafeContentView
{
    public SnapshotBrowserModuleView()
    {
        InitializeComponent();
    }

    /// <summary>"All" is no type filter; the other entries are SnapshotType names.</summary>
    private void OnTypeFilterChanged(object? sender, EventArgs e)
    {
        // Does nothing unless both types match; a null selection or any text that is not an exact,
        // case-sensitive SnapshotType name clears the filter to null.
        if (BindingContext is SnapshotBrowserViewModel vm && sender is Picker picker)
            vm.SelectedTypeFilter = Enum.TryParse<SnapshotType>(picker.SelectedItem as string, out var type) ? type : null;
    }
}
