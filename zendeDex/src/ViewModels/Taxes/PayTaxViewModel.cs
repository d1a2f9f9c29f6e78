/*
 * Backs a window for scheduling or recording one company's federal payroll tax deposit. The
 * constructor fills the pick lists and commands and takes an optional pre-filled type, amount,
 * period and liability snapshot. It then starts a background load of stored EFTPS credentials and,
 * unless something was pre-filled, an estimate from the Form 941 or 940 report. Changing the type,
 * year or quarter re-runs that estimate, which overwrites Amount and TaxPeriod. An electronic
 * payment is scheduled through the tax payment service, copied to the clipboard and handed to the
 * EFTPS tab, and the confirmation the user brings back is recorded against the schedule row held
 * in _activeScheduledPaymentId.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Liabilities;
using zendeDex.Models.Eftps;
using zendeDex.Services;
using zendeDex.Resources.Strings;
using System.Windows;

namespace zendeDex.ViewModels.Taxes;

/// <summary>
/// EFTPS deposit scheduling: same stored EIN/PIN as <see cref="TaxPaymentService" />; optional pre-fill from liability reports (read-only).
/// </summary>
public sealed class PayTaxViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly Company _company;
    private readonly IReportService _reportService;
    private readonly ITaxPaymentService _taxPaymentService;
    private EftpsPaymentType _selectedPaymentType;
    private decimal _amount;
    /// <summary>
    /// Defaults to tomorrow, not today.
    /// </summary>
    private DateTime _paymentDate = DateTime.Today.AddDays(1);
    private int _selectedYear = DateTime.Today.Year;
    /// <summary>
    /// Maps the current month to its calendar quarter: May gives (5 - 1) / 3 + 1 = 2, and December
    /// gives 11 / 3 + 1 = 4.
    /// </summary>
    private int _selectedQuarter = (DateTime.Today.Month - 1) / 3 + 1;
    private string _taxPeriod = string.Empty;
    private string _ein = string.Empty;
    private string _eftpsPin = string.Empty;
    private string _eftpsInternetPassword = string.Empty;
    private bool _saveCredentials = true;
    private PaymentMethod _selectedPaymentMethod;
    private string _ownerCheckNumber = string.Empty;
    private string _ownerCheckBankAccount = string.Empty;
    private string _ownerCheckMemo = string.Empty;
    private string _externalEftpsConfirmation = string.Empty;
    private bool _isBusy;
    private string _confirmationNumber = string.Empty;
    private string _eftpsStatus = string.Empty;
    private string _depositCadence = string.Empty;
    private string _statusMessage = string.Empty;
    /// <summary>
    /// True when the caller pre-filled a type, amount or period, so the startup estimate does not
    /// overwrite those values.
    /// </summary>
    private readonly bool _skipInitialEstimate;

    /// <summary>
    /// Captured once when the window opens and never refreshed, so its paid, scheduled and
    /// remaining figures can fall behind the report totals.
    /// </summary>
    private readonly TaxLiabilityPaymentContext? _taxLiabilityContext;
    private readonly bool _guidedAutoPayMode;
    private readonly bool _openEftpsTabOnLoad;

    /// <summary>Set after opening EFTPS for the same schedule row; passed along when the payment is recorded.</summary>
    private Guid? _activeScheduledPaymentId;

    /// <summary>
    /// Called by CloseCommand and after a successful record in guided mode.
    /// </summary>
    private readonly Action _closeWindow;

    public PayTaxViewModel(
        Guid companyId,
        Company company,
        IReportService reportService,
        ITaxPaymentService taxPaymentService,
        Action closeWindow,
        EftpsPaymentType? initialPaymentType = null,
        decimal? initialAmount = null,
        string? initialTaxPeriod = null,
        zendeDex.Models.Deposits.DepositFrequencyType? initialExpectedFrequency = null,
        bool initialNextDayRequired = false,
        TaxLiabilityPaymentContext? taxLiabilityContext = null,
        Guid? linkedScheduledPaymentId = null,
        bool openEftpsTabOnLoad = false,
        bool guidedAutoPayMode = false)
    {
        _companyId = companyId;
        _company = company;
        _reportService = reportService;
        _taxPaymentService = taxPaymentService;
        _closeWindow = closeWindow;
        _taxLiabilityContext = taxLiabilityContext;
        _activeScheduledPaymentId = linkedScheduledPaymentId;
        _openEftpsTabOnLoad = openEftpsTabOnLoad;
        _guidedAutoPayMode = guidedAutoPayMode;

        PaymentTypes = new ObservableCollection<EftpsPaymentType>
        {
            EftpsPaymentType.Form941Deposit,
            EftpsPaymentType.Form941BalanceDue,
            EftpsPaymentType.Form940Annual,
            EftpsPaymentType.FederalPayrollTaxLiability
        };

        PaymentMethods = new ObservableCollection<PaymentMethod>
        {
            PaymentMethod.Electronic,
            PaymentMethod.OwnerCheck
        };

        // The current year and the two before it; _selectedYear starts at the first entry.
        Years = new ObservableCollection<int>
        {
            DateTime.Today.Year,
            DateTime.Today.Year - 1,
            DateTime.Today.Year - 2
        };

        Quarters = new ObservableCollection<int>
        {
            1, 2, 3, 4
        };

        // A null company EIN becomes empty, and an empty EIN makes LoadCredentialsAndEstimateAsync
        // skip the credential lookup.
        EIN = company.EIN ?? string.Empty;

        // Both PaymentMethods entries pass the method test, so for either of them this command is
        // gated only by IsBusy.
        SchedulePaymentCommand = new AsyncRelayCommand(
            SchedulePaymentAsync,
            _ => !IsBusy && (SelectedPaymentMethod == PaymentMethod.OwnerCheck || SelectedPaymentMethod == PaymentMethod.Electronic));

        // Needs a positive amount, so a zero estimate or a clamped negative pre-fill keeps this
        // disabled until Amount changes.
        StartEftpsPaymentCommand = new AsyncRelayCommand(
            StartEftpsPaymentAsync,
            _ => !IsBusy && SelectedPaymentMethod == PaymentMethod.Electronic && Amount > 0);
        EstimateLiabilityCommand = new AsyncRelayCommand(
            EstimateLiabilityAsync,
            _ => !IsBusy);
        // Enabled only while the snapshot's period key matches the selected type, year and
        // quarter.
        UseRemainingFromSnapshotCommand = new RelayCommand(
            ApplyRemainingFromSnapshot,
            () => ShowLiabilityPaymentContext);
        CloseCommand = new RelayCommand(_closeWindow);
        OpenIrsEftpsCommand = new RelayCommand(OpenIrsEftpsWebsite, () => !IsBusy);
        CopyEftpsPaymentDetailsCommand = new RelayCommand(CopyEftpsPaymentDetailsToClipboard, () => !IsBusy);
        // Recording also needs a non-blank confirmation, which is trimmed before it is sent.
        RecordExternalEftpsPaymentCommand = new AsyncRelayCommand(
            RecordExternalEftpsPaymentAsync,
            _ => !IsBusy && SelectedPaymentMethod == PaymentMethod.Electronic &&
                 Amount > 0 &&
                 !string.IsNullOrWhiteSpace(ExternalEftpsConfirmation));

        // Only the field is set, so no PropertyChanged is raised for SelectedPaymentType here.
        if (initialPaymentType.HasValue)
        {
            // The backing field is assigned directly, because the SelectedPaymentType setter would
            // start its own estimate and overwrite the caller's amount and period.
            _selectedPaymentType = initialPaymentType.Value;
        }

        if (initialAmount.HasValue)
        {
            // Negative values are clamped to zero and the rest rounded to cents away from zero:
            // 12.345 becomes 12.35, and -5 becomes 0.
            Amount = Math.Round(Math.Max(0m, initialAmount.Value), 2, MidpointRounding.AwayFromZero);
        }

        if (!string.IsNullOrWhiteSpace(initialTaxPeriod))
        {
            TaxPeriod = initialTaxPeriod.Trim();
        }

        if (initialExpectedFrequency.HasValue)
        {
            // The next-day flag only takes effect when a frequency is also supplied; otherwise
            // DepositCadence stays empty.
            DepositCadence = initialNextDayRequired
                ? "Next-Day deposit required due to 100,000+ federal tax trigger."
                : $"Expected deposit cadence: {initialExpectedFrequency.Value}.";
        }

        // Any single pre-filled value is enough to suppress the startup estimate for all of them.
        _skipInitialEstimate = initialPaymentType.HasValue || initialAmount.HasValue || !string.IsNullOrWhiteSpace(initialTaxPeriod);
        // Tells bindings to read snapshot visibility and help text for the initial type, year and
        // quarter.
        RefreshTaxLiabilityContextUi();
        // Not awaited, so the constructor returns before credentials arrive; that method catches
        // its own exceptions.
        _ = LoadCredentialsAndEstimateAsync();
    }

    public ObservableCollection<EftpsPaymentType> PaymentTypes { get; }

    public ObservableCollection<PaymentMethod> PaymentMethods { get; }

    public ObservableCollection<int> Years { get; }

    public ObservableCollection<int> Quarters { get; }

    public EftpsPaymentType SelectedPaymentType
    {
        get => _selectedPaymentType;
        set
        {
            // SetProperty reports no change when the same type is selected again, so the estimate
            // does not re-run.
            if (!SetProperty(ref _selectedPaymentType, value))
            {
                return;
            }

            OnPropertyChanged(nameof(IsQuarterApplicable));
            RefreshTaxLiabilityContextUi();
            CommandManager.InvalidateRequerySuggested();
            // Not awaited, so Amount and TaxPeriod are replaced by the report values even if the
            // user had typed their own.
            _ = EstimateLiabilityAsync();
        }
    }

    public decimal Amount
    {
        get => _amount;
        set
        {
            // StartEftpsPaymentCommand and RecordExternalEftpsPaymentCommand both test Amount > 0,
            // so their enabled state is re-evaluated on each change.
            if (SetProperty(ref _amount, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public DateTime PaymentDate
    {
        get => _paymentDate;
        set => SetProperty(ref _paymentDate, value);
    }

    public int SelectedYear
    {
        get => _selectedYear;
        set
        {
            if (!SetProperty(ref _selectedYear, value))
            {
                return;
            }

            RefreshTaxLiabilityContextUi();
            CommandManager.InvalidateRequerySuggested();
            _ = EstimateLiabilityAsync();
        }
    }

    public int SelectedQuarter
    {
        get => _selectedQuarter;
        set
        {
            if (!SetProperty(ref _selectedQuarter, value))
            {
                return;
            }

            RefreshTaxLiabilityContextUi();
            CommandManager.InvalidateRequerySuggested();
            _ = EstimateLiabilityAsync();
        }
    }

    /// <summary>
    /// Only the two Form 941 types are filed per quarter; the view can hide the quarter picker for
    /// the others.
    /// </summary>
    public bool IsQuarterApplicable => SelectedPaymentType is EftpsPaymentType.Form941Deposit or EftpsPaymentType.Form941BalanceDue;

    /// <summary>True when EFTPS window was opened with quarterly 941 liability context and Amount can be anchored to the snapshot.</summary>
    public bool ShowLiabilityPaymentContext =>
        _taxLiabilityContext != null &&
        string.IsNullOrEmpty(_taxLiabilityContext.StateCode) &&
        IsFederalSnapshotPeriodMatch;

    /// <summary>
    /// Builds the period key for the selected type and compares it, ignoring case, with the
    /// snapshot's key. With year Y and quarter 3, a 941 type gives "Y-Q3" and Form940Annual gives
    /// "Y-Annual". FederalPayrollTaxLiability never matches.
    /// </summary>
    private bool IsFederalSnapshotPeriodMatch
    {
        get
        {
            if (_taxLiabilityContext is null)
            {
                return false;
            }

            return SelectedPaymentType switch
            {
                EftpsPaymentType.Form941Deposit or EftpsPaymentType.Form941BalanceDue =>
                    string.Equals(
                        $"{SelectedYear}-Q{SelectedQuarter}",
                        _taxLiabilityContext.SnapshotPeriodKey,
                        StringComparison.OrdinalIgnoreCase),
                EftpsPaymentType.Form940Annual =>
                    string.Equals(
                        $"{SelectedYear}-Annual",
                        _taxLiabilityContext.SnapshotPeriodKey,
                        StringComparison.OrdinalIgnoreCase),
                _ => false
            };
        }
    }

    /// <summary>
    /// Currency values use the current culture's format; when no snapshot was passed the text is
    /// empty.
    /// </summary>
    public string LiabilityContextHelpText => _taxLiabilityContext is null
        ? string.Empty
        : $"Liability snapshot: due {_taxLiabilityContext.AmountDue:C}, paid {_taxLiabilityContext.AmountPaid:C}, scheduled {_taxLiabilityContext.AmountScheduled:C}, remaining {_taxLiabilityContext.RemainingToPay:C}.";

    public string TaxPeriod
    {
        get => _taxPeriod;
        set => SetProperty(ref _taxPeriod, value);
    }

    public string EIN
    {
        get => _ein;
        set => SetProperty(ref _ein, value);
    }

    public string EftpsPin
    {
        get => _eftpsPin;
        set => SetProperty(ref _eftpsPin, value);
    }

    public string EftpsInternetPassword
    {
        get => _eftpsInternetPassword;
        set => SetProperty(ref _eftpsInternetPassword, value);
    }

    public bool SaveCredentials
    {
        get => _saveCredentials;
        set => SetProperty(ref _saveCredentials, value);
    }

    public PaymentMethod SelectedPaymentMethod
    {
        get => _selectedPaymentMethod;
        set
        {
            // The three derived flags have no backing fields, so their change events are raised
            // here along with the command requery.
            if (SetProperty(ref _selectedPaymentMethod, value))
            {
                OnPropertyChanged(nameof(IsElectronicPayment));
                OnPropertyChanged(nameof(IsOwnerCheckPayment));
                OnPropertyChanged(nameof(ShowElectronicScheduleReplacedByEftpsHint));
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    /// <summary>Guided modal flow from scheduled payments (Electronic only).</summary>
    public bool GuidedAutoPayMode => _guidedAutoPayMode;

    /// <summary>Selects the EFTPS dialog tab (1) when the window is shown.</summary>
    public bool OpenEftpsTabOnLoad => _openEftpsTabOnLoad;

    /// <summary>Set when Record succeeds (history row may be missing).</summary>
    public bool LastRecordSucceeded { get; private set; }

    public bool IsElectronicPayment => SelectedPaymentMethod == PaymentMethod.Electronic;

    public bool IsOwnerCheckPayment => SelectedPaymentMethod == PaymentMethod.OwnerCheck;

    /// <summary>Full Payments-tab schedule row is Electronic-only; hide it in guided EFTPS context.</summary>
    public bool ShowElectronicScheduleReplacedByEftpsHint =>
        SelectedPaymentMethod == PaymentMethod.Electronic && !_guidedAutoPayMode;

    public bool ShowStartEftpsPaymentButton => SelectedPaymentMethod == PaymentMethod.Electronic;

    public string OwnerCheckNumber
    {
        get => _ownerCheckNumber;
        set => SetProperty(ref _ownerCheckNumber, value);
    }

    public string OwnerCheckBankAccount
    {
        get => _ownerCheckBankAccount;
        set => SetProperty(ref _ownerCheckBankAccount, value);
    }

    public string OwnerCheckMemo
    {
        get => _ownerCheckMemo;
        set => SetProperty(ref _ownerCheckMemo, value);
    }

    public string ConfirmationNumber
    {
        get => _confirmationNumber;
        private set => SetProperty(ref _confirmationNumber, value);
    }

    public string EftpsStatus
    {
        get => _eftpsStatus;
        private set => SetProperty(ref _eftpsStatus, value);
    }

    public string DepositCadence
    {
        get => _depositCadence;
        private set => SetProperty(ref _depositCadence, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// Lets the view post a message into the same status line the operations use.
    /// </summary>
    public void SetStatusMessage(string message) => StatusMessage = message;

    public bool IsBusy
    {
        get => _isBusy;
        // Every async command tests IsBusy, so a change re-evaluates whether they can run.
        private set
        {
            if (SetProperty(ref _isBusy, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public ICommand SchedulePaymentCommand { get; }
    public ICommand StartEftpsPaymentCommand { get; }
    public ICommand EstimateLiabilityCommand { get; }
    public ICommand UseRemainingFromSnapshotCommand { get; }
    public ICommand CloseCommand { get; }
    public ICommand OpenIrsEftpsCommand { get; }
    public ICommand CopyEftpsPaymentDetailsCommand { get; }
    public ICommand RecordExternalEftpsPaymentCommand { get; }

    public string ExternalEftpsConfirmation
    {
        get => _externalEftpsConfirmation;
        set
        {
            // Re-evaluates RecordExternalEftpsPaymentCommand, whose enabled state depends on this
            // text being non-blank.
            if (SetProperty(ref _externalEftpsConfirmation, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    /// <summary>
    /// Both properties are computed from the snapshot, type, year and quarter, so bindings only
    /// refresh when these events are raised.
    /// </summary>
    private void RefreshTaxLiabilityContextUi()
    {
        OnPropertyChanged(nameof(ShowLiabilityPaymentContext));
        OnPropertyChanged(nameof(LiabilityContextHelpText));
    }

    /// <summary>
    /// Uses RemainingToPay from the snapshot taken when the window opened, not the current report
    /// total. A remaining 1,234.565 becomes 1,234.57.
    /// </summary>
    private void ApplyRemainingFromSnapshot()
    {
        if (_taxLiabilityContext is null)
        {
            return;
        }

        Amount = Math.Round(_taxLiabilityContext.RemainingToPay, 2, MidpointRounding.AwayFromZero);
        StatusMessage = "Amount set to remaining liability from when you opened this window (includes scheduled payments).";
    }

    /// <summary>
    /// The startup step: credentials come first, then the estimate unless _skipInitialEstimate is
    /// set.
    /// </summary>
    private async Task LoadCredentialsAndEstimateAsync()
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(EIN))
            {
                var creds = await _taxPaymentService.LoadCredentialsAsync(EIN);
                // When nothing is stored for this EIN, the PIN and password fields keep their
                // empty defaults.
                if (creds is not null)
                {
                    EftpsPin = creds.EftpsPin;
                    EftpsInternetPassword = creds.EftpsInternetPassword;
                }
            }

            if (!_skipInitialEstimate)
            {
                await EstimateLiabilityAsync();
            }
        }
        catch
        {
            // non-fatal
        }
    }

    /// <summary>
    /// Sets Amount and TaxPeriod from the report for the selected type, then picks a status message
    /// based on whether the snapshot matches the period.
    /// </summary>
    private async Task EstimateLiabilityAsync()
    {
        // The busy flag disables every async command while a report is being generated.
        IsBusy = true;
        StatusMessage = string.Empty;
        try
        {
            switch (SelectedPaymentType)
            {
                case EftpsPaymentType.Form941Deposit:
                case EftpsPaymentType.Form941BalanceDue:
                {
                    var report = await _reportService.GenerateForm941Async(_companyId, SelectedYear, SelectedQuarter);
                    // The report total is rounded to cents, away from zero, before it replaces
                    // Amount.
                    var total = Math.Round(report.TotalTaxLiability, 2, MidpointRounding.AwayFromZero);
                    Amount = total;
                    TaxPeriod = $"{SelectedYear}-Q{SelectedQuarter}";
                    // The snapshot breakdown is shown only when the snapshot matches the period;
                    // otherwise a generic message is used.
                    if (ShowLiabilityPaymentContext && _taxLiabilityContext is not null)
                    {
                        StatusMessage =
                            $"Form 941 quarter total: {total:C}. Completed: {_taxLiabilityContext.AmountPaid:C}, scheduled: {_taxLiabilityContext.AmountScheduled:C}. Remaining when you opened liabilities: {_taxLiabilityContext.RemainingToPay:C}. Use \"Apply remaining from snapshot\" to prefill that amount.";
                    }
                    else
                    {
                        StatusMessage = "Amount pre-filled from current tax liability summary where applicable.";
                    }
                    break;
                }

                case EftpsPaymentType.Form940Annual:
                {
                    var report = await _reportService.GenerateForm940Async(_companyId, SelectedYear);
                    var total = Math.Round(report.TotalDue, 2, MidpointRounding.AwayFromZero);
                    Amount = total;
                    TaxPeriod = $"{SelectedYear}-Annual";
                    if (ShowLiabilityPaymentContext && _taxLiabilityContext is not null)
                    {
                        StatusMessage =
                            $"Form 940 annual total: {total:C}. Completed: {_taxLiabilityContext.AmountPaid:C}, scheduled: {_taxLiabilityContext.AmountScheduled:C}. Remaining when you opened liabilities: {_taxLiabilityContext.RemainingToPay:C}. Use \"Apply remaining from snapshot\" to prefill that amount.";
                    }
                    else
                    {
                        StatusMessage = "Amount pre-filled from current tax liability summary where applicable.";
                    }
                    break;
                }

                default:
                    // No report is generated for this type, so Amount keeps its current value and
                    // only the period is reset.
                    TaxPeriod = $"{SelectedYear}-General";
                    StatusMessage = "Amount pre-filled from current tax liability summary where applicable.";
                    break;
            }
        }
        catch (Exception ex)
        {
            // A report failure leaves Amount and TaxPeriod as they were and shows the exception
            // message.
            StatusMessage = "Could not pre-fill liability: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Raised after a successful electronic schedule, and in guided mode, so the view can switch to
    /// its EFTPS tab.
    /// </summary>
    public event Action? NavigateToEftpsTabRequested;

    /// <summary>
    /// Schedules an Electronic payment with the current form values and credentials;
    /// SaveCredentials decides whether the service keeps them.
    /// </summary>
    private async Task StartEftpsPaymentAsync()
    {
        IsBusy = true;
        StatusMessage = string.Empty;
        try
        {
            var request = BuildPaymentRequest();
            var credentials = BuildCredentials();

            var (result, historyEntry) = await _taxPaymentService.SchedulePaymentAsync(
                _companyId,
                request,
                credentials,
                SaveCredentials,
                PaymentMethod.Electronic);

            // On failure only the service message is shown; the clipboard, schedule row and tab
            // are left alone.
            if (!result.Success)
            {
                StatusMessage = result.Message;
                return;
            }

            // This sets a "copied" status, which the next line replaces with the service message.
            CopyEftpsPaymentDetailsToClipboard();
            StatusMessage = result.Message;
            // An existing row id, passed in by the caller or set by an earlier run, is kept, so a
            // later record links to the first row.
            if (historyEntry is not null &&
                _activeScheduledPaymentId is null)
            {
                _activeScheduledPaymentId = historyEntry.Id;
            }
            NavigateToEftpsTabRequested?.Invoke();
            if (_guidedAutoPayMode)
            {
                // In guided mode the guidance step text replaces the service message.
                StatusMessage = AppResources.PayTax_GuidedAutoPayEftpsStep;
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not start EFTPS payment: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Electronic payments are handed to StartEftpsPaymentAsync; the rest of this method records an
    /// owner check with its check number, bank account and memo.
    /// </summary>
    private async Task SchedulePaymentAsync()
    {
        IsBusy = true;
        StatusMessage = string.Empty;
        try
        {
            if (SelectedPaymentMethod == PaymentMethod.Electronic)
            {
                await StartEftpsPaymentAsync();
                return;
            }

            var request = BuildPaymentRequest();
            var credentials = BuildCredentials();

            var (result, historyEntry) = await _taxPaymentService.SchedulePaymentAsync(
                _companyId,
                request,
                credentials,
                SaveCredentials,
                PaymentMethod.OwnerCheck,
                checkNumber: OwnerCheckNumber,
                bankAccount: OwnerCheckBankAccount,
                memo: OwnerCheckMemo);

            // The confirmation and status are shown even when the service reports failure.
            ConfirmationNumber = result.ConfirmationNumber;
            EftpsStatus = result.Status.ToString();
            if (result.Success)
            {
                StatusMessage = "Owner check recorded. Confirmation: " + result.ConfirmationNumber;
                // The call can succeed without a history row; the message then says so.
                if (historyEntry == null)
                {
                    StatusMessage += " (history row not created).";
                }
            }
            else
            {
                StatusMessage = "Payment scheduling failed: " + result.Message;
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Scheduling failed: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// A blank TaxPeriod falls back to the default key for the selected type, year and quarter;
    /// otherwise the text is trimmed.
    /// </summary>
    private EftpsPaymentRequest BuildPaymentRequest()
    {
        return new EftpsPaymentRequest
        {
            PaymentType = SelectedPaymentType,
            Amount = Amount,
            PaymentDate = PaymentDate,
            TaxPeriod = string.IsNullOrWhiteSpace(TaxPeriod) ? BuildDefaultTaxPeriod() : TaxPeriod.Trim(),
            EIN = EIN
        };
    }

    /// <summary>
    /// LastUpdated is stamped in UTC at the moment the request is built.
    /// </summary>
    private EftpsCredentials BuildCredentials()
    {
        return new EftpsCredentials
        {
            EIN = EIN,
            EftpsPin = EftpsPin,
            EftpsInternetPassword = EftpsInternetPassword,
            LastUpdated = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Produces the same key formats the estimate writes and the snapshot comparison expects:
    /// "Y-Q2" for a 941 type in quarter 2, "Y-Annual" for Form 940, and "Y-General" for anything
    /// else.
    /// </summary>
    private string BuildDefaultTaxPeriod()
    {
        return SelectedPaymentType switch
        {
            EftpsPaymentType.Form941Deposit or EftpsPaymentType.Form941BalanceDue => $"{SelectedYear}-Q{SelectedQuarter}",
            EftpsPaymentType.Form940Annual => $"{SelectedYear}-Annual",
            _ => $"{SelectedYear}-General"
        };
    }

    private void OpenIrsEftpsWebsite()
    {
        try
        {
            // UseShellExecute hands the address to the system's default browser rather than
            // starting it as a program.
            var psi = new ProcessStartInfo
            {
                FileName = "https://www.eftps.gov/eftps/",
                UseShellExecute = true
            };
            Process.Start(psi);
            StatusMessage = AppResources.PayTax_OpenedEftpsBrowser;
        }
        catch (Exception ex)
        {
            // A failure to launch is only reported in the status line; nothing is thrown to the
            // caller.
            StatusMessage = AppResources.PayTax_OpenEftpsFailed + ": " + ex.Message;
        }
    }

    private void CopyEftpsPaymentDetailsToClipboard()
    {
        try
        {
            var text = BuildEftpsPaymentClipboardText();
            // Clipboard access can throw, for example when another process holds the clipboard;
            // that is caught and reported below.
            System.Windows.Clipboard.SetText(text);
            StatusMessage = AppResources.PayTax_CopiedPaymentDetails;
        }
        catch (Exception ex)
        {
            StatusMessage = AppResources.PayTax_CopyFailed + ": " + ex.Message;
        }
    }

    private string BuildEftpsPaymentClipboardText()
    {
        // Uses the same fallback period as BuildPaymentRequest, so the copied text matches what
        // was scheduled.
        var period = string.IsNullOrWhiteSpace(TaxPeriod) ? BuildDefaultTaxPeriod() : TaxPeriod.Trim();
        // The legal name is preferred, and the company's Name is used when it is blank.
        var companyLabel = string.IsNullOrWhiteSpace(_company.LegalName)
            ? _company.Name
            : _company.LegalName;
        // One field per CRLF-terminated line; Amount uses the culture's currency format and the
        // date its short date format.
        return $"{AppResources.PayTax_ClipboardHeader}\r\n" +
               $"EIN: {(EIN ?? string.Empty).Trim()}\r\n" +
               $"{AppResources.PayTax_ClipboardPaymentType}: {SelectedPaymentType}\r\n" +
               $"{AppResources.PayTax_ClipboardAmount}: {Amount:C}\r\n" +
               $"{AppResources.PayTax_ClipboardTaxPeriod}: {period}\r\n" +
               $"{AppResources.PayTax_ClipboardPaymentDate}: {PaymentDate:d}\r\n" +
               $"{AppResources.PayTax_ClipboardCompany}: {companyLabel}\r\n";
    }

    /// <summary>Guided flow: prefill schedule (if needed), copy details, land on EFTPS tab.</summary>
    public async Task PrepareGuidedAutoPayAsync()
    {
        // Does nothing outside guided mode.
        if (!_guidedAutoPayMode)
        {
            return;
        }

        // Guided flow is Electronic only, so the method is forced before any scheduling.
        SelectedPaymentMethod = PaymentMethod.Electronic;

        // With no schedule row yet, StartEftpsPaymentAsync does the scheduling, copying and
        // navigation in one step.
        if (_activeScheduledPaymentId is null)
        {
            await StartEftpsPaymentAsync();
            return;
        }

        // A row already exists, so only the copy, guidance message and tab switch are repeated,
        // and no second schedule is created.
        CopyEftpsPaymentDetailsToClipboard();
        StatusMessage = AppResources.PayTax_GuidedAutoPayEftpsStep;
        NavigateToEftpsTabRequested?.Invoke();
    }

    private async Task RecordExternalEftpsPaymentAsync()
    {
        IsBusy = true;
        StatusMessage = string.Empty;
        try
        {
            // Built the same way as BuildPaymentRequest, with the same period fallback.
            var request = new EftpsPaymentRequest
            {
                PaymentType = SelectedPaymentType,
                Amount = Amount,
                PaymentDate = PaymentDate,
                TaxPeriod = string.IsNullOrWhiteSpace(TaxPeriod) ? BuildDefaultTaxPeriod() : TaxPeriod.Trim(),
                EIN = EIN
            };

            // Links the external confirmation to _activeScheduledPaymentId, which may be null when
            // no schedule was made in this window.
            var (result, historyEntry) = await _taxPaymentService.RecordExternalEftpsPaymentAsync(
                _companyId,
                request,
                ExternalEftpsConfirmation.Trim(),
                _activeScheduledPaymentId);

            // The confirmation and status are shown whether or not the record succeeded.
            ConfirmationNumber = result.ConfirmationNumber;
            EftpsStatus = result.Status.ToString();
            if (result.Success)
            {
                // Once set, this flag stays true for the life of the view model.
                LastRecordSucceeded = true;
                StatusMessage = AppResources.PayTax_RecordedRealEftps;
                if (historyEntry == null)
                {
                    StatusMessage += " " + AppResources.PayTax_HistoryRowMissing;
                }

                if (_guidedAutoPayMode)
                {
                    // In guided mode the window closes on success; the finally block still clears
                    // IsBusy.
                    _closeWindow();
                    return;
                }
            }
            else
            {
                StatusMessage = result.Message;
            }
        }
        catch (Exception ex)
        {
            StatusMessage = AppResources.PayTax_RecordFailed + ": " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }
}
