/*
 * Drives a two-tab backup/restore view whose selected tab and restore-panel visibility are
 * bindable properties. When the binding context becomes a BackupRestoreHubViewModel, both are
 * seeded from it, and each tab click then sets them locally and writes the tab index back to the
 * view model.
 */
using zendeDex.ViewModels.Backup;

namespace zendeDex.Views.Maui.Modules.Modals.Recovery;

public partial class BackupRestoreHubModuleView : zendeDex.Ui.MacSafeContentView
{
    public BackupRestoreHubModuleView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Index 0 is the backup tab and 1 the restore tab, matching the click handlers.
    /// </summary>
    public static readonly BindableProperty SelectedTabIndexProperty =
        BindableProperty.Create(
            nameof(SelectedTabIndex), typeof(int), typeof(BackupRestoreHubModuleView), 0,
            BindingMode.OneWay);

    public int SelectedTabIndex
    {
        get => (int)GetValue(SelectedTabIndexProperty);
        set => SetValue(SelectedTabIndexProperty, value);
    }

    public static readonly BindableProperty ShowRestorePanelProperty =
        BindableProperty.Create(
            nameof(ShowRestorePanel), typeof(bool), typeof(BackupRestoreHubModuleView), true,
            BindingMode.OneWay);

    public bool ShowRestorePanel
    {
        get => (bool)GetValue(ShowRestorePanelProperty);
        set => SetValue(ShowRestorePanelProperty, value);
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        if (BindingContext is BackupRestoreHubViewModel vm)
        {
            SelectedTabIndex = vm.SelectedTabIndex;
            // With ShowStandaloneRestoreOnly false and index 0 the panel is hidden; either flag
            // true or index 1 shows it.
            ShowRestorePanel = vm.ShowStandaloneRestoreOnly || SelectedTabIndex == 1;
        }
    }

    void OnBackupTabClicked(object? sender, EventArgs e)
    {
        SelectedTabIndex = 0;
        if (BindingContext is BackupRestoreHubViewModel vm)
            vm.SelectedTabIndex = 0;
        // This hides the panel even when ShowStandaloneRestoreOnly is set, unlike the
        // binding-context path.
        ShowRestorePanel = false;
    }

    void OnRestoreTabClicked(object? sender, EventArgs e)
    {
        SelectedTabIndex = 1;
        if (BindingContext is BackupRestoreHubViewModel vm)
            vm.SelectedTabIndex = 1;
        ShowRestorePanel = true;
    }
}
