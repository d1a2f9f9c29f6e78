/*
 * Switches between two tabs through a two-way bindable index: the maintenance tab click sets it to
 * 0 and the backup tab click sets it to 1, so bound markup or a parent sees each change.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;
using zendeDex.Resources.Strings;
using zendeDex.Services.Maintenance;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Recovery;

public partial class DataMaintenanceModuleView : MacSafeContentView
{
    /// <summary>
    /// The default of 0 selects the maintenance tab until a click or binding changes it.
    /// </summary>
    public static readonly BindableProperty SelectedTabIndexProperty =
        BindableProperty.Create(
            nameof(SelectedTabIndex),
            typeof(int),
            typeof(DataMaintenanceModuleView),
            0,
            BindingMode.TwoWay);

    public int SelectedTabIndex
    {
        get => (int)GetValue(SelectedTabIndexProperty);
        set => SetValue(SelectedTabIndexProperty, value);
    }

    public DataMaintenanceModuleView()
    {
        InitializeComponent();
    }

    private void OnMaintenanceTabClicked(object? sender, EventArgs e)
    {
        SelectedTabIndex = 0;
    }

    private void OnBackupTabClicked(object? sender, EventArgs e)
    {
        SelectedTabIndex = 1;
    }
}
