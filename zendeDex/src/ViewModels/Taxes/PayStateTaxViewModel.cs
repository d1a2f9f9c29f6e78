/*
 * Backs a window for paying a company's state withholding or SUTA tax, either by starting an
 * electronic portal run or by recording an owner check. The constructor fills the form from
 * optional starting values, then loads saved portal credentials for the chosen state. It pre-fills
 * the amount by estimating liability only when no starting values were given. Changing the state
 * reloads credentials, and changing the type, year or quarter re-estimates. Payment actions turn
 * the current form into a StatePaymentRequest for ITaxPaymentService, and IsBusy disables commands
 * while they run. An electronic run copies details to the clipboard, keeps the payment-history id
 * it created and asks the host to show the portal tab; the portal confirmation is later recorded
 * against that id.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.StateTax;
using zendeDex.Models.Reports;
using zendeDex.Services;
using zendeDex.Services.Compliance;
using zendeDex.Models.Deposits;
using zendeDex.Models.Liabilities;
using zendeDex.Resources.Strings;

namespace zendeDex.ViewModels.Taxes;

public sealed class PayStateTaxViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly Company _company;
    private readonly IReportService _reportService;
    private readonly ITaxPaymentService _taxPaymentService;
    private readonly Action _closeWindow;
    /// <summary>
    /// Only a starting value: the constructor always assigns SelectedStateCode, whose setter
    /// normalizes it through StateComplianceCatalog.
    /// </summary>
    private string _selectedStateCode = "NC";
    private StateTaxPaymentType _selectedPaymentType = StateTaxPaymentType.Withholding;
    private decimal _amount;
    /// <summary>
    /// The payment date defaults to tomorrow.
    /// </summary>
    private DateTime _paymentDate = DateTime.Today.AddDays(1);
    private int _selectedYear = DateTime.Today.Year;
    /// <summary>
    /// Quarter from the month: month 1 to 3 gives 1, and month 8 gives (8 - 1) / 3 + 1 = 3.
    /// </summary>
    private int _selectedQuarter = (DateTime.Today.Month - 1) / 3 + 1;
    private string _taxPeriod = string.Empty;
    private string _accountIdOrRegistrationId = string.Empty;
    private string _username = string.Empty;
    private string _password = string.Empty;
    private bool _saveCredentials = true;
    private PaymentMethod _selectedPaymentMethod = PaymentMethod.Electronic;
    private string _ownerCheckNumber = string.Empty;
    private string _ownerCheckBankAccount = string.Empty;
    private string _ownerCheckMemo = string.Empty;
    private string _externalPortalConfirmation = string.Empty;
    private string _confirmationNumber = string.Empty;
    private string _portalStatus = string.Empty;
    private string _depositCadence = string.Empty;
    private string _statusMessage = string.Empty;
    private bool _isBusy;
    /// <summary>
    /// True when the caller supplied a state, type, amount or period, so the first credential load
    /// does not run an estimate that would overwrite those values.
    /// </summary>
    private readonly bool _skipInitialEstimate;
    private readonly TaxLiabilityPaymentContext? _taxLiabilityContext;
    /// <summary>
    /// The payment-history row this window works on. It is seeded from the caller's linked id or
    /// set by the first successful electronic start, and it is passed along when the external
    /// confirmation is recorded.
    /// </summary>
    private Guid? _activeScheduledPaymentId;
    private readonly bool _guidedAutoPayMode;
    private readonly bool _openPortalTabOnLoad;

    public PayStateTaxViewModel(
        Guid companyId,
        Company company,
        IReportService reportService,
        ITaxPaymentService taxPaymentService,
        Action closeWindow,
        string? initialStateCode = null,
        StateTaxPaymentType? initialPaymentType = null,
        decimal? initialAmount = null,
        string? initialTaxPeriod = null,
        DepositFrequencyType? initialExpectedFrequency = null,
        TaxLiabilityPaymentContext? taxLiabilityContext = null,
        Guid? linkedScheduledPaymentId = null,
        bool openPortalTabOnLoad = false,
        bool guidedAutoPayMode = false)
    {
        _companyId = companyId;
        _company = company;
        _reportService = reportService;
        _taxPaymentService = taxPaymentService;
        _closeWindow = closeWindow;
        _taxLiabilityContext = taxLiabilityContext;
        _activeScheduledPaymentId = linkedScheduledPaymentId;
        _openPortalTabOnLoad = openPortalTabOnLoad;
        _guidedAutoPayMode = guidedAutoPayMode;

        States = new ObservableCollection<string>(StateComplianceCatalog.SupportedStateCodes);
        PaymentTypes = new ObservableCollection<StateTaxPaymentType> { StateTaxPaymentType.Withholding, StateTaxPaymentType.Suta };
        PaymentMethods = new ObservableCollection<PaymentMethod> { PaymentMethod.Electronic, PaymentMethod.OwnerCheck };
        // Offers only the current year and the two before it.
        Years = new ObservableCollection<int> { DateTime.Today.Year, DateTime.Today.Year - 1, DateTime.Today.Year - 2 };
        Quarters = new ObservableCollection<int> { 1, 2, 3, 4 };

        // Gated only on IsBusy, because the electronic choice is routed to StartStatePaymentAsync
        // inside the handler.
        SchedulePaymentCommand = new AsyncRelayCommand(SchedulePaymentAsync, _ => !IsBusy);
        // Starting a portal run needs the electronic method and an amount above zero; an amount of
        // 0 keeps the button disabled.
        StartStatePaymentCommand = new AsyncRelayCommand(
            StartStatePaymentAsync,
            _ => !IsBusy && SelectedPaymentMethod == PaymentMethod.Electronic && Amount > 0);
        EstimateLiabilityCommand = new AsyncRelayCommand(EstimateLiabilityAsync, _ => !IsBusy);
        // Enabled only while the snapshot's state and period match the current selection, so a
        // snapshot amount is never applied to another period.
        UseRemainingFromSnapshotCommand = new RelayCommand(ApplyRemainingFromSnapshot, () => ShowLiabilityPaymentContext);
        CloseCommand = new RelayCommand(_closeWindow);
        CopyStatePaymentDetailsCommand = new RelayCommand(() => CopyStatePaymentDetailsToClipboard(), () => !IsBusy);
        // The ExternalPortalConfirmation setter asks for a requery, so this check is re-evaluated
        // as the confirmation is typed.
        RecordExternalStatePaymentCommand = new AsyncRelayCommand(
            RecordExternalStatePaymentAsync,
            _ => !IsBusy && SelectedPaymentMethod == PaymentMethod.Electronic
                         && Amount > 0
                         && !string.IsNullOrWhiteSpace(ExternalPortalConfirmation));

        // The caller's code is upper-cased before the membership check. A code that is not in
        // States falls back to the company's own state, normalized by the catalog.
        if (!string.IsNullOrWhiteSpace(initialStateCode) && States.Contains(initialStateCode.ToUpperInvariant()))
        {
            SelectedStateCode = initialStateCode.ToUpperInvariant();
        }
        else
        {
            SelectedStateCode = StateComplianceCatalog.NormalizeOrDefault(company.State);
        }

        if (initialPaymentType.HasValue)
        {
            SelectedPaymentType = initialPaymentType.Value;
        }

        if (initialAmount.HasValue)
        {
            // Negative amounts become 0 before rounding to cents: -3 gives 0, and 12.345 gives
            // 12.35 with away-from-zero rounding.
            Amount = decimal.Round(Math.Max(0m, initialAmount.Value), 2, MidpointRounding.AwayFromZero);
        }

        if (!string.IsNullOrWhiteSpace(initialTaxPeriod))
        {
            TaxPeriod = initialTaxPeriod.Trim();
        }

        if (initialExpectedFrequency.HasValue)
        {
            // DepositCadence is assigned only here, so it stays empty unless the caller passed an
            // expected frequency.
            DepositCadence = $"Expected deposit cadence: {initialExpectedFrequency.Value}.";
        }

        // Any one supplied starting value is enough to skip the automatic estimate. A blank period
        // string does not count.
        _skipInitialEstimate = !string.IsNullOrWhiteSpace(initialStateCode) || initialPaymentType.HasValue
                                                             || initialAmount.HasValue
                                                             || !string.IsNullOrWhiteSpace(initialTaxPeriod);

        RefreshTaxLiabilityContextUi();

        // Fire-and-forget: exceptions are swallowed inside the load. With starting values the
        // resolved state is passed; otherwise the raw company state is passed, and the load
        // ignores it unless it is in States.
        _ = LoadCredentialsAndEstimateAsync(_skipInitialEstimate ? SelectedStateCode : company.State);
    }

    public ObservableCollection<string> States { get; }
    public ObservableCollection<StateTaxPaymentType> PaymentTypes { get; }
    public ObservableCollection<PaymentMethod> PaymentMethods { get; }
    public ObservableCollection<int> Years { get; }
    public ObservableCollection<int> Quarters { get; }

    public string OptimizedStatesDisplay =>
        string.Join(", ", StateComplianceCatalog.StateFilingOptimizedCodes);

    /// <summary>
    /// Except is a set difference, compared case-insensitively, so it also drops duplicate codes
    /// from the result.
    /// </summary>
    public string GenericStatesDisplay =>
        string.Join(
            ", ",
            StateComplianceCatalog.SupportedStateCodes.Except(
                StateComplianceCatalog.StateFilingOptimizedCodes,
                StringComparer.OrdinalIgnoreCase));

    public string SelectedStateCode
    {
        get => _selectedStateCode;
        set
        {
            // Input is normalized before storing. When SetProperty reports no change, the setter
            // returns early, which also stops LoadCredentialsAndEstimateAsync from looping when it
            // assigns the state that is already selected.
            var normalized = StateComplianceCatalog.NormalizeOrDefault(value);
            if (!SetProperty(ref _selectedStateCode, normalized))
            {
                return;
            }

            // These properties are computed from SelectedStateCode and have no setters of their
            // own, so their change notifications must be raised here.
            OnPropertyChanged(nameof(SelectedPathwayDisplay));
            OnPropertyChanged(nameof(IsSelectedPathwayOptimized));
            OnPropertyChanged(nameof(SelectedPathwayBadgeText));
            OnPropertyChanged(nameof(SelectedPathwayBadgeBackground));
            OnPropertyChanged(nameof(SelectedPathwayBadgeForeground));
            OnPropertyChanged(nameof(PortalUrl));
            OnPropertyChanged(nameof(PortalDisplayName));
            RefreshTaxLiabilityContextUi();
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();

            // Each real state change reloads that state's saved credentials and, unless starting
            // values were given, re-estimates the amount.
            _ = LoadCredentialsAndEstimateAsync(normalized);
        }
    }

    public bool IsSelectedPathwayOptimized =>
        StateComplianceCatalog.StateFilingOptimizedCodes.Contains(SelectedStateCode, StringComparer.OrdinalIgnoreCase);

    public string SelectedPathwayBadgeText => IsSelectedPathwayOptimized ? "Optimized" : "Generic";

    public string SelectedPathwayBadgeBackground => IsSelectedPathwayOptimized ? "#DCFCE7" : "#DBEAFE";

    public string SelectedPathwayBadgeForeground => IsSelectedPathwayOptimized ? "#166534" : "#1D4ED8";

    public string SelectedPathwayDisplay =>
        StateComplianceCatalog.StateFilingOptimizedCodes.Contains(SelectedStateCode, StringComparer.OrdinalIgnoreCase)
            ? $"Selected pathway: Optimized {SelectedStateCode} tax payment workflow."
            : $"Selected pathway: Generic multi-state tax payment workflow ({SelectedStateCode}).";

    public StateTaxPaymentType SelectedPaymentType
    {
        get => _selectedPaymentType;
        set
        {
            if (!SetProperty(ref _selectedPaymentType, value))
            {
                return;
            }

            // The snapshot period match depends on the payment type: withholding compares quarters
            // and SUTA compares years.
            RefreshTaxLiabilityContextUi();
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            _ = EstimateLiabilityAsync();
        }
    }

    /// <summary>
    /// When the window was opened with a liability snapshot whose state and period match the selected state
    /// and form tax type/quarter/year, show a compact summary (amount due vs paid vs scheduled vs remaining).
    /// </summary>
    public bool ShowLiabilityPaymentContext =>
        _taxLiabilityContext is not null
        && !string.IsNullOrEmpty(_taxLiabilityContext.StateCode)
        && string.Equals(_taxLiabilityContext.StateCode, SelectedStateCode, StringComparison.OrdinalIgnoreCase)
        && IsStateSnapshotPeriodMatch;

    /// <summary>
    /// With year Y and quarter 3, withholding matches a snapshot key of "Y-Q3" and SUTA matches
    /// "Y-Annual"; keys are compared case-insensitively, and any other payment type never matches.
    /// </summary>
    private bool IsStateSnapshotPeriodMatch
    {
        get
        {
            if (_taxLiabilityContext is null)
            {
                return false;
            }

            return SelectedPaymentType switch
            {
                StateTaxPaymentType.Withholding => string.Equals(
                    $"{SelectedYear}-Q{SelectedQuarter}",
                    _taxLiabilityContext.SnapshotPeriodKey,
                    StringComparison.OrdinalIgnoreCase),
                StateTaxPaymentType.Suta => string.Equals(
                    $"{SelectedYear}-Annual",
                    _taxLiabilityContext.SnapshotPeriodKey,
                    StringComparison.OrdinalIgnoreCase),
                _ => false,
            };
        }
    }

    /// <summary>
    /// Currency values use the current culture's :C format. The text comes from the snapshot taken
    /// when the window opened, not from fresh data.
    /// </summary>
    public string LiabilityContextHelpText =>
        _taxLiabilityContext is null
            ? string.Empty
            : $"Liability snapshot: due {_taxLiabilityContext.AmountDue:C}, paid {_taxLiabilityContext.AmountPaid:C}, scheduled {_taxLiabilityContext.AmountScheduled:C}, remaining {_taxLiabilityContext.RemainingToPay:C}.";

    public decimal Amount
    {
        get => _amount;
        // Setting the amount raises no estimate and no requery, so a typed amount is never
        // overwritten by this setter.
        set => SetProperty(ref _amount, value);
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

            // A year change re-runs the estimate, which for the handled case replaces Amount and
            // TaxPeriod.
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
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            _ = EstimateLiabilityAsync();
        }
    }

    public string TaxPeriod
    {
        get => _taxPeriod;
        set => SetProperty(ref _taxPeriod, value);
    }

    public string AccountIdOrRegistrationId
    {
        get => _accountIdOrRegistrationId;
        set => SetProperty(ref _accountIdOrRegistrationId, value);
    }

    public string Username
    {
        get => _username;
        set => SetProperty(ref _username, value);
    }

    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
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
            if (SetProperty(ref _selectedPaymentMethod, value))
            {
                // Raises change notifications for the visibility flags derived from the method,
                // then requeries because two commands require the electronic method.
                OnPropertyChanged(nameof(IsElectronicPayment));
                OnPropertyChanged(nameof(IsOwnerCheckPayment));
                OnPropertyChanged(nameof(ShowElectronicScheduleReplacedByPortalHint));
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public bool IsElectronicPayment => SelectedPaymentMethod == PaymentMethod.Electronic;
    public bool IsOwnerCheckPayment => SelectedPaymentMethod == PaymentMethod.OwnerCheck;

    public bool GuidedAutoPayMode => _guidedAutoPayMode;

    public bool OpenPortalTabOnLoad => _openPortalTabOnLoad;

    /// <summary>Set when external payment recording succeeds.</summary>
    public bool LastRecordSucceeded { get; private set; }

    public bool ShowStartStatePaymentButton => SelectedPaymentMethod == PaymentMethod.Electronic;

    /// <summary>Electronic rows now always start a portal workflow; hide legacy &quot;Replaces Schedule&quot; wording in guided auto-pay mode.</summary>
    public bool ShowElectronicScheduleReplacedByPortalHint =>
        SelectedPaymentMethod == PaymentMethod.Electronic && !_guidedAutoPayMode;

    /// <summary>
    /// Looked up from the catalog on every read; the SelectedStateCode setter raises its change
    /// notification.
    /// </summary>
    public string PortalUrl => StateTaxPortalCatalog.GetPaymentPortalUrl(SelectedStateCode);

    public string PortalDisplayName => StateTaxPortalCatalog.GetPortalDisplayName(SelectedStateCode);

    public string ExternalPortalConfirmation
    {
        get => _externalPortalConfirmation;
        set
        {
            if (SetProperty(ref _externalPortalConfirmation, value))
            {
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }
    }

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
        // Set only from payment-service results, never from the form.
        private set => SetProperty(ref _confirmationNumber, value);
    }

    public string PortalStatus
    {
        get => _portalStatus;
        private set => SetProperty(ref _portalStatus, value);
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
    /// Lets the host window report its own status in the shared message area.
    /// </summary>
    public void SetStatusMessage(string message)
    {
        StatusMessage = message;
    }

    public bool IsBusy
    {
        get => _isBusy;
        // The requery makes every command predicate that checks !IsBusy re-evaluate as soon as the
        // flag flips.
        private set
        {
            if (SetProperty(ref _isBusy, value))
            {
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public ICommand SchedulePaymentCommand { get; }
    public ICommand StartStatePaymentCommand { get; }
    public ICommand EstimateLiabilityCommand { get; }
    public ICommand UseRemainingFromSnapshotCommand { get; }
    public ICommand CloseCommand { get; }
    public ICommand CopyStatePaymentDetailsCommand { get; }
    public ICommand RecordExternalStatePaymentCommand { get; }

    /// <summary>Navigate host window to the state portal tab when a portal payment run starts.</summary>
    public event Action? NavigateToStatePortalTabRequested;

    /// <summary>
    /// Called when the state, payment type or quarter changes, so the snapshot summary shows or
    /// hides for the new selection.
    /// </summary>
    private void RefreshTaxLiabilityContextUi()
    {
        OnPropertyChanged(nameof(ShowLiabilityPaymentContext));
        OnPropertyChanged(nameof(LiabilityContextHelpText));
    }

    private void ApplyRemainingFromSnapshot()
    {
        if (_taxLiabilityContext is null)
        {
            return;
        }

        // Uses RemainingToPay as captured when the window opened, rounded to cents; nothing here
        // refreshes the snapshot after payments are made.
        Amount = decimal.Round(_taxLiabilityContext.RemainingToPay, 2, MidpointRounding.AwayFromZero);
        StatusMessage = "Amount set to remaining liability from when you opened this window (includes scheduled payments).";
    }

    private async Task LoadCredentialsAndEstimateAsync(string? preferredState)
    {
        try
        {
            // A preferred state not in States leaves the current selection unchanged, and
            // credentials are then loaded for whatever state is selected.
            if (!string.IsNullOrWhiteSpace(preferredState) && States.Contains(preferredState.ToUpperInvariant()))
            {
                // If this differs from the current state, the setter starts another load for the
                // new state; an equal value returns early and starts none.
                SelectedStateCode = preferredState.ToUpperInvariant();
            }

            // A null result leaves the username, password and account fields as they are.
            var credentials = await _taxPaymentService.LoadStateCredentialsAsync(_companyId, SelectedStateCode);
            if (credentials is not null)
            {
                Username = credentials.Username;
                Password = credentials.Password;
                AccountIdOrRegistrationId = credentials.AccountIdOrAccessCode;
            }

            // The estimate is awaited after credentials so both finish before any failure is
            // swallowed below.
            if (!_skipInitialEstimate)
            {
                await EstimateLiabilityAsync();
            }
        }
        catch
        {
            // Non-fatal; user can still enter amounts manually.
        }
    }

    private async Task EstimateLiabilityAsync()
    {
        IsBusy = true;
        StatusMessage = string.Empty;
        try
        {
            // Only this exact pairing computes a figure from a report. SelectedStateCode is always
            // normalized, so a plain equality check is used.
            if (SelectedStateCode == "NC" && SelectedPaymentType == StateTaxPaymentType.Withholding)
            {
                var report = await _reportService.GenerateNc5Async(_companyId, SelectedYear,
                    new Nc5Period(Nc5PeriodKind.Quarter, SelectedQuarter));
                // The report total is rounded to cents, for example 1234.565 gives 1234.57.
                var amount = decimal.Round(report.TotalStateWithholding, 2, MidpointRounding.AwayFromZero);
                Amount = amount;
                TaxPeriod = $"{SelectedYear}-Q{SelectedQuarter}";
                // When a matching snapshot exists, the message sets the computed quarter total
                // against the amounts already paid and scheduled, and points to the
                // apply-remaining command.
                if (ShowLiabilityPaymentContext && _taxLiabilityContext is not null)
                {
                    StatusMessage =
                        $"NC-5 quarter total: {amount:C}. Completed: {_taxLiabilityContext.AmountPaid:C}, scheduled: {_taxLiabilityContext.AmountScheduled:C}. " +
                        $"Remaining when you opened liabilities: {_taxLiabilityContext.RemainingToPay:C}. Use \"Apply remaining from snapshot\" to prefill that amount.";
                }
                else
                {
                    StatusMessage = "Amount pre-filled from NC-5 withholding liability.";
                }

                return;
            }

            // Every other selection gets a quarter-style period, SUTA included. A positive amount
            // is kept and anything at or below zero is reset to 0, so -5 becomes 0 and 250 stays
            // 250.
            TaxPeriod = $"{SelectedYear}-Q{SelectedQuarter}";
            if (Amount <= 0m)
            {
                Amount = 0m;
            }

            StatusMessage = "No direct state liability calculator is configured for this selection yet. Enter amount manually.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not pre-fill liability: " + ex.Message;
        }
        finally
        {
            // Cleared in finally so a failed report call still re-enables the commands.
            IsBusy = false;
        }
    }

    private async Task SchedulePaymentAsync()
    {
        IsBusy = true;
        StatusMessage = string.Empty;
        try
        {
            // The electronic path delegates entirely. The inner method clears IsBusy in its own
            // finally, and this finally then clears it again.
            if (SelectedPaymentMethod == PaymentMethod.Electronic)
            {
                await StartStatePaymentAsync();
                return;
            }

            var request = BuildPaymentRequest();
            var credentials = BuildCredentials();
            var (result, paymentHistory) = await _taxPaymentService.ScheduleStatePaymentAsync(
                request,
                credentials,
                SaveCredentials,
                PaymentMethod.OwnerCheck,
                OwnerCheckNumber,
                OwnerCheckBankAccount,
                OwnerCheckMemo);

            ConfirmationNumber = result.ConfirmationNumber;
            // The status becomes "Completed" or "Failed" from the result alone. The confirmation
            // number is copied even when the result failed.
            PortalStatus = result.Success ? "Completed" : "Failed";

            if (result.Success)
            {
                StatusMessage = "Owner check recorded. Confirmation: " + result.ConfirmationNumber;
                // A successful result can still come back without a history row; the message then
                // says so.
                if (paymentHistory is null)
                {
                    StatusMessage += " (history row not created).";
                }
            }
            else
            {
                StatusMessage = "State payment scheduling failed: " + result.ErrorMessage;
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

    private async Task StartStatePaymentAsync()
    {
        IsBusy = true;
        StatusMessage = string.Empty;
        try
        {
            var request = BuildPaymentRequest();
            var credentials = BuildCredentials();
            var (result, paymentHistory) = await _taxPaymentService.ScheduleStatePaymentAsync(
                request,
                credentials,
                SaveCredentials,
                PaymentMethod.Electronic);

            // On failure the service Message is shown when present; otherwise ErrorMessage is
            // shown.
            if (!result.Success)
            {
                StatusMessage = string.IsNullOrWhiteSpace(result.Message) ? result.ErrorMessage : result.Message;
                return;
            }

            // Copying comes first, so the details are on the clipboard before the portal tab
            // opens. Its "copied" message is then overwritten by the service message.
            CopyStatePaymentDetailsToClipboard();
            StatusMessage = result.Message;
            // An id the caller linked, or one from an earlier run, is kept, so later recording
            // updates the same row.
            if (paymentHistory is not null && _activeScheduledPaymentId is null)
            {
                _activeScheduledPaymentId = paymentHistory.Id;
            }

            // The navigation event fires before the guided-mode message replaces the status text.
            NavigateToStatePortalTabRequested?.Invoke();
            if (_guidedAutoPayMode)
            {
                StatusMessage = AppResources.PayStateTax_GuidedAutoPayPortalStep;
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not start state payment: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Guided auto-pay: electronic is selected automatically. Newly scheduled rows begin the portal step here;
    /// queue rows that already started the portal (<see cref="_activeScheduledPaymentId" /> set) do not restart it.
    /// </summary>
    public async Task PrepareGuidedAutoPayAsync()
    {
        // Outside guided mode this does nothing, so the host can call it on every load.
        if (!_guidedAutoPayMode)
        {
            return;
        }

        SelectedPaymentMethod = PaymentMethod.Electronic;
        // Without an active row, a new portal run is started. With one, only the copy, message and
        // navigation steps are repeated, so a second history row is not created.
        if (_activeScheduledPaymentId is null)
        {
            await StartStatePaymentAsync();
        }
        else
        {
            CopyStatePaymentDetailsToClipboard();
            StatusMessage = AppResources.PayStateTax_GuidedAutoPayPortalStep;
            NavigateToStatePortalTabRequested?.Invoke();
        }
    }

    private async Task RecordExternalStatePaymentAsync()
    {
        IsBusy = true;
        StatusMessage = string.Empty;
        try
        {
            var request = BuildPaymentRequest();
            // The confirmation is trimmed before sending. A null active id records the payment
            // without linking it to an earlier row.
            var (result, paymentHistory) = await _taxPaymentService.RecordExternalStatePaymentAsync(
                request,
                ExternalPortalConfirmation.Trim(),
                _activeScheduledPaymentId);

            ConfirmationNumber = result.ConfirmationNumber;
            PortalStatus = result.Success ? "Completed" : "Failed";

            if (result.Success)
            {
                // Set only here and only to true.
                LastRecordSucceeded = true;
                StatusMessage = AppResources.PayStateTax_RecordedRealPayment;
                if (paymentHistory is null)
                {
                    StatusMessage += " " + AppResources.PayTax_HistoryRowMissing;
                }

                if (_guidedAutoPayMode)
                {
                    // Guided mode closes the window right after a successful record. Manual mode
                    // leaves it open to show the result.
                    _closeWindow();
                }
            }
            else
            {
                StatusMessage = string.IsNullOrWhiteSpace(result.Message) ? result.ErrorMessage : result.Message;
            }
        }
        catch (Exception ex)
        {
            StatusMessage = AppResources.PayStateTax_RecordFailed + ": " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private StatePaymentRequest BuildPaymentRequest()
    {
        // A blank TaxPeriod falls back to the selected quarter, for example quarter 2 of year Y
        // gives "Y-Q2"; otherwise the trimmed text is sent.
        return new StatePaymentRequest
        {
            CompanyId = _companyId,
            StateCode = SelectedStateCode,
            PaymentType = SelectedPaymentType,
            Amount = Amount,
            PaymentDate = PaymentDate,
            TaxPeriod = string.IsNullOrWhiteSpace(TaxPeriod) ? $"{SelectedYear}-Q{SelectedQuarter}" : TaxPeriod.Trim(),
            AccountIdOrRegistrationId = AccountIdOrRegistrationId?.Trim() ?? string.Empty
        };
    }

    private StatePortalCredentials BuildCredentials()
    {
        // LastUpdated is stamped in UTC each time credentials are built, that is on every payment
        // attempt.
        return new StatePortalCredentials
        {
            CompanyId = _companyId,
            StateCode = SelectedStateCode,
            Username = Username,
            Password = Password,
            AccountIdOrAccessCode = AccountIdOrRegistrationId?.Trim() ?? string.Empty,
            LastUpdated = DateTime.UtcNow
        };
    }

    private void CopyStatePaymentDetailsToClipboard()
    {
        try
        {
            // Clipboard failures are caught and reported in the status text instead of escaping to
            // the command.
            System.Windows.Clipboard.SetText(BuildStatePaymentClipboardText());
            StatusMessage = AppResources.PayStateTax_CopiedPaymentDetails;
        }
        catch (Exception ex)
        {
            StatusMessage = AppResources.PayTax_CopyFailed + ": " + ex.Message;
        }
    }

    private string BuildStatePaymentClipboardText()
    {
        // Uses the same period fallback as BuildPaymentRequest, so the pasted period matches the
        // one sent to the service.
        var period = string.IsNullOrWhiteSpace(TaxPeriod) ? $"{SelectedYear}-Q{SelectedQuarter}" : TaxPeriod.Trim();
        // LegalName is preferred; a blank LegalName falls back to the company Name.
        var companyLabel = string.IsNullOrWhiteSpace(_company.LegalName) ? _company.Name : _company.LegalName;
        // Lines end in CRLF; the amount uses the culture's currency format and the date its short
        // date format.
        return
            $"{AppResources.PayStateTax_ClipboardHeader}\r\n" +
            $"State: {SelectedStateCode}\r\n" +
            $"{AppResources.PayTax_ClipboardPaymentType}: {SelectedPaymentType}\r\n" +
            $"{AppResources.PayTax_ClipboardAmount}: {Amount:C}\r\n" +
            $"{AppResources.PayTax_ClipboardTaxPeriod}: {period}\r\n" +
            $"{AppResources.PayTax_ClipboardPaymentDate}: {PaymentDate:d}\r\n" +
            $"{AppResources.PayTax_ClipboardCompany}: {companyLabel}\r\n" +
            $"Portal: {PortalUrl}\r\n";
    }

}
