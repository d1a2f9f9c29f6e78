/*
 * Presents one payroll liability's detail in a window and lets the user record a manual payment or
 * a signed adjustment against it. The constructor copies the detail's lists into observable
 * collections, seeds the payment amount from the outstanding balance and starts an asynchronous
 * feature check that decides whether GL batch columns or an upsell are shown. Each save sends a
 * record to the liability service, then reloads the liability by searching a date window around
 * its due date and rebuilds all collections in place through ApplyDetail. IsBusy disables both
 * save commands while a save runs, and StatusMessage carries the outcome, including a reload that
 * found no matching row.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Liabilities;

namespace zendeDex.ViewModels.Dashboard;

public sealed class PayrollLiabilityDetailViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly Services.IPayrollLiabilityService _liabilityService;
    /// <summary>
    /// Replaced on every successful reload, so saves always read the latest summary rather than the
    /// one passed in.
    /// </summary>
    private PayrollLiabilityDetail _detail;
    private decimal _paymentAmount;
    private decimal _adjustmentAmount;
    private bool _isBusy;
    /// <summary>
    /// Both flags stay false until the feature check finishes, so neither the GL columns nor the
    /// upsell appear before then.
    /// </summary>
    private bool _accountingGateLoaded;
    private bool _canUseAccountingLiabilityExtensions;
    private string _adjustmentReason = string.Empty;
    private string _statusMessage = string.Empty;

    public PayrollLiabilityDetailViewModel(
        PayrollLiabilityDetail detail,
        Action closeWindow,
        Guid companyId,
        Services.IPayrollLiabilityService liabilityService)
    {
        _detail = detail;
        _companyId = companyId;
        _liabilityService = liabilityService;
        PayrollRuns = new ObservableCollection<PayrollRunContribution>(detail.PayrollRuns);
        Accruals = new ObservableCollection<PayrollAccrualContribution>(detail.PayrollAccruals);
        Components = new ObservableCollection<LiabilityComponent>(detail.Components);
        Payments = new ObservableCollection<PaymentContribution>(detail.Payments);
        Adjustments = new ObservableCollection<PayrollLiabilityAdjustment>(detail.Adjustments);
        // Clamped at zero so an overpaid liability, for example a balance of -50, starts at 0 and
        // leaves the payment command disabled.
        PaymentAmount = Math.Max(0m, detail.Summary.OutstandingBalance);
        CloseCommand = new RelayCommand(closeWindow);
        SaveManualPaymentCommand = new AsyncRelayCommand(
            SaveManualPaymentAsync,
            _ => !IsBusy && PaymentAmount > 0m);
        SaveAdjustmentCommand = new AsyncRelayCommand(
            SaveAdjustmentAsync,
            _ => !IsBusy && AdjustmentAmount != 0m);
        // Not awaited; the method catches its own errors, so the discarded task does not fault.
        _ = LoadAccountingGateAsync();
    }

    public PayrollLiabilityDetail Detail => _detail;

    public ObservableCollection<PayrollRunContribution> PayrollRuns { get; }

    public ObservableCollection<PayrollAccrualContribution> Accruals { get; }

    public ObservableCollection<LiabilityComponent> Components { get; }

    public ObservableCollection<PaymentContribution> Payments { get; }

    public ObservableCollection<PayrollLiabilityAdjustment> Adjustments { get; }

    public bool ShowGlBatchColumns => _accountingGateLoaded && _canUseAccountingLiabilityExtensions;

    public bool ShowAccountingGlUpsell => _accountingGateLoaded && !_canUseAccountingLiabilityExtensions;

    public decimal PaymentAmount
    {
        get => _paymentAmount;
        set
        {
            if (SetProperty(ref _paymentAmount, value))
            {
                OnPropertyChanged(nameof(RemainingPreview));
            }
        }
    }

    /// <summary>
    /// For example, an outstanding 1000 with a payment of 400 previews 600, and a payment of 1200
    /// previews 0 rather than -200.
    /// </summary>
    public decimal RemainingPreview => Math.Max(0m, _detail.Summary.OutstandingBalance - PaymentAmount);

    public decimal AdjustmentAmount
    {
        get => _adjustmentAmount;
        set => SetProperty(ref _adjustmentAmount, value);
    }

    public string AdjustmentReason
    {
        get => _adjustmentReason;
        set => SetProperty(ref _adjustmentReason, value);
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
            if (SetProperty(ref _isBusy, value))
            {
                // Makes WPF re-evaluate CanExecute, so both save buttons disable at once when a
                // save starts and enable again when it ends.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public ICommand CloseCommand { get; }

    public ICommand SaveManualPaymentCommand { get; }

    public ICommand SaveAdjustmentCommand { get; }

    private async Task LoadAccountingGateAsync()
    {
        try
        {
            var ok = await App.FeatureGate
                .CanUseAccountingLiabilityExtensionsAsync()
                .ConfigureAwait(true);
            _canUseAccountingLiabilityExtensions = ok;
        }
        catch
        {
            // Any failure of the check is treated as not entitled, which shows the upsell instead
            // of the GL columns.
            _canUseAccountingLiabilityExtensions = false;
        }
        finally
        {
            _accountingGateLoaded = true;
            OnPropertyChanged(nameof(ShowGlBatchColumns));
            OnPropertyChanged(nameof(ShowAccountingGlUpsell));
        }
    }

    private void ApplyDetail(PayrollLiabilityDetail detail)
    {
        _detail = detail;
        OnPropertyChanged(nameof(Detail));
        ReplaceCollection(PayrollRuns, detail.PayrollRuns);
        ReplaceCollection(Accruals, detail.PayrollAccruals);
        ReplaceCollection(Components, detail.Components);
        ReplaceCollection(Payments, detail.Payments);
        ReplaceCollection(Adjustments, detail.Adjustments);
        // Resets the payment to the new outstanding balance after each refresh.
        PaymentAmount = Math.Max(0m, detail.Summary.OutstandingBalance);
        // Raised explicitly because the PaymentAmount setter only raises it on a change, yet the
        // balance behind the preview may have changed while the amount did not.
        OnPropertyChanged(nameof(RemainingPreview));
    }

    /// <summary>
    /// Clears and refills the existing instance rather than assigning a new one, so bindings to the
    /// get-only collection properties keep working.
    /// </summary>
    private static void ReplaceCollection<T>(ObservableCollection<T> target, IReadOnlyList<T> source)
    {
        target.Clear();
        foreach (var item in source)
        {
            target.Add(item);
        }
    }

    /// <summary>
    /// Returns false with a status message when the liability cannot be found again; service
    /// exceptions are not caught here and reach the calling save's catch block.
    /// </summary>
    private async Task<bool> ReloadDetailFromServiceAsync()
    {
        var prior = _detail.Summary;
        var due = prior.DueDate.Date;
        // Tries a window of 12 months either side of the due date first, then 2 years either side
        // if the liability is not in the narrower result.
        var narrow = new DateRange(due.AddMonths(-12), due.AddMonths(12));
        var rows = await _liabilityService
            .GetLiabilitiesAsync(_companyId, narrow)
            .ConfigureAwait(true);
        // The id is matched case-insensitively.
        var updated = rows.FirstOrDefault(r =>
            string.Equals(r.LiabilityId, prior.LiabilityId, StringComparison.OrdinalIgnoreCase));
        if (updated == null)
        {
            due = prior.DueDate.Date;
            var wide = new DateRange(due.AddYears(-2), due.AddYears(2));
            var wideRows = await _liabilityService
                .GetLiabilitiesAsync(_companyId, wide)
                .ConfigureAwait(true);
            updated = wideRows.FirstOrDefault(r =>
                string.Equals(r.LiabilityId, prior.LiabilityId, StringComparison.OrdinalIgnoreCase));
        }

        if (updated == null)
        {
            StatusMessage =
                "Saved, but this screen could not reload the updated row. Close and reopen detail from the dashboard.";
            return false;
        }

        // Fetches full detail for the matched row, which is then applied to every collection and
        // the summary.
        var newDetail = await _liabilityService
            .GetLiabilityDetailAsync(_companyId, updated)
            .ConfigureAwait(true);
        ApplyDetail(newDetail);
        return true;
    }

    private async Task SaveManualPaymentAsync()
    {
        IsBusy = true;
        StatusMessage = string.Empty;
        try
        {
            // Records a payment dated today with a fixed electronic method and the balance as it
            // stood before this payment.
            var payment = new PayrollLiabilityManualPaymentRecord
            {
                LiabilityId = _detail.Summary.LiabilityId,
                TaxPeriod = _detail.Summary.Period,
                Amount = PaymentAmount,
                PaymentDate = DateTime.Today,
                PaymentMethod = PaymentMethod.Electronic,
                OutstandingBeforePayment = _detail.Summary.OutstandingBalance
            };
            await _liabilityService
                .RecordLiabilityPaymentAsync(_companyId, payment)
                .ConfigureAwait(true);

            await ReloadDetailFromServiceAsync().ConfigureAwait(true);
            // StatusMessage was cleared before the save, so a non-empty value here can only be the
            // reload's could-not-find message, which is kept instead of the success text.
            StatusMessage = string.IsNullOrEmpty(StatusMessage)
                ? "Manual payment saved and detail refreshed."
                : StatusMessage;
        }
        catch (Exception ex)
        {
            // The error is shown both in the status line and in a dialog.
            StatusMessage = ex.Message;
            await Services.Ui.UiDialogHelper.ShowInfoAsync("Payroll liability", ex.Message)
                .ConfigureAwait(true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task SaveAdjustmentAsync()
    {
        IsBusy = true;
        StatusMessage = string.Empty;
        try
        {
            // A blank or whitespace reason stops the save; the return still runs the finally
            // block, so IsBusy is cleared and the entered amount is kept.
            if (string.IsNullOrWhiteSpace(AdjustmentReason))
            {
                await Services.Ui.UiDialogHelper
                    .ShowInfoAsync("Payroll liability", "Please enter a reason for this adjustment.")
                    .ConfigureAwait(true);
                return;
            }

            var adjustment = new PayrollLiabilityAdjustmentRecord
            {
                LiabilityId = _detail.Summary.LiabilityId,
                AdjustmentAmount = AdjustmentAmount,
                Reason = AdjustmentReason.Trim()
            };

            await _liabilityService
                .RecordLiabilityAdjustmentAsync(_companyId, adjustment)
                .ConfigureAwait(true);

            // Inputs are cleared once the adjustment is recorded, before the reload, so they are
            // cleared even if the reload then cannot find the row; the zero amount also disables
            // the command.
            AdjustmentAmount = 0m;
            AdjustmentReason = string.Empty;
            // The success text is set only when the reload found the row; otherwise the reload's
            // own message stays.
            if (await ReloadDetailFromServiceAsync().ConfigureAwait(true))
            {
                StatusMessage = "Adjustment saved and detail refreshed.";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
            await Services.Ui.UiDialogHelper.ShowInfoAsync("Payroll liability", ex.Message)
                .ConfigureAwait(true);
        }
        finally
        {
            IsBusy = false;
        }
    }
}
