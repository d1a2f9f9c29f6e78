/*
 * Backs a vendor-management window for one company: it lists that company's vendors, adds new
 * ones, saves edits in bulk and deletes the selected vendor through the ledger service. After each
 * write it calls the onSaved callback and sets a status message. Add and delete also reload the
 * list from the service afterwards. Loading starts as soon as the object is constructed, and the
 * constructor does not wait for it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using zendeDex.Models.Expenses;
using zendeDex.Services.Expenses;

namespace zendeDex.ViewModels.Expenses;

public sealed class VendorManagerViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly ExpenseLedgerService _ledgerService;
    private readonly Action _close;
    private readonly Action _onSaved;
    private ExpenseVendor? _selectedVendor;
    private string _newVendorName = string.Empty;
    /// <summary>
    /// Default values for the add form. AddAsync falls back to these same literals when a field is
    /// blank.
    /// </summary>
    private string _newDefaultCategory = "General";
    private string _newDefaultPaymentMethod = "Card";
    private string _statusMessage = "Ready";

    public VendorManagerViewModel(Guid companyId, ExpenseLedgerService ledgerService, Action onSaved, Action close)
    {
        _companyId = companyId;
        _ledgerService = ledgerService;
        _onSaved = onSaved;
        _close = close;

        Vendors = [];

        RefreshCommand = new AsyncRelayCommand(LoadAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        SaveAllCommand = new AsyncRelayCommand(SaveAllAsync);
        DeleteSelectedCommand = new AsyncRelayCommand(DeleteSelectedAsync);
        CloseCommand = new RelayCommand(() => _close());

        // The task is discarded, so the constructor returns before any vendors arrive. LoadAsync
        // catches its own errors and reports them in StatusMessage.
        _ = LoadAsync();
    }

    public ObservableCollection<ExpenseVendor> Vendors { get; }
    public ICommand RefreshCommand { get; }
    public ICommand AddCommand { get; }
    public ICommand SaveAllCommand { get; }
    public ICommand DeleteSelectedCommand { get; }
    public ICommand CloseCommand { get; }

    public string NewVendorName
    {
        get => _newVendorName;
        set => SetProperty(ref _newVendorName, value);
    }

    public string NewDefaultCategory
    {
        get => _newDefaultCategory;
        set => SetProperty(ref _newDefaultCategory, value);
    }

    public string NewDefaultPaymentMethod
    {
        get => _newDefaultPaymentMethod;
        set => SetProperty(ref _newDefaultPaymentMethod, value);
    }

    public ExpenseVendor? SelectedVendor
    {
        get => _selectedVendor;
        set => SetProperty(ref _selectedVendor, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    private async Task LoadAsync()
    {
        try
        {
            // The list is emptied before the fetch, so if the fetch fails it stays empty and only
            // the status message explains why.
            Vendors.Clear();
            var rows = await _ledgerService.GetVendorsAsync(_companyId).ConfigureAwait(true);
            foreach (var row in rows)
            {
                Vendors.Add(row);
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not load vendors: " + ex.Message;
        }
    }

    private async Task AddAsync()
    {
        // A blank or whitespace-only name adds nothing and leaves the status unchanged.
        if (string.IsNullOrWhiteSpace(NewVendorName))
        {
            return;
        }

        // Fields are trimmed. A blank category or payment method falls back to General or Card, so
        // a category made only of spaces is stored as General.
        await _ledgerService.UpsertVendorAsync(_companyId, new ExpenseVendor
        {
            Name = NewVendorName.Trim(),
            DefaultCategory = string.IsNullOrWhiteSpace(NewDefaultCategory) ? "General" : NewDefaultCategory.Trim(),
            DefaultPaymentMethod = string.IsNullOrWhiteSpace(NewDefaultPaymentMethod) ? "Card" : NewDefaultPaymentMethod.Trim()
        }).ConfigureAwait(true);

        // Only the name is reset, so the category and payment method carry over to the next entry.
        NewVendorName = string.Empty;
        await LoadAsync().ConfigureAwait(true);
        _onSaved();
        StatusMessage = "Vendor added.";
    }

    private async Task SaveAllAsync()
    {
        // Each listed vendor with a non-blank name is upserted one at a time, in list order.
        // Blank-named rows are skipped without notice, and the list is not reloaded afterwards.
        foreach (var vendor in Vendors.Where(x => !string.IsNullOrWhiteSpace(x.Name)))
        {
            await _ledgerService.UpsertVendorAsync(_companyId, vendor).ConfigureAwait(true);
        }

        _onSaved();
        StatusMessage = "Vendors saved.";
    }

    private async Task DeleteSelectedAsync()
    {
        if (SelectedVendor is null)
        {
            return;
        }

        // Deletes by the selected vendor's Id, then reloads so the removed row drops out of
        // Vendors.
        await _ledgerService.DeleteVendorAsync(_companyId, SelectedVendor.Id).ConfigureAwait(true);
        await LoadAsync().ConfigureAwait(true);
        _onSaved();
        StatusMessage = "Vendor deleted.";
    }
}
