/*
 * Keeps an editable list of one company's customers in sync with the service. The constructor
 * starts a load without waiting for it. Adding, deleting and refreshing each write first and then
 * reload the whole list, so the collection always reflects the service rather than local edits.
 * Save-all pushes the in-place edits of every listed row and then closes the dialog with true. The
 * close command closes it with false.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models.AR;
using zendeDex.Services.AR;

namespace zendeDex.ViewModels.AR;

/// <summary>
/// Customer list editor for the AR module. All writes go through
/// <see cref="ARAggregationService"/>.
/// </summary>
public sealed class CustomerManagerViewModel : ViewModelBase
{
    /// <summary>
    /// Fixed for the life of the view model; every service call is scoped to this company.
    /// </summary>
    private readonly Guid _companyId;
    private readonly ARAggregationService _service;
    /// <summary>
    /// Callback that ends the dialog; the flag tells the host whether changes were saved.
    /// </summary>
    private readonly Action<bool> _close;

    private ARCustomer? _selectedCustomer;
    private string _statusMessage = "Manage customers";
    private string _newName = string.Empty;
    private string _newEmail = string.Empty;
    private string _newPhone = string.Empty;
    private string _newAddress = string.Empty;
    /// <summary>
    /// Form defaults for a new customer; AddAsync also falls back to these same values when a field
    /// is left blank.
    /// </summary>
    private string _newPaymentTerms = "Net 30";
    private string _newCategory = "Service";
    private string _newStore = "Main";

    public CustomerManagerViewModel(Guid companyId, ARAggregationService service, Action<bool> close)
    {
        _companyId = companyId;
        _service = service;
        _close = close;
        Customers = new ObservableCollection<ARCustomer>();
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        SaveAllCommand = new AsyncRelayCommand(SaveAllAsync);
        DeleteSelectedCommand = new AsyncRelayCommand(DeleteSelectedAsync);
        CloseCommand = new RelayCommand(() => _close(false));
        // The constructor returns before customers arrive; the list fills when this task completes
        // on the UI context.
        _ = RefreshAsync();
    }

    public ObservableCollection<ARCustomer> Customers { get; }
    public ARCustomer? SelectedCustomer { get => _selectedCustomer; set => SetProperty(ref _selectedCustomer, value); }
    public string NewName { get => _newName; set => SetProperty(ref _newName, value); }
    public string NewEmail { get => _newEmail; set => SetProperty(ref _newEmail, value); }
    public string NewPhone { get => _newPhone; set => SetProperty(ref _newPhone, value); }
    public string NewAddress { get => _newAddress; set => SetProperty(ref _newAddress, value); }
    public string NewPaymentTerms { get => _newPaymentTerms; set => SetProperty(ref _newPaymentTerms, value); }
    public string NewCategory { get => _newCategory; set => SetProperty(ref _newCategory, value); }
    public string NewStore { get => _newStore; set => SetProperty(ref _newStore, value); }
    public string StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }

    public ICommand RefreshCommand { get; }
    public ICommand AddCommand { get; }
    public ICommand SaveAllCommand { get; }
    public ICommand DeleteSelectedCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task RefreshAsync()
    {
        // ConfigureAwait(true) resumes on the captured UI context, which is needed because
        // Customers is bound and modified right after.
        var list = await _service.GetCustomersAsync(_companyId).ConfigureAwait(true);
        // The list is replaced wholesale, so any unsaved in-place edits to rows are discarded by a
        // reload.
        Customers.Clear();
        foreach (var c in list) Customers.Add(c);
        StatusMessage = $"Loaded {Customers.Count} customers.";
    }

    private async Task AddAsync()
    {
        if (string.IsNullOrWhiteSpace(NewName))
        {
            StatusMessage = "Customer name is required.";
            return;
        }

        // Text fields are trimmed, and blank terms, category or store fall back to their defaults,
        // e.g. a terms value of "   " becomes "Net 30".
        ARCustomer row = new()
        {
            Name = NewName.Trim(),
            Email = NewEmail.Trim(),
            Phone = NewPhone.Trim(),
            Address = NewAddress.Trim(),
            DefaultPaymentTerms = string.IsNullOrWhiteSpace(NewPaymentTerms) ? "Net 30" : NewPaymentTerms.Trim(),
            DefaultCategory = string.IsNullOrWhiteSpace(NewCategory) ? "Service" : NewCategory.Trim(),
            StoreLocation = string.IsNullOrWhiteSpace(NewStore) ? "Main" : NewStore.Trim()
        };

        await _service.UpsertCustomerAsync(_companyId, row).ConfigureAwait(true);
        // Only the identity fields are cleared; terms, category and store keep their values for
        // the next entry.
        NewName = string.Empty;
        NewEmail = string.Empty;
        NewPhone = string.Empty;
        NewAddress = string.Empty;
        // RefreshAsync sets its own "Loaded" message, so the added message is written afterwards
        // to replace it.
        await RefreshAsync().ConfigureAwait(true);
        StatusMessage = "Customer added.";
    }

    private async Task SaveAllAsync()
    {
        foreach (var c in Customers)
        {
            // Rows whose name was blanked in the grid are skipped rather than saved; they stay in
            // the service unchanged.
            if (string.IsNullOrWhiteSpace(c.Name)) continue;
            await _service.UpsertCustomerAsync(_companyId, c).ConfigureAwait(true);
        }

        StatusMessage = "Customer updates saved.";
        // The dialog closes with true even if no row was saved.
        _close(true);
    }

    private async Task DeleteSelectedAsync()
    {
        if (SelectedCustomer == null)
        {
            StatusMessage = "Select a customer to delete.";
            return;
        }

        // After deletion the reload rebuilds the collection from the service, so the removed row
        // disappears from the list.
        await _service.DeleteCustomerAsync(_companyId, SelectedCustomer.Id).ConfigureAwait(true);
        await RefreshAsync().ConfigureAwait(true);
        StatusMessage = "Customer deleted.";
    }
}
