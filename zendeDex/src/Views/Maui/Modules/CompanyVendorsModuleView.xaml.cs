/*
 * Code-behind for a vendors module view that points both vendor collection views at the view
 * model's filtered vendor list and passes address-suggestion picks to the view model. On load and
 * on each binding-context change it unhooks earlier handlers, then subscribes to the new view
 * model's property changes and, if the filtered list raises change notifications, to that list.
 * Each relevant change reassigns both ItemsSource values.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using zendeDex.Ui;
using zendeDex.ViewModels.Vendors;

namespace zendeDex.Views.Maui.Modules;

public partial class CompanyVendorsModuleView : MacSafeContentView
{
    private CompanyVendorsHomeViewModel? _vm;
    private INotifyCollectionChanged? _collectionChanged;

    public CompanyVendorsModuleView()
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
        // Detaching first keeps the Loaded and binding-context paths from stacking duplicate
        // handlers on the same view model.
        DetachHandlers();
        _vm = BindingContext as CompanyVendorsHomeViewModel;
        if (_vm == null)
            return;

        _vm.PropertyChanged += OnViewModelPropertyChanged;
        // The collection subscription exists only when the list implements
        // INotifyCollectionChanged; otherwise only the listed property changes cause a rebind.
        if (_vm.FilteredVendors is INotifyCollectionChanged cc)
        {
            _collectionChanged = cc;
            _collectionChanged.CollectionChanged += OnFilteredVendorsChanged;
        }

        BindVendorCollections(_vm);
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (_vm == null)
            return;

        if (e.PropertyName is nameof(CompanyVendorsHomeViewModel.ShowVendorCardBrowser)
            or nameof(CompanyVendorsHomeViewModel.ShowVendorListGrid)
            or nameof(CompanyVendorsHomeViewModel.ShowVendorBrowseEmpty)
            or nameof(CompanyVendorsHomeViewModel.SearchText)
            or nameof(CompanyVendorsHomeViewModel.SelectedViewMode))
        {
            BindVendorCollections(_vm);
        }
    }

    private void OnFilteredVendorsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (_vm != null)
            BindVendorCollections(_vm);
    }

    private void BindVendorCollections(CompanyVendorsHomeViewModel vm)
    {
        IEnumerable? filtered = vm.FilteredVendors;
        // A null filtered list becomes an empty array, so both views get a non-null, empty source.
        var vendors = filtered ?? Array.Empty<object>();
        VendorCardCollection.ItemsSource = vendors;
        VendorListCollection.ItemsSource = vendors;
    }

    private void OnNewAddressSuggestionSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (_vm is null)
            return;

        if (e.CurrentSelection.FirstOrDefault() is not string suggestion)
            return;

        _vm.ApplyNewAddressSuggestion(suggestion);
        // Clearing the selection lets the same suggestion be picked again; any resulting selection
        // event carries no string item and returns early.
        NewAddressSuggestionsCollection.SelectedItem = null;
    }

    private void OnEditAddressSuggestionSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (_vm is null)
            return;

        if (e.CurrentSelection.FirstOrDefault() is not string suggestion)
            return;

        _vm.ApplyEditAddressSuggestion(suggestion);
        EditAddressSuggestionsCollection.SelectedItem = null;
    }

    private void DetachHandlers()
    {
        if (_vm != null)
            _vm.PropertyChanged -= OnViewModelPropertyChanged;
        if (_collectionChanged != null)
            _collectionChanged.CollectionChanged -= OnFilteredVendorsChanged;

        // _vm is left as is because HookViewModel overwrites it right after this call.
        _collectionChanged = null;
    }
}
