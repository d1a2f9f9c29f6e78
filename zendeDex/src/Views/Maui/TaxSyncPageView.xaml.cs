/*
 * Keeps the state-source list in step with a TaxSyncViewModel: on load or binding-context change
 * it moves its change handler to the current view model and rebuilds the list, then rebuilds again
 * whenever the filter flag or the rows are replaced.
 */
using zendeDex.Ui;
using zendeDex.ViewModels.Settings;
using System.ComponentModel;

namespace zendeDex.Views.Maui;

public partial class TaxSyncPageView : MacSafeContentView
{
    private TaxSyncViewModel? _vm;

    public TaxSyncPageView()
    {
        InitializeComponent();
        Loaded += (_, _) => HookViewModel();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        HookViewModel();
    }

    private void HookViewModel()
    {
        // Loaded and binding changes can both hook the same view model, so detaching first stops
        // the handler being attached twice.
        if (_vm != null)
            _vm.PropertyChanged -= OnViewModelPropertyChanged;

        _vm = BindingContext as TaxSyncViewModel;
        if (_vm == null) return;

        _vm.PropertyChanged += OnViewModelPropertyChanged;
        RefreshStateSourceRows();
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(TaxSyncViewModel.ShowMissingStateSourcesOnly)
            || e.PropertyName == nameof(TaxSyncViewModel.StateSourceRows))
        {
            RefreshStateSourceRows();
        }
    }

    private void RefreshStateSourceRows()
    {
        if (_vm == null) return;
        // ToList gives a snapshot, so rows added later only show after a StateSourceRows change
        // notification; the filter matches "Bundle missing" ignoring case.
        StateSourceCollectionView.ItemsSource = _vm.ShowMissingStateSourcesOnly
            ? _vm.StateSourceRows.Where(r => string.Equals(r.BundleStatus, "Bundle missing", StringComparison.OrdinalIgnoreCase)).ToList()
            : _vm.StateSourceRows.ToList();
    }
}
