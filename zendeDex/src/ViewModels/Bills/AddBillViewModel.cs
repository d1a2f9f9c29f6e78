/*
 * Drives a form that creates or edits one bill for a single company. The constructor fills the
 * option lists with defaults, wires the commands and starts LoadAsync without waiting for it.
 * LoadAsync replaces the lists with categories, vendors and stores from the ledger service. When
 * an edit id is given, it also copies that bill into the fields. Picking a vendor can fill in a
 * blank category and payment terms from that vendor's defaults. SaveAsync checks the fields,
 * upserts a BillEntry, then calls the saved callback before the close callback.
 */
using System.Collections.ObjectModel;
using zendeDex.Models.Bills;
using zendeDex.Services.Bills;
using Microsoft.Win32;
using System.Windows.Input;

namespace zendeDex.ViewModels.Bills;

public sealed class AddBillViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly BillLedgerService _ledgerService;
    private readonly Action _close;
    private readonly Action _onSaved;
    /// <summary>
    /// Null means a new bill; a value makes LoadAsync fetch that bill and makes SaveAsync send the
    /// same id back.
    /// </summary>
    private readonly Guid? _editBillId;

    private DateTime _billDate = DateTime.Today;
    /// <summary>
    /// Starts 30 days after today, which lines up with the default "Net 30" terms below; the two
    /// are not linked afterwards.
    /// </summary>
    private DateTime _dueDate = DateTime.Today.AddDays(30);
    private string _vendor = string.Empty;
    private string _category = string.Empty;
    private decimal _amount;
    private string _paymentTerms = "Net 30";
    private string _storeLocation = "Main";
    private string _notes = string.Empty;
    private string _invoicePath;
    private string _statusMessage = "Ready";

    public AddBillViewModel(Guid companyId, BillLedgerService ledgerService, Action onSaved, Action close, Guid? editBillId = null)
    {
        _companyId = companyId;
        _ledgerService = ledgerService;
        _close = close;
        _onSaved = onSaved;
        _editBillId = editBillId;

        Vendors = new ObservableCollection<BillVendor>();
        Categories = new ObservableCollection<BillCategory>();
        // Seeded with "Main" so the picker has an entry before LoadAsync finishes; LoadAsync
        // clears and refills it.
        Stores = new ObservableCollection<string> { "Main" };
        PaymentTermsOptions = new ObservableCollection<string> { "Net 15", "Net 30", "Net 45", "Due on Receipt", "Custom" };

        SaveCommand = new AsyncRelayCommand(SaveAsync);
        CancelCommand = new RelayCommand(() => _close());
        UploadInvoiceCommand = new RelayCommand(UploadInvoice);
        VendorSelectionChangedCommand = new RelayCommand(ApplyVendorDefaults);

        // Not awaited, so the constructor returns while data is still loading; LoadAsync reports
        // its own errors through StatusMessage.
        _ = LoadAsync();
    }

    public ObservableCollection<BillVendor> Vendors { get; }
    public ObservableCollection<BillCategory> Categories { get; }
    public ObservableCollection<string> Stores { get; }
    public ObservableCollection<string> PaymentTermsOptions { get; }

    public DateTime BillDate
    {
        get => _billDate;
        set => SetProperty(ref _billDate, value);
    }

    public DateTime DueDate
    {
        get => _dueDate;
        set => SetProperty(ref _dueDate, value);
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

    public string PaymentTerms
    {
        get => _paymentTerms;
        set => SetProperty(ref _paymentTerms, value);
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

    public string InvoicePath
    {
        get => _invoicePath;
        set => SetProperty(ref _invoicePath, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public ICommand SaveCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand UploadInvoiceCommand { get; }
    public ICommand VendorSelectionChangedCommand { get; }

    private async Task LoadAsync()
    {
        try
        {
            // Both lists are emptied first, so a repeated load does not leave duplicate entries.
            Categories.Clear();
            Vendors.Clear();

            // ConfigureAwait(true) resumes on the captured context, so the bound collections are
            // changed on the thread that created them.
            var categories = await _ledgerService.GetCategoriesAsync(_companyId).ConfigureAwait(true);
            foreach (var category in categories)
            {
                Categories.Add(category);
            }

            var vendors = await _ledgerService.GetVendorsAsync(_companyId).ConfigureAwait(true);
            foreach (var vendor in vendors)
            {
                Vendors.Add(vendor);
            }

            var options = await _ledgerService.GetFilterOptionsAsync(_companyId).ConfigureAwait(true);
            Stores.Clear();
            // Any "All" entry, matched ignoring case (so "all" is dropped too), is left out so it
            // cannot be chosen as a bill's store.
            foreach (var store in options.Stores.Where(x => !string.Equals(x, "All", StringComparison.OrdinalIgnoreCase)))
            {
                Stores.Add(store);
            }

            // Keeps at least one store; with no stores from the service the list is just "Main".
            if (Stores.Count == 0)
            {
                Stores.Add("Main");
            }

            // StoreLocation starts as "Main", so this only applies if it was cleared before the
            // load reached this point.
            if (string.IsNullOrWhiteSpace(StoreLocation))
            {
                StoreLocation = Stores[0];
            }

            // Runs after the option lists are filled. If no bill matches the id, the fields keep
            // their defaults, yet saving still sends the edit id.
            if (_editBillId.HasValue)
            {
                var existing = await _ledgerService.GetBillByIdAsync(_companyId, _editBillId.Value).ConfigureAwait(true);
                if (existing is not null)
                {
                    BillDate = existing.BillDate;
                    DueDate = existing.DueDate;
                    Vendor = existing.Vendor;
                    Category = existing.Category;
                    Amount = existing.Amount;
                    PaymentTerms = existing.PaymentTerms;
                    StoreLocation = existing.StoreLocation;
                    Notes = existing.Notes;
                    InvoicePath = existing.InvoicePath;
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure in the steps above stops the load at that step; entries added before the
            // failure stay in the lists.
            StatusMessage = "Could not load bill options: " + ex.Message;
        }
    }

    /// <summary>
    /// Stores only the chosen path; the file is not opened or copied here. Cancelling the dialog
    /// keeps the previous path.
    /// </summary>
    private void UploadInvoice()
    {
        var dialog = new OpenFileDialog
        {
            Filter = "Documents|*.pdf;*.jpg;*.jpeg;*.png|All files|*.*",
            Title = "Select Bill/Invoice"
        };

        // ShowDialog returns bool?, so only an explicit true counts as a pick.
        if (dialog.ShowDialog() == true)
        {
            InvoicePath = dialog.FileName;
        }
    }

    private void ApplyVendorDefaults()
    {
        // Matches by name, ignoring case, so a typed "northside" finds a vendor named "Northside";
        // with no match nothing changes.
        var vendor = Vendors.FirstOrDefault(x => string.Equals(x.Name, Vendor, StringComparison.OrdinalIgnoreCase));
        if (vendor is null)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(Category))
        {
            Category = vendor.DefaultCategory;
        }

        // Terms are replaced when blank or "Custom", so a preset such as "Net 15" chosen by the
        // user is kept.
        if (string.IsNullOrWhiteSpace(PaymentTerms) || PaymentTerms == "Custom")
        {
            PaymentTerms = vendor.DefaultPaymentTerms;
        }
    }

    private async Task SaveAsync()
    {
        // Checks run in order and stop at the first failure; an Amount of 0 reports only the
        // amount message, even if the vendor is also blank.
        if (Amount <= 0)
        {
            StatusMessage = "Amount must be greater than zero.";
            return;
        }

        if (string.IsNullOrWhiteSpace(Vendor) || string.IsNullOrWhiteSpace(Category))
        {
            StatusMessage = "Vendor and category are required.";
            return;
        }

        // The edit id is reused, so a save updates that bill; otherwise the empty id makes the
        // ledger add a new one. Dates keep only the day part. Notes are stored untrimmed, while
        // Description gets the trimmed notes, or "Bill entry" when the notes are blank.
        await _ledgerService.UpsertBillAsync(
            _companyId,
            new BillEntry
            {
                Id = _editBillId ?? Guid.Empty,
                BillDate = BillDate.Date,
                DueDate = DueDate.Date,
                Vendor = Vendor.Trim(),
                Category = Category.Trim(),
                Description = string.IsNullOrWhiteSpace(Notes) ? "Bill entry" : Notes.Trim(),
                Amount = Amount,
                PaymentTerms = string.IsNullOrWhiteSpace(PaymentTerms) ? "Net 30" : PaymentTerms.Trim(),
                StoreLocation = string.IsNullOrWhiteSpace(StoreLocation) ? "Main" : StoreLocation.Trim(),
                Notes = Notes ?? string.Empty,
                InvoicePath = InvoicePath
            }).ConfigureAwait(true);

        // onSaved runs before _close, so the caller can refresh while the form is still open.
        StatusMessage = "Bill saved.";
        _onSaved();
        _close();
    }
}
