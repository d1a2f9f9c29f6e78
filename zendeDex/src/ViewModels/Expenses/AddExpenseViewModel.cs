/*
 * Collects the fields of one new expense for a company, fills the vendor and category pick lists
 * from ExpenseLedgerService, and writes the entry back through the same service. The constructor
 * wires the commands and starts LoadOptionsAsync without awaiting it, so the lists may still be
 * empty when the view first binds. SaveAsync checks the amount and replaces blank text fields with
 * defaults. Only after the service call succeeds does it run the OnSaved callback and then the
 * close callback. Service failures inside the try blocks become StatusMessage text built by
 * BuildDetailedErrorMessage.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Win32;
using zendeDex.Models.Expenses;
using zendeDex.Services.Expenses;

namespace zendeDex.ViewModels.Expenses;

public sealed class AddExpenseViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly ExpenseLedgerService _ledgerService;
    private readonly Action _close;

    private DateTime _date = DateTime.Today;
    private string _vendor = string.Empty;
    private string _category = string.Empty;
    private decimal _amount;
    /// <summary>
    /// Starts as "Card", the first entry of PaymentMethods, so the picker shows a valid choice
    /// before the user touches it; "Main" below likewise matches the only entry the constructor
    /// puts in Stores.
    /// </summary>
    private string _paymentMethod = "Card";
    private string _storeLocation = "Main";
    private string _notes = string.Empty;
    private string? _receiptPath;
    private bool _isRecurring;
    private string _recurrenceRule = "None";
    private string _statusMessage = "Ready";

    public AddExpenseViewModel(
        Guid companyId,
        ExpenseLedgerService ledgerService,
        Action onSaved,
        Action close)
    {
        _companyId = companyId;
        _ledgerService = ledgerService;
        _close = close;
        OnSaved = onSaved;

        Vendors = new ObservableCollection<string>();
        Categories = new ObservableCollection<string>();
        PaymentMethods = new ObservableCollection<string>
        {
            "Card",
            "Cash",
            "ACH",
            "Bank Transfer",
            "Check"
        };
        Stores = new ObservableCollection<string>
        {
            "Main"
        };

        SaveCommand = new AsyncRelayCommand(SaveAsync);
        CancelCommand = new RelayCommand(() => _close());
        BrowseReceiptCommand = new RelayCommand(BrowseReceipt);
        // The returned task is discarded, so nothing awaits the load; LoadOptionsAsync reports its
        // own service failures through StatusMessage.
        _ = LoadOptionsAsync();
    }

    public ObservableCollection<string> Vendors { get; }

    public ObservableCollection<string> Categories { get; }

    public ObservableCollection<string> PaymentMethods { get; }

    public ObservableCollection<string> Stores { get; }

    public Action OnSaved { get; }

    public DateTime Date
    {
        get => _date;
        set => SetProperty(ref _date, value);
    }

    public string Vendor
    {
        get => _vendor;
        set => SetProperty(ref _vendor, value);
    }

    public string Category
    {
        get => _category;
        set => SetProperty(ref _category, value);
    }

    public decimal Amount
    {
        get => _amount;
        set => SetProperty(ref _amount, value);
    }

    public string PaymentMethod
    {
        get => _paymentMethod;
        set => SetProperty(ref _paymentMethod, value);
    }

    public string StoreLocation
    {
        get => _storeLocation;
        set => SetProperty(ref _storeLocation, value);
    }

    public string Notes
    {
        get => _notes;
        set => SetProperty(ref _notes, value);
    }

    public string? ReceiptPath
    {
        get => _receiptPath;
        set => SetProperty(ref _receiptPath, value);
    }

    public bool IsRecurring
    {
        get => _isRecurring;
        set => SetProperty(ref _isRecurring, value);
    }

    public string RecurrenceRule
    {
        get => _recurrenceRule;
        set => SetProperty(ref _recurrenceRule, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public ICommand SaveCommand { get; }

    public ICommand CancelCommand { get; }

    public ICommand BrowseReceiptCommand { get; }

    private async Task LoadOptionsAsync()
    {
        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the collection changes
            // below happen on the same context that created these bound collections.
            var categories = await _ledgerService.GetCategoriesAsync(_companyId).ConfigureAwait(true);
            var vendors = await _ledgerService.GetVendorsAsync(_companyId).ConfigureAwait(true);

            // The lists are cleared only after both fetches succeed; if either throws, the catch
            // block sets them to the single fallback entries instead.
            Categories.Clear();
            Vendors.Clear();

            foreach (var category in categories)
            {
                Categories.Add(category.Name);
            }

            foreach (var vendor in vendors)
            {
                Vendors.Add(vendor.Name);
            }
        }
        catch (Exception ex)
        {
            Categories.Clear();
            Vendors.Clear();
            Categories.Add("General");
            Vendors.Add("Unknown Vendor");
            StatusMessage = "Could not load expense options: " + BuildDetailedErrorMessage(ex);
        }

        // These fallbacks cover a successful load that returned no rows, so Categories[0] and
        // Vendors[0] below always exist.
        if (Categories.Count == 0)
        {
            Categories.Add("General");
        }

        if (Vendors.Count == 0)
        {
            Vendors.Add("Unknown Vendor");
        }

        // A value already typed or chosen is kept; only a blank field gets the first list entry,
        // e.g. an empty Category becomes "General" when the ledger has no categories.
        if (string.IsNullOrWhiteSpace(Category))
        {
            Category = Categories[0];
        }

        if (string.IsNullOrWhiteSpace(Vendor))
        {
            Vendor = Vendors[0];
        }
    }

    private void BrowseReceipt()
    {
        var dialog = new OpenFileDialog
        {
            Filter = "Image/PDF|*.png;*.jpg;*.jpeg;*.pdf|All Files|*.*",
            Title = "Select Expense Receipt"
        };

        // ShowDialog returns a nullable bool, so comparing with true treats both cancel (false)
        // and null as no selection and leaves ReceiptPath unchanged.
        if (dialog.ShowDialog() == true)
        {
            ReceiptPath = dialog.FileName;
        }
    }

    private async Task SaveAsync()
    {
        // A zero or negative amount stops the save before anything is sent and leaves the window
        // open with the message.
        if (Amount <= 0)
        {
            StatusMessage = "Amount must be greater than zero.";
            return;
        }

        // A blank vendor or category falls back to the same defaults LoadOptionsAsync uses;
        // otherwise surrounding whitespace is trimmed, so "  Fuel " is stored as "Fuel".
        var resolvedVendor = string.IsNullOrWhiteSpace(Vendor) ? "Unknown Vendor" : Vendor.Trim();
        var resolvedCategory = string.IsNullOrWhiteSpace(Category) ? "General" : Category.Trim();

        try
        {
            StatusMessage = "Saving expense entry...";

            // Date.Date drops the time of day, Notes fills both Notes and Description, and
            // RecurrenceRule is stored as "None" unless IsRecurring is set with a non-blank rule,
            // so a rule picked while unchecked is not saved.
            var entry = new ExpenseEntry
            {
                ExpenseDate = Date.Date,
                Vendor = resolvedVendor,
                Category = resolvedCategory,
                Amount = Amount,
                PaymentMethod = string.IsNullOrWhiteSpace(PaymentMethod) ? "Card" : PaymentMethod.Trim(),
                StoreLocation = string.IsNullOrWhiteSpace(StoreLocation) ? "Main" : StoreLocation.Trim(),
                Notes = Notes ?? string.Empty,
                Description = Notes ?? string.Empty,
                ReceiptPath = ReceiptPath,
                IsRecurring = IsRecurring,
                RecurrenceRule = IsRecurring && !string.IsNullOrWhiteSpace(RecurrenceRule)
                    ? RecurrenceRule.Trim()
                    : "None"
            };

            await _ledgerService.AddEntryAsync(_companyId, entry).ConfigureAwait(true);
            StatusMessage = "Expense saved.";
            // OnSaved runs before _close; if AddEntryAsync throws, control jumps to the catch,
            // neither callback runs and the entered values stay in place for another attempt.
            OnSaved();
            _close();
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not save expense: " + BuildDetailedErrorMessage(ex);
        }
    }

    /// <summary>
    /// Prefers the innermost exception's message, e.g. a wrapper whose inner exception says
    /// "timeout" yields "timeout"; falls back to the outer message, then to fixed text when both
    /// are blank.
    /// </summary>
    private static string BuildDetailedErrorMessage(Exception ex)
    {
        var baseMessage = ex.GetBaseException().Message;
        if (string.IsNullOrWhiteSpace(baseMessage))
        {
            baseMessage = ex.Message;
        }

        return string.IsNullOrWhiteSpace(baseMessage)
            ? "Unknown database error."
            : baseMessage;
    }
}
