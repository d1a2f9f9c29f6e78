/*
 * Keeps four filter pickers in two-way sync with a multi-company compliance dashboard view model.
 * The view attaches to the view model when it loads and whenever its binding context changes, then
 * copies the current risk, overdue, alerts and sort values into the pickers. Later changes to
 * those four properties re-sync the pickers, and a user's picker choice writes the selected item's
 * Id back. A flag raised during syncing stops the code's own picker updates from echoing back into
 * the view model.
 */
using System.ComponentModel;
using Microsoft.Maui.Controls;
using zendeDex.ViewModels.Compliance;

namespace zendeDex.Views.Maui;

public partial class MultiCompanyComplianceDashboardPageView : Ui.MacSafeContentView
{
    private MultiCompanyComplianceDashboardViewModel? _vm;
    private bool _syncingPickers;

    public MultiCompanyComplianceDashboardPageView()
    {
        InitializeComponent();
        // Hooking here and again on binding-context change is harmless, because HookViewModel
        // unsubscribes first.
        Loaded += (_, _) => HookViewModel();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        HookViewModel();
    }

    private void HookViewModel()
    {
        // Detaching first stops an old view model from driving this view and keeps handlers from
        // stacking when the same instance is hooked twice.
        if (_vm is not null)
            _vm.PropertyChanged -= OnViewModelPropertyChanged;

        _vm = BindingContext as MultiCompanyComplianceDashboardViewModel;
        if (_vm is null)
            return;

        _vm.PropertyChanged += OnViewModelPropertyChanged;
        SyncFilterPickersFromViewModel();
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(MultiCompanyComplianceDashboardViewModel.SelectedRisk)
            or nameof(MultiCompanyComplianceDashboardViewModel.HasOverdueFilter)
            or nameof(MultiCompanyComplianceDashboardViewModel.HasAlertsFilter)
            or nameof(MultiCompanyComplianceDashboardViewModel.SortBy))
        {
            SyncFilterPickersFromViewModel();
        }
    }

    private void FilterPicker_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // Ignores selection changes raised while SyncFilterPickersFromViewModel assigns
        // SelectedItem, so synced values are not written back to the view model.
        if (_syncingPickers || _vm is null)
            return;

        if (sender == RiskPicker && RiskPicker.SelectedItem is Models.Compliance.ComplianceFilterListItem risk)
            _vm.SelectedRisk = risk.Id;
        else if (sender == OverduePicker && OverduePicker.SelectedItem is Models.Compliance.ComplianceFilterListItem overdue)
            _vm.HasOverdueFilter = overdue.Id;
        else if (sender == AlertsPicker && AlertsPicker.SelectedItem is Models.Compliance.ComplianceFilterListItem alerts)
            _vm.HasAlertsFilter = alerts.Id;
        else if (sender == SortPicker && SortPicker.SelectedItem is Models.Compliance.ComplianceFilterListItem sort)
            _vm.SortBy = sort.Id;
    }

    private void SyncFilterPickersFromViewModel()
    {
        if (_vm is null)
            return;

        _syncingPickers = true;
        try
        {
            RiskPicker.SelectedItem = FindFilterItem(_vm.RiskFilterOptions, _vm.SelectedRisk);
            OverduePicker.SelectedItem = FindFilterItem(_vm.BoolFilterOptions, _vm.HasOverdueFilter);
            AlertsPicker.SelectedItem = FindFilterItem(_vm.BoolFilterOptions, _vm.HasAlertsFilter);
            SortPicker.SelectedItem = FindFilterItem(_vm.SortFilterOptions, _vm.SortBy);
        }
        finally
        {
            // Cleared in finally so a throwing setter cannot leave every later user choice
            // ignored.
            _syncingPickers = false;
        }
    }

    /// <summary>
    /// Matches Id ignoring case, so "High" finds "high"; a null id matches only an option whose Id
    /// is null, and no match yields null.
    /// </summary>
    private static Models.Compliance.ComplianceFilterListItem? FindFilterItem(
        IEnumerable<Models.Compliance.ComplianceFilterListItem> options,
        string? id) =>
        options.FirstOrDefault(o => string.Equals(o.Id, id, StringComparison.OrdinalIgnoreCase));
}
