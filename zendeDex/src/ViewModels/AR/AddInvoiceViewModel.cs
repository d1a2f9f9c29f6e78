/*
 * Backs a dialog for creating an accounts-receivable invoice. It loads customer, category and
 * store choices from the service and keeps an editable list of line items with running totals. A
 * collection handler and a per-line handler both call Recalculate, so any edit, addition or
 * removal refreshes LineTotal, Subtotal and TotalAmount. SaveAsync normalizes the inputs, sends
 * one upsert call and reports success through the close callback.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using zendeDex.Models.AR;
using zendeDex.Services.AR;

namespace zendeDex.ViewModels.AR;

public sealed class AddInvoiceViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly ARAggregationService _service;
    private readonly Action<bool> _close;
    /// <summary>
    /// Full customer records, sorted by name, which the Customer setter searches for a default
    /// category and store. The Customers collection holds only names for display.
    /// </summary>
    private readonly List<ARCustomer> _customers = [];

    private DateTime _invoiceDate = DateTime.Today;
    private DateTime _dueDate = DateTime.Today.AddDays(30);
    private string _customer = string.Empty;
    private string _category = "Service";
    private string _storeLocation = "Main";
    private string _notes = string.Empty;
    private decimal _taxAmount;
    private decimal _subtotal;
    private decimal _totalAmount;
    private ARInvoiceLineItemInput? _selectedLineItem;
    private string _statusMessage = "Create AR invoice";

    /// <summary>
    /// The close callback gets true after a save and false on cancel. The form starts with one
    /// placeholder line so it is usable before InitializeAsync finishes.
    /// </summary>
    public AddInvoiceViewModel(Guid companyId, ARAggregationService service, Action<bool> close)
    {
        _companyId = companyId;
        _service = service;
        _close = close;

        Customers = ["Walk-in Customer"];
        Categories = ["Service", "Product", "Credit Sale"];
        Stores = ["Main"];
        LineItems = [];
        // Fires on every add or remove, so totals follow the collection without each caller
        // recalculating.
        LineItems.CollectionChanged += (_, _) => Recalculate();

        var initialLine = new ARInvoiceLineItemInput
        {
            Description = "Service Item",
            Quantity = 1,
            Rate = 0m
        };
        // Each line needs its own handler because CollectionChanged does not report edits to
        // Quantity or Rate inside an existing item.
        initialLine.PropertyChanged += (_, _) => Recalculate();
        LineItems.Add(initialLine);

        SaveCommand = new AsyncRelayCommand(SaveAsync);
        CancelCommand = new RelayCommand(() => _close(false));
        AddLineItemCommand = new RelayCommand(AddLineItem);
        RemoveSelectedLineItemCommand = new RelayCommand(RemoveSelectedLineItem);
        // Started without awaiting; InitializeAsync catches its own exceptions and shows them in
        // StatusMessage.
        _ = InitializeAsync();
    }

    public ObservableCollection<string> Customers { get; }
    public ObservableCollection<string> Categories { get; }
    public ObservableCollection<string> Stores { get; }
    public ObservableCollection<ARInvoiceLineItemInput> LineItems { get; }

    public DateTime InvoiceDate
    {
        get => _invoiceDate;
        set => SetProperty(ref _invoiceDate, value);
    }

    public DateTime DueDate
    {
        get => _dueDate;
        set => SetProperty(ref _dueDate, value);
    }

    public string Customer
    {
        get => _customer;
        set
        {
            if (!SetProperty(ref _customer, value))
            {
                return;
            }

            // The match ignores case. A typed name with no match leaves Category and StoreLocation
            // unchanged, and a matched customer with blank defaults resets them to Service and
            // Main.
            var match = _customers.FirstOrDefault(x => x.Name.Equals(value, StringComparison.OrdinalIgnoreCase));
            if (match is null)
            {
                return;
            }

            Category = string.IsNullOrWhiteSpace(match.DefaultCategory) ? "Service" : match.DefaultCategory;
            StoreLocation = string.IsNullOrWhiteSpace(match.StoreLocation) ? "Main" : match.StoreLocation;
        }
    }

    public string Category
    {
        get => _category;
        set => SetProperty(ref _category, value);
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

    public decimal TaxAmount
    {
        get => _taxAmount;
        set
        {
            // Tax feeds TotalAmount, so a change recalculates; Subtotal and TotalAmount have
            // private setters and are written only by Recalculate.
            if (SetProperty(ref _taxAmount, value))
            {
                Recalculate();
            }
        }
    }

    public decimal Subtotal
    {
        get => _subtotal;
        private set => SetProperty(ref _subtotal, value);
    }

    public decimal TotalAmount
    {
        get => _totalAmount;
        private set => SetProperty(ref _totalAmount, value);
    }

    public ARInvoiceLineItemInput? SelectedLineItem
    {
        get => _selectedLineItem;
        set => SetProperty(ref _selectedLineItem, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public ICommand SaveCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand AddLineItemCommand { get; }
    public ICommand RemoveSelectedLineItemCommand { get; }

    private async Task InitializeAsync()
    {
        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the bound collections below
            // are updated from it.
            var options = await _service.GetFilterOptionsAsync(_companyId).ConfigureAwait(true);
            _customers.Clear();
            var customers = await _service.GetCustomersAsync(_companyId).ConfigureAwait(true);
            foreach (var customer in customers.OrderBy(x => x.Name))
            {
                _customers.Add(customer);
            }

            // Names keep the order the service returned them in, while _customers was sorted.
            ReplaceItems(Customers, customers.Select(x => x.Name));
            // With one or fewer categories the built-in list is used; otherwise the All filter
            // entry is removed. Stores follow the same rule.
            ReplaceItems(Categories, options.Categories.Count <= 1
                ? ["Service", "Product", "Credit Sale"]
                : options.Categories.Where(x => !x.Equals("All", StringComparison.OrdinalIgnoreCase)));
            ReplaceItems(Stores, options.Stores.Count <= 1
                ? ["Main"]
                : options.Stores.Where(x => !x.Equals("All", StringComparison.OrdinalIgnoreCase)));

            // Assigning Customer runs its setter, which copies the matched customer's default
            // category and store. With no customers loaded, the list is empty and the name falls
            // back to Walk-in Customer.
            Customer = Customers.FirstOrDefault() ?? "Walk-in Customer";
            // Only blank values are filled, so defaults taken from the customer are kept.
            if (string.IsNullOrWhiteSpace(Category))
            {
                Category = Categories.FirstOrDefault() ?? "Service";
            }

            if (string.IsNullOrWhiteSpace(StoreLocation))
            {
                StoreLocation = Stores.FirstOrDefault() ?? "Main";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not load invoice options: " + ex.Message;
        }
    }

    private async Task SaveAsync()
    {
        if (string.IsNullOrWhiteSpace(Customer))
        {
            StatusMessage = "Customer is required.";
            return;
        }

        if (LineItems.Count == 0)
        {
            StatusMessage = "At least one line item is required.";
            return;
        }

        // Lines with a blank description are dropped; a quantity at or below zero becomes 1 and a
        // negative rate becomes 0. For example, quantity 0 at rate -5 is saved as quantity 1 at
        // rate 0.
        var preparedLines = LineItems
            .Where(x => !string.IsNullOrWhiteSpace(x.Description))
            .Select(x => new ARInvoiceLineItem
            {
                Description = x.Description.Trim(),
                Quantity = x.Quantity <= 0 ? 1 : x.Quantity,
                Rate = x.Rate < 0 ? 0 : x.Rate
            })
            .ToList();

        if (preparedLines.Count == 0)
        {
            StatusMessage = "Add at least one valid line item.";
            return;
        }

        // Dates lose their time part, text is trimmed and negative tax is saved as 0. Only tax and
        // the prepared lines reach the service; the displayed Subtotal and TotalAmount are not
        // sent.
        var invoice = new ARInvoice
        {
            InvoiceDate = InvoiceDate.Date,
            DueDate = DueDate.Date,
            CustomerName = Customer.Trim(),
            Category = string.IsNullOrWhiteSpace(Category) ? "Service" : Category.Trim(),
            StoreLocation = string.IsNullOrWhiteSpace(StoreLocation) ? "Main" : StoreLocation.Trim(),
            Notes = Notes?.Trim() ?? string.Empty,
            TaxAmount = TaxAmount < 0 ? 0m : TaxAmount
        };

        // If the upsert throws, the success message and the close call below are skipped.
        await _service.UpsertInvoiceAsync(_companyId, invoice, preparedLines).ConfigureAwait(true);
        StatusMessage = "Invoice created.";
        _close(true);
    }

    private void AddLineItem()
    {
        var line = new ARInvoiceLineItemInput
        {
            Description = "Line Item",
            Quantity = 1,
            Rate = 0m
        };
        line.PropertyChanged += (_, _) => Recalculate();
        LineItems.Add(line);
        SelectedLineItem = line;
        Recalculate();
    }

    private void RemoveSelectedLineItem()
    {
        if (SelectedLineItem is null)
        {
            return;
        }

        LineItems.Remove(SelectedLineItem);
        // Removing the last line adds a fresh placeholder, so this command never leaves the list
        // empty.
        if (LineItems.Count == 0)
        {
            var fallback = new ARInvoiceLineItemInput
            {
                Description = "Line Item",
                Quantity = 1,
                Rate = 0m
            };
            fallback.PropertyChanged += (_, _) => Recalculate();
            LineItems.Add(fallback);
        }

        Recalculate();
    }

    private void Recalculate()
    {
        foreach (var line in LineItems)
        {
            // Uses the same normalization as SaveAsync, then rounds to cents with midpoints away
            // from zero. For example, quantity 3 at rate 1.005 gives 3.015, shown as 3.02.
            line.LineTotal = Math.Round((line.Quantity <= 0 ? 1m : line.Quantity) * Math.Max(0m, line.Rate), 2, MidpointRounding.AwayFromZero);
        }

        Subtotal = Math.Round(LineItems.Sum(x => x.LineTotal), 2, MidpointRounding.AwayFromZero);
        // Negative tax adds nothing, so a subtotal of 10.00 with tax of -2 gives a total of 10.00.
        TotalAmount = Math.Round(Subtotal + Math.Max(0m, TaxAmount), 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Blank entries are skipped, and duplicates that differ only in case keep the first spelling:
    /// Main, main and a blank give just Main.
    /// </summary>
    private static void ReplaceItems(ObservableCollection<string> target, IEnumerable<string> source)
    {
        target.Clear();
        foreach (var item in source.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            target.Add(item);
        }
    }
}

/// <summary>
/// One editable invoice row. Its LineTotal is written by AddInvoiceViewModel.Recalculate, and
/// SaveAsync ignores it, sending only description, quantity and rate.
/// </summary>
public sealed class ARInvoiceLineItemInput : ViewModelBase
{
    private string _description = string.Empty;
    private decimal _quantity = 1;
    private decimal _rate;
    private decimal _lineTotal;

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    public decimal Quantity
    {
        get => _quantity;
        set => SetProperty(ref _quantity, value);
    }

    public decimal Rate
    {
        get => _rate;
        set => SetProperty(ref _rate, value);
    }

    public decimal LineTotal
    {
        get => _lineTotal;
        set => SetProperty(ref _lineTotal, value);
    }
}
