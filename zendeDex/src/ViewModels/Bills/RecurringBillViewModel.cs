/*
 * Manages a company's recurring bills as a list loaded from the ledger service plus a form whose
 * fields describe a new entry. Add validates the form, upserts a new entry built from it and
 * reloads; save-all upserts each listed row in turn; delete removes the selected row and reloads.
 * Each successful change calls the saved callback before setting the status message. Construction
 * starts an unawaited load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using zendeDex.Models.Bills;
using zendeDex.Services.Bills;
using zendeDex.ViewModels;

namespace zendeDex.ViewModels.Bills;

public sealed class RecurringBillViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly BillLedgerService _ledgerService;
    private readonly Action _onSaved;
    private readonly Action _close;

    private string _vendor = string.Empty;
    private string _category = "General";
    private string _description = string.Empty;
    private decimal _amount;
    private string _paymentTerms = "Net 30";
    private string _storeLocation = "Main";
    private RecurringFrequency _frequency = RecurringFrequency.Monthly;
    private DateTime _nextDueDate = DateTime.Today;
    private string _statusMessage = "Ready";
    private RecurringBillEntry? _selectedItem;

    public RecurringBillViewModel(Guid companyId, BillLedgerService ledgerService, Action onSaved, Action close)
    {
        _companyId = companyId;
        _ledgerService = ledgerService;
        _onSaved = onSaved;
        _close = close;

        Items = new ObservableCollection<RecurringBillEntry>();
        // Lists every frequency value for binding; the array returned by Enum.GetValues serves as
        // the read-only list.
        Frequencies = Enum.GetValues<RecurringFrequency>();

        AddCommand = new AsyncRelayCommand(AddAsync);
        SaveAllCommand = new AsyncRelayCommand(SaveAllAsync);
        DeleteSelectedCommand = new AsyncRelayCommand(DeleteSelectedAsync);
        RefreshCommand = new AsyncRelayCommand(LoadAsync);
        CloseCommand = new RelayCommand(() => _close());

        _ = LoadAsync();
    }

    public ObservableCollection<RecurringBillEntry> Items { get; }

    public IReadOnlyList<RecurringFrequency> Frequencies { get; }

    public System.Windows.Input.ICommand AddCommand { get; }

    public System.Windows.Input.ICommand SaveAllCommand { get; }

    public System.Windows.Input.ICommand DeleteSelectedCommand { get; }

    public System.Windows.Input.ICommand RefreshCommand { get; }

    public System.Windows.Input.ICommand CloseCommand { get; }

    public string Vendor { get => _vendor; set => SetProperty(ref _vendor, value); }
    public string Category { get => _category; set => SetProperty(ref _category, value); }
    public string Description { get => _description; set => SetProperty(ref _description, value); }
    public decimal Amount { get => _amount; set => SetProperty(ref _amount, value); }
    public string PaymentTerms { get => _paymentTerms; set => SetProperty(ref _paymentTerms, value); }
    public string StoreLocation { get => _storeLocation; set => SetProperty(ref _storeLocation, value); }
    public RecurringFrequency Frequency { get => _frequency; set => SetProperty(ref _frequency, value); }
    public DateTime NextDueDate { get => _nextDueDate; set => SetProperty(ref _nextDueDate, value); }
    public string StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }
    public RecurringBillEntry? SelectedItem { get => _selectedItem; set => SetProperty(ref _selectedItem, value); }

    private async Task LoadAsync()
    {
        try
        {
            // Cleared before the fetch, so the list is empty while it runs and stays empty if it
            // fails.
            Items.Clear();
            foreach (var item in await _ledgerService.GetRecurringAsync(_companyId).ConfigureAwait(true))
            {
                Items.Add(item);
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not load recurring bills: " + ex.Message;
        }
    }

    private async Task AddAsync()
    {
        // Returns silently, without a status message, when the amount is zero or negative or the
        // vendor is blank.
        if (Amount <= 0m || string.IsNullOrWhiteSpace(Vendor))
        {
            return;
        }

        // Blank category, terms and store fall back to "General", "Net 30" and "Main", and the due
        // date is stored without its time part.
        await _ledgerService.UpsertRecurringAsync(
            _companyId,
            new RecurringBillEntry
            {
                Vendor = Vendor.Trim(),
                Category = string.IsNullOrWhiteSpace(Category) ? "General" : Category.Trim(),
                Description = Description ?? string.Empty,
                Amount = Amount,
                PaymentTerms = string.IsNullOrWhiteSpace(PaymentTerms) ? "Net 30" : PaymentTerms.Trim(),
                StoreLocation = string.IsNullOrWhiteSpace(StoreLocation) ? "Main" : StoreLocation.Trim(),
                Frequency = Frequency,
                NextDueDate = NextDueDate.Date
            }).ConfigureAwait(true);

        // The reload replaces Items with the stored list, while the form fields keep their values
        // for the next entry.
        await LoadAsync().ConfigureAwait(true);
        _onSaved();
        StatusMessage = "Recurring bill added.";
    }

    private async Task SaveAllAsync()
    {
        // Rows are upserted one at a time in list order; if one call throws, earlier rows stay
        // saved, later ones are skipped and the callback is not called.
        foreach (var row in Items)
        {
            await _ledgerService.UpsertRecurringAsync(_companyId, row).ConfigureAwait(true);
        }

        _onSaved();
        StatusMessage = "Recurring bills saved.";
    }

    private async Task DeleteSelectedAsync()
    {
        // Nothing happens when no row is selected.
        if (SelectedItem == null)
        {
            return;
        }

        // Deletion uses the selected entry's Id; the reload that follows rebuilds Items from the
        // stored list.
        await _ledgerService.DeleteRecurringAsync(_companyId, SelectedItem.Id).ConfigureAwait(true);
        await LoadAsync().ConfigureAwait(true);
        _onSaved();
        StatusMessage = "Recurring bill deleted.";
    }
}
