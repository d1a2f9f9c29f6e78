/*
 * Backs a dialog for recording a payment against an open receivable invoice. InitializeAsync loads
 * unpaid invoices and selects the earliest due one, and that invoice's setter prefills the
 * remaining balance. SaveAsync validates the input, sends one payment entry, then calls the close
 * callback with true.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using zendeDex.Models.AR;
using zendeDex.Services.AR;

namespace zendeDex.ViewModels.AR;

public sealed class AddPaymentViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly ARAggregationService _service;
    private readonly Action<bool> _close;

    private ARInvoice? _selectedInvoice;
    private DateTime _paymentDate = DateTime.Today;
    private decimal _amountPaid;
    private string _paymentMethod = "Card";
    private string _notes = string.Empty;
    private string _statusMessage = "Record AR payment";

    public AddPaymentViewModel(Guid companyId, ARAggregationService service, Action<bool> close)
    {
        _companyId = companyId;
        _service = service;
        _close = close;
        OpenInvoices = [];
        PaymentMethods = ["Cash", "Card", "ACH", "Check", "Wire", "Other"];

        SaveCommand = new AsyncRelayCommand(SaveAsync);
        CancelCommand = new RelayCommand(() => _close(false));

        // Started without awaiting; loading failures are caught and shown in StatusMessage.
        _ = InitializeAsync();
    }

    public ObservableCollection<ARInvoice> OpenInvoices { get; }
    public ObservableCollection<string> PaymentMethods { get; }

    public DateTime PaymentDate
    {
        get => _paymentDate;
        set => SetProperty(ref _paymentDate, value);
    }

    public ARInvoice? SelectedInvoice
    {
        get => _selectedInvoice;
        set
        {
            if (!SetProperty(ref _selectedInvoice, value))
            {
                return;
            }

            if (value is null)
            {
                return;
            }

            // Prefills the unpaid balance, floored at zero and rounded to cents: a total of 120.50
            // with 20.25 paid gives 100.25. The amount stays editable afterwards.
            var remaining = Math.Max(0m, value.TotalAmount - value.AmountPaid);
            AmountPaid = Math.Round(remaining, 2, MidpointRounding.AwayFromZero);
        }
    }

    public decimal AmountPaid
    {
        get => _amountPaid;
        set => SetProperty(ref _amountPaid, value);
    }

    public string PaymentMethod
    {
        get => _paymentMethod;
        set => SetProperty(ref _paymentMethod, value);
    }

    public string Notes
    {
        get => _notes;
        set => SetProperty(ref _notes, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public ICommand SaveCommand { get; }
    public ICommand CancelCommand { get; }

    private async Task InitializeAsync()
    {
        try
        {
            // Searches from five years back to one year ahead, with every other filter set to All.
            var invoices = await _service.GetInvoicesAsync(_companyId, new ARFilter
            {
                StartDate = DateTime.Today.AddYears(-5),
                EndDate = DateTime.Today.AddYears(1),
                Customer = "All",
                Category = "All",
                Store = "All",
                Status = "All"
            }).ConfigureAwait(true);

            OpenInvoices.Clear();
            // Keeps invoices not marked Paid that still have a positive balance, earliest due date
            // first.
            foreach (var invoice in invoices
                         .Where(x => x.Status != ARInvoiceStatus.Paid && (x.TotalAmount - x.AmountPaid) > 0m)
                         .OrderBy(x => x.DueDate))
            {
                OpenInvoices.Add(invoice);
            }

            // Runs the SelectedInvoice setter to prefill AmountPaid. With no open invoices the
            // selection is null and AmountPaid stays 0, so saving is refused.
            SelectedInvoice = OpenInvoices.FirstOrDefault();
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not load open invoices: " + ex.Message;
        }
    }

    private async Task SaveAsync()
    {
        if (SelectedInvoice is null)
        {
            StatusMessage = "Select an invoice.";
            return;
        }

        // Only positivity is checked; the amount is not compared with the invoice's remaining
        // balance.
        if (AmountPaid <= 0m)
        {
            StatusMessage = "Amount paid must be greater than zero.";
            return;
        }

        // A blank method falls back to Card, notes are trimmed and the date loses its time part.
        await _service.RecordPaymentAsync(_companyId, SelectedInvoice.Id, new ARPaymentEntry
        {
            PaymentDate = PaymentDate.Date,
            AmountPaid = AmountPaid,
            PaymentMethod = string.IsNullOrWhiteSpace(PaymentMethod) ? "Card" : PaymentMethod,
            Notes = Notes?.Trim() ?? string.Empty
        }).ConfigureAwait(true);

        StatusMessage = "Payment recorded.";
        _close(true);
    }
}
