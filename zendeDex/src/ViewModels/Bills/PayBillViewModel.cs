/*
 * Backs a dialog that records one payment against one bill. Construction starts an unawaited load
 * that fetches the bill, prefills the amount with the unpaid balance and builds a one-line
 * summary. Save rejects non-positive amounts, sends a payment entry to the ledger service, then
 * calls the saved callback and closes the dialog. Cancel closes without saving anything.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using zendeDex.Models.Bills;
using zendeDex.Services.Bills;
using zendeDex.ViewModels;

namespace zendeDex.ViewModels.Bills;

public sealed class PayBillViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly Guid _billId;
    private readonly BillLedgerService _ledgerService;
    private readonly Action _close;
    private readonly Action _onSaved;

    private decimal _amountPaid;
    private DateTime _paymentDate = DateTime.Today;
    private string _paymentMethod = "Card";
    private string _notes = string.Empty;
    private string _statusMessage = "Ready";
    private string _billSummary = string.Empty;

    public PayBillViewModel(Guid companyId, Guid billId, BillLedgerService ledgerService, Action onSaved, Action close)
    {
        _companyId = companyId;
        _billId = billId;
        _ledgerService = ledgerService;
        _onSaved = onSaved;
        _close = close;

        PaymentMethods = new ObservableCollection<string> { "Cash", "Card", "ACH", "Check" };
        SaveCommand = new AsyncRelayCommand(SaveAsync);
        CancelCommand = new RelayCommand(() => _close());
        // Not awaited; LoadAsync reports its own failures in StatusMessage.
        _ = LoadAsync();
    }

    public ObservableCollection<string> PaymentMethods { get; }

    public DateTime PaymentDate
    {
        get => _paymentDate;
        set => SetProperty(ref _paymentDate, value);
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

    public string BillSummary
    {
        get => _billSummary;
        private set => SetProperty(ref _billSummary, value);
    }

    public System.Windows.Input.ICommand SaveCommand { get; }

    public System.Windows.Input.ICommand CancelCommand { get; }

    private async Task LoadAsync()
    {
        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the bound properties below
            // are set on the UI thread.
            var bill = await _ledgerService.GetBillByIdAsync(_companyId, _billId).ConfigureAwait(true);
            if (bill == null)
            {
                // A missing bill leaves the amount at zero and the summary empty, so Save refuses
                // until an amount is entered.
                return;
            }

            // Overpaid bills clamp to zero: amount 500 with 650 paid gives 0, while 500 with 120
            // paid gives 380.
            var remaining = Math.Max(0m, bill.Amount - bill.AmountPaid);
            AmountPaid = remaining;
            BillSummary = $"{bill.Vendor} | Due {bill.DueDate:yyyy-MM-dd} | Remaining {remaining:N2}";
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not load the bill: " + ex.Message;
        }
    }

    private async Task SaveAsync()
    {
        // Rejects zero and negative amounts; no upper bound against the remaining balance is
        // applied here.
        if (AmountPaid <= 0m)
        {
            StatusMessage = "Payment amount must be greater than zero.";
            return;
        }

        // Sends only the date part, falls back to "Card" for a blank method and turns null notes
        // into an empty string.
        await _ledgerService.RecordPaymentAsync(
            _companyId,
            _billId,
            new BillPaymentEntry
            {
                PaymentDate = PaymentDate.Date,
                AmountPaid = AmountPaid,
                PaymentMethod = string.IsNullOrWhiteSpace(PaymentMethod) ? "Card" : PaymentMethod.Trim(),
                Notes = Notes ?? string.Empty
            }).ConfigureAwait(true);

        StatusMessage = "Payment recorded.";
        // Reached only after the ledger call succeeds; if it throws, neither callback runs and the
        // dialog stays open.
        _onSaved();
        _close();
    }
}
