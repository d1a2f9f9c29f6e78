/*
 * Loads a company's tax payment history from ITaxPaymentService, keeps the full result in memory,
 * and projects it into the bound Payments collection through jurisdiction and state filters,
 * newest first. Changing a filter only re-filters the cached list. The service is called again on
 * construction, through RefreshCommand, and after a single payment's status refresh. Changes to
 * IsBusy and SelectedPayment make WPF re-query the commands' CanExecute so buttons enable and
 * disable. Details appear in a message box, and the full bank account is shown only after a Yes
 * confirmation.
 */
using zendeDex.Models;
using zendeDex.Services;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace zendeDex.ViewModels.Taxes;

public sealed class PaymentHistoryViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly ITaxPaymentService _taxPaymentService;

    private PaymentHistory? _selectedPayment;
    private bool _isBusy;
    /// <summary>
    /// Unfiltered result of the last successful load; ApplyFilters always starts from this, so
    /// filter changes need no service call, and before the first load they yield an empty list.
    /// </summary>
    private IReadOnlyList<PaymentHistory> _allPayments = Array.Empty<PaymentHistory>();
    /// <summary>
    /// Compared by exact string in ApplyFilters: only "Federal" and "State" narrow the list, and
    /// any other value applies no jurisdiction filter.
    /// </summary>
    private string _selectedJurisdictionFilter = "All";
    /// <summary>
    /// Any value other than "All" is matched against StateCode ignoring case, so "nc" keeps
    /// payments whose StateCode is "NC".
    /// </summary>
    private string _selectedStateFilter = "All";
    private string _statusMessage = string.Empty;

    public PaymentHistoryViewModel(Guid companyId, ITaxPaymentService taxPaymentService, Action closeWindow)
    {
        _companyId = companyId;
        _taxPaymentService = taxPaymentService;

        Payments = [];
        JurisdictionFilters = ["All", "Federal", "State"];
        StateFilters = ["All", "NC", "SC", "VA"];

        // These CanExecute predicates are only re-evaluated when RequerySuggested fires, which the
        // IsBusy and SelectedPayment setters trigger.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync, _ => !IsBusy);
        RefreshStatusCommand = new AsyncRelayCommand(RefreshSelectedStatusAsync, _ => !IsBusy && SelectedPayment != null);
        ViewDetailsCommand = new RelayCommand(ViewDetails, () => SelectedPayment != null);
        CloseCommand = new RelayCommand(closeWindow);

        // The initial load is not awaited; failures from the service call are caught inside
        // RefreshAsync and reported through StatusMessage.
        _ = RefreshAsync();
    }

    public ObservableCollection<PaymentHistory> Payments { get; }
    public ObservableCollection<string> JurisdictionFilters { get; }
    public ObservableCollection<string> StateFilters { get; }

    public string SelectedJurisdictionFilter
    {
        get => _selectedJurisdictionFilter;
        set
        {
            // SetProperty returns false for an unchanged value, so re-selecting the same filter
            // skips re-filtering.
            if (!SetProperty(ref _selectedJurisdictionFilter, value))
            {
                return;
            }

            ApplyFilters();
        }
    }

    public string SelectedStateFilter
    {
        get => _selectedStateFilter;
        set
        {
            if (!SetProperty(ref _selectedStateFilter, value))
            {
                return;
            }

            ApplyFilters();
        }
    }

    public PaymentHistory? SelectedPayment
    {
        get => _selectedPayment;
        set
        {
            if (!SetProperty(ref _selectedPayment, value))
            {
                return;
            }

            // RefreshStatusCommand and ViewDetailsCommand depend on the selection; without this
            // they can stay disabled until some other input makes WPF re-query.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (!SetProperty(ref _isBusy, value))
            {
                return;
            }

            CommandManager.InvalidateRequerySuggested();
        }
    }

    public ICommand RefreshCommand { get; }
    public ICommand RefreshStatusCommand { get; }
    public ICommand ViewDetailsCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task RefreshAsync()
    {
        IsBusy = true;
        StatusMessage = string.Empty;

        try
        {
            var payments = await _taxPaymentService.GetPaymentHistoryAsync(_companyId);
            // The cache is replaced only on success; if the call throws, the previous list and
            // Payments stay as they were.
            _allPayments = payments;
            ApplyFilters();
            // Counted after filtering, so the message reports visible records rather than
            // everything loaded.
            StatusMessage = $"Loaded {Payments.Count} payment record(s).";
        }
        catch (Exception ex)
        {
            StatusMessage = "Failed to load payment history: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task RefreshSelectedStatusAsync()
    {
        if (SelectedPayment == null)
        {
            return;
        }

        IsBusy = true;
        StatusMessage = string.Empty;

        try
        {
            var updated = await _taxPaymentService.RefreshPaymentStatusAsync(_companyId, SelectedPayment.Id);
            // A null result means the service did not find the payment; the list is reloaded so it
            // drops out, and the message is set afterwards to replace RefreshAsync's load-count
            // text.
            if (updated == null)
            {
                await RefreshAsync();
                StatusMessage = "Selected payment was not found.";
                return;
            }

            // Reloading brings the new status into the list; setting the message after the reload
            // keeps it from being overwritten.
            await RefreshAsync();
            StatusMessage = $"Status refreshed: {updated.Status}.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Status refresh failed: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void ViewDetails()
    {
        if (SelectedPayment == null)
        {
            return;
        }

        // The masked form is shown by default, with "-" when none is stored.
        string? account = string.IsNullOrWhiteSpace(SelectedPayment.MaskedBankAccount)
            ? "-"
            : SelectedPayment.MaskedBankAccount;

        // The prompt only appears when a full number exists; answering No keeps the masked value.
        if (!string.IsNullOrWhiteSpace(SelectedPayment.BankAccount))
        {
            var reveal = MessageBox.Show(
                "Reveal full bank account number for this payment?",
                "Sensitive Data",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (reveal == MessageBoxResult.Yes)
            {
                account = SelectedPayment.BankAccount;
            }
        }

        var raw = string.IsNullOrWhiteSpace(SelectedPayment.RawResponse)
            ? "No raw portal response stored."
            : SelectedPayment.RawResponse;

        MessageBox.Show(
            $"Method: {SelectedPayment.Method}\n" +
            $"Check #: {(string.IsNullOrWhiteSpace(SelectedPayment.CheckNumber) ? "-" : SelectedPayment.CheckNumber)}\n" +
            $"Bank Account: {account}\n" +
            $"Memo: {(string.IsNullOrWhiteSpace(SelectedPayment.Memo) ? "-" : SelectedPayment.Memo)}\n\n" +
            raw,
            "Payment Details",
            MessageBoxButton.OK,
            MessageBoxImage.Information);

        return;
    }

    private void ApplyFilters()
    {
        IEnumerable<PaymentHistory> filtered = _allPayments;

        if (SelectedJurisdictionFilter == "Federal")
        {
            filtered = filtered.Where(p => p.JurisdictionType == PaymentJurisdictionType.Federal);
        }
        else if (SelectedJurisdictionFilter == "State")
        {
            filtered = filtered.Where(p => p.JurisdictionType == PaymentJurisdictionType.State);
        }

        if (SelectedStateFilter != "All")
        {
            filtered = filtered.Where(p => string.Equals(p.StateCode, SelectedStateFilter, StringComparison.OrdinalIgnoreCase));
        }

        // ToList runs the deferred filters before Payments is cleared.
        var list = filtered
            .OrderByDescending(p => p.Timestamp)
            .ToList();

        Payments.Clear();
        foreach (var item in list)
            Payments.Add(item);

        // A selection still present after filtering is kept; otherwise the newest visible payment
        // is selected, or null when nothing matches.
        if (SelectedPayment == null || !Payments.Contains(SelectedPayment))
            SelectedPayment = Payments.FirstOrDefault();
    }
}
