/*
 * Loads a company's payroll liability summaries for a date range, splits them into unpaid and paid
 * lists with totals, and opens the dialogs for paying, viewing details and payment history. The
 * constructor starts InitializeAsync without awaiting it. That method loads the per-company
 * simple-mode preference, checks the feature gate and then runs RefreshAsync. RefreshAsync
 * resolves the range, refreshes scheduled payment statuses, fetches rows into _allRows and calls
 * ApplyFilters. ApplyFilters rebuilds the bound collections, counts and totals from _allRows
 * without reloading. Because of this split, range changes reload from the services, while
 * jurisdiction and status changes only re-filter the cached rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Deposits;
using zendeDex.Models.Eftps;
using zendeDex.Models.Liabilities;
using zendeDex.Models.StateTax;
using zendeDex.Services;
using zendeDex.Services.Ui;
using zendeDex.Resources.Strings;

namespace zendeDex.ViewModels.Dashboard;

public sealed class PayrollLiabilityDashboardViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly Company _company;
    private readonly IReportService _reportService;
    private readonly ITaxPaymentService _taxPaymentService;
    private readonly IPayrollLiabilityService _liabilityService;
    private readonly ISettingsService _settingsService;
    private readonly ICompanyService _companyService;
    private bool _hasUnpaidLiabilities;
    private bool _hasPaidLiabilities;
    private int _unpaidItemCount;
    private int _paidItemCount;
    private PayrollLiabilitySummary? _selectedLiability;
    private bool _isBusy;
    private bool _isSimpleMode;
    /// <summary>
    /// Set only while LoadSimpleModePreferenceAsync assigns IsSimpleMode, so that the setter does
    /// not save the value it has just read back.
    /// </summary>
    private bool _isApplyingPersistedSimpleMode;
    private const string SimpleModeScope = "PayrollLiabilityDashboard";
    /// <summary>
    /// Holds the last unfiltered result from the liability service and stays empty until a refresh
    /// succeeds. ApplyFilters always starts from this list.
    /// </summary>
    private IReadOnlyList<PayrollLiabilitySummary> _allRows = Array.Empty<PayrollLiabilitySummary>();
    /// <summary>
    /// Uses the same placeholder that ApplyFilters shows when a list is empty, so the view shows it
    /// before the first load.
    /// </summary>
    private string _unpaidOutstandingTotalDisplay = "\u2014";
    private string _paidAmountTotalDisplay = "\u2014";
    private string _unpaidTotalSummary = string.Empty;
    private string _paidTotalSummary = string.Empty;
    private LiabilityDateRangePreset _selectedRangePreset = LiabilityDateRangePreset.ThisQuarter;
    /// <summary>
    /// Uses the literal "All", which must match the first entry of Jurisdictions because
    /// ApplyFilters compares against these exact strings.
    /// </summary>
    private string _selectedJurisdiction = "All";
    private string _selectedStatus = "All";
    /// <summary>
    /// The default custom window is the last three months up to today. ResolveRange reads it only
    /// when the preset is Custom.
    /// </summary>
    private DateTime _customStartDate = DateTime.Today.AddMonths(-3);
    private DateTime _customEndDate = DateTime.Today;
    private string _statusMessage = string.Empty;

    public PayrollLiabilityDashboardViewModel(
        Guid companyId,
        Company company,
        IReportService reportService,
        ITaxPaymentService taxPaymentService,
        IPayrollLiabilityService liabilityService,
        ICompanyService companyService)
    {
        _companyId = companyId;
        _company = company;
        _reportService = reportService;
        _taxPaymentService = taxPaymentService;
        _liabilityService = liabilityService;
        _companyService = companyService;
        // The settings service is built here rather than passed in. It serves both the preference
        // load and the preference save.
        _settingsService = new SettingsService();

        UnpaidLiabilities = new ObservableCollection<PayrollLiabilitySummary>();
        PaidLiabilities = new ObservableCollection<PayrollLiabilitySummary>();
        RangePresets = new ObservableCollection<LiabilityDateRangePreset>
        {
            LiabilityDateRangePreset.ThisMonth,
            LiabilityDateRangePreset.ThisQuarter,
            LiabilityDateRangePreset.ThisYear,
            LiabilityDateRangePreset.Custom
        };
        // In ApplyFilters, "All" disables this filter, "Federal" matches on jurisdiction type, and
        // any other entry is compared case-insensitively with JurisdictionCode.
        Jurisdictions = new ObservableCollection<string> { "All", "Federal", "NC", "SC", "VA" };
        // Entries other than "All" are parsed as PayrollLiabilityStatus names. An entry that fails
        // to parse leaves the rows unfiltered.
        Statuses = new ObservableCollection<string> { "All", "Upcoming", "Due", "Overdue", "PartiallyPaid", "Paid" };

        // Refresh and export are disabled while busy. The three row commands take the command
        // parameter first and fall back to SelectedLiability. Only ViewDetail also requires that
        // no work is in progress.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync, _ => !IsBusy);
        PayNowCommand = new RelayCommand(OnPayNow, p => (p as PayrollLiabilitySummary ?? SelectedLiability) is not null);
        ViewDetailCommand = new RelayCommand(async p => await ViewDetailAsync(p as PayrollLiabilitySummary), p => !IsBusy && (p as PayrollLiabilitySummary ?? SelectedLiability) is not null);
        ViewPaymentsCommand = new RelayCommand(OnViewPayments, p => (p as PayrollLiabilitySummary ?? SelectedLiability) is not null);
        ExportSupportBundleCommand = new AsyncRelayCommand(ExportSupportBundleAsync, _ => !IsBusy);
        // Not awaited. Each awaited step inside catches its own exceptions and reports them
        // through StatusMessage, or ignores them in the preference load.
        _ = InitializeAsync();
    }

    public ObservableCollection<PayrollLiabilitySummary> UnpaidLiabilities { get; }
    public ObservableCollection<PayrollLiabilitySummary> PaidLiabilities { get; }

    public bool HasUnpaidLiabilities
    {
        get => _hasUnpaidLiabilities;
        private set => SetProperty(ref _hasUnpaidLiabilities, value);
    }

    public bool HasPaidLiabilities
    {
        get => _hasPaidLiabilities;
        private set => SetProperty(ref _hasPaidLiabilities, value);
    }

    /// <summary>Sum of outstanding balance across unpaid rows for the active filters.</summary>
    public string UnpaidOutstandingTotalDisplay
    {
        get => _unpaidOutstandingTotalDisplay;
        private set => SetProperty(ref _unpaidOutstandingTotalDisplay, value);
    }

    /// <summary>Sum of amount paid across PaidLiabilities (paid history) for the selected range.</summary>
    public string PaidAmountTotalDisplay
    {
        get => _paidAmountTotalDisplay;
        private set => SetProperty(ref _paidAmountTotalDisplay, value);
    }

    public string UnpaidTotalSummary
    {
        get => _unpaidTotalSummary;
        private set => SetProperty(ref _unpaidTotalSummary, value);
    }

    public string PaidTotalSummary
    {
        get => _paidTotalSummary;
        private set => SetProperty(ref _paidTotalSummary, value);
    }

    public int UnpaidItemCount
    {
        get => _unpaidItemCount;
        private set => SetProperty(ref _unpaidItemCount, value);
    }

    public int PaidItemCount
    {
        get => _paidItemCount;
        private set => SetProperty(ref _paidItemCount, value);
    }

    public ObservableCollection<LiabilityDateRangePreset> RangePresets { get; }
    public ObservableCollection<string> Jurisdictions { get; }
    public ObservableCollection<string> Statuses { get; }

    public PayrollLiabilitySummary? SelectedLiability
    {
        get => _selectedLiability;
        set
        {
            // An unchanged value returns early, so no requery is raised.
            if (!SetProperty(ref _selectedLiability, value))
            {
                return;
            }
            // Makes the command manager re-run CanExecute, because the row commands fall back to
            // the selection when they have no parameter.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public LiabilityDateRangePreset SelectedRangePreset
    {
        get => _selectedRangePreset;
        set
        {
            if (!SetProperty(ref _selectedRangePreset, value))
            {
                return;
            }

            // IsCustomRange is computed from the preset and raises no notification of its own, so
            // it is announced here. A new range then needs a reload.
            OnPropertyChanged(nameof(IsCustomRange));
            _ = RefreshAsync();
        }
    }

    public bool IsCustomRange => SelectedRangePreset == LiabilityDateRangePreset.Custom;

    public string SelectedJurisdiction
    {
        get => _selectedJurisdiction;
        set
        {
            if (!SetProperty(ref _selectedJurisdiction, value))
            {
                return;
            }

            // Only re-filters the cached rows; no service call is made.
            ApplyFilters();
        }
    }

    public string SelectedStatus
    {
        get => _selectedStatus;
        set
        {
            if (!SetProperty(ref _selectedStatus, value))
            {
                return;
            }

            ApplyFilters();
        }
    }

    public DateTime CustomStartDate
    {
        get => _customStartDate;
        set
        {
            if (!SetProperty(ref _customStartDate, value))
            {
                return;
            }

            // Outside the Custom preset the date is only stored. Switching the preset to Custom
            // later triggers the reload through the SelectedRangePreset setter.
            if (IsCustomRange)
            {
                _ = RefreshAsync();
            }
        }
    }

    public DateTime CustomEndDate
    {
        get => _customEndDate;
        set
        {
            if (!SetProperty(ref _customEndDate, value))
            {
                return;
            }

            if (IsCustomRange)
            {
                _ = RefreshAsync();
            }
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
            // Busy changes enable or disable Refresh, ViewDetail and Export, so CanExecute is
            // re-queried only when the value actually changes.
            if (SetProperty(ref _isBusy, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    /// <summary>
    /// Preference is stored per company (scope “PayrollLiabilityDashboard”).
    /// </summary>
    public bool IsSimpleMode
    {
        get => _isSimpleMode;
        set
        {
            if (!SetProperty(ref _isSimpleMode, value))
            {
                return;
            }

            // Skips saving while a stored value is being applied, which avoids a load-then-save
            // round trip at startup.
            if (_isApplyingPersistedSimpleMode)
            {
                return;
            }

            // Saving is not awaited, and PersistSimpleModePreferenceAsync ignores any failure.
            _ = PersistSimpleModePreferenceAsync();
        }
    }

    public ICommand RefreshCommand { get; }
    public ICommand PayNowCommand { get; }
    public ICommand ViewDetailCommand { get; }
    public ICommand ViewPaymentsCommand { get; }
    public ICommand ExportSupportBundleCommand { get; }

    private async Task InitializeAsync()
    {
        // The preference loads first so the view mode is set before data arrives. RefreshAsync
        // checks the gate again itself, so when the gate is denied the lists stay empty and the
        // gate message stays visible.
        await LoadSimpleModePreferenceAsync().ConfigureAwait(true);
        await EnsureLiabilityGateAsync().ConfigureAwait(true);
        await RefreshAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Passes the number of companies returned by the company service to the feature gate. It
    /// returns false, with a status message, both when access is denied and when the check throws.
    /// </summary>
    private async Task<bool> EnsureLiabilityGateAsync()
    {
        try
        {
            IReadOnlyList<Company> userCompanies = await _companyService.GetAllAsync().ConfigureAwait(true);
            (bool allowed, string? message) = await App.FeatureGate.CanUsePayrollLiabilityModuleAsync(userCompanies.Count).ConfigureAwait(true);
            if (!allowed)
            {
                // Used when the gate denies access without giving its own message.
                StatusMessage = message ?? "Payroll liability tools are not available for this subscription.";
                return false;
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not verify subscription for liability tools: " + ex.Message;
            return false;
        }

        return true;
    }

    private async Task LoadSimpleModePreferenceAsync()
    {
        try
        {
            AppSettings settings = await _settingsService.LoadAsync().ConfigureAwait(true);
            // The key is the company id in "N" format (32 hex digits, no hyphens), a colon and the
            // scope name. PersistSimpleModePreferenceAsync builds the same key, and the two must
            // match.
            string key = $"{_companyId:N}:{SimpleModeScope}";
            // A stored per-company value wins. If the dictionary is missing or has no entry for
            // this key, the global dashboard default applies.
            bool v = settings.AnalyticsSimpleModeByScope is not null
                     && settings.AnalyticsSimpleModeByScope.TryGetValue(key, out bool stored)
                ? stored
                : settings.DashboardSimpleModeDefault;
            // The flag must be set before the assignment so that the IsSimpleMode setter skips
            // persistence.
            _isApplyingPersistedSimpleMode = true;
            IsSimpleMode = v;
        }
        catch
        {
        }
        finally
        {
            // Reset in finally so that a failed load cannot leave later user toggles unsaved. A
            // failed load leaves IsSimpleMode at false.
            _isApplyingPersistedSimpleMode = false;
        }
    }

    private async Task PersistSimpleModePreferenceAsync()
    {
        try
        {
            AppSettings settings = await _settingsService.LoadAsync().ConfigureAwait(true);
            // Loads the whole settings object, creates the dictionary if it is absent, updates
            // this one key and saves everything back.
            settings.AnalyticsSimpleModeByScope ??= new Dictionary<string, bool>();
            settings.AnalyticsSimpleModeByScope[$"{_companyId:N}:{SimpleModeScope}"] = IsSimpleMode;
            await _settingsService.SaveAsync(settings).ConfigureAwait(true);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Clears the old message, then stops early without touching the lists if the gate denies
    /// access. Any exception from the status refresh, the fetch or filtering is caught below and
    /// shown as a load failure. IsBusy is reset in finally in every case.
    /// </summary>
    private async Task RefreshAsync()
    {
        IsBusy = true;
        StatusMessage = string.Empty;
        try
        {
            if (!await EnsureLiabilityGateAsync().ConfigureAwait(true))
            {
                return;
            }

            DateRange range = ResolveRange(SelectedRangePreset, CustomStartDate, CustomEndDate);
            // Runs before the liability fetch. If it throws, the fetch is skipped and the previous
            // rows remain displayed.
            await RefreshScheduledPaymentStatusesAsync(range);
            var rows = await _liabilityService.GetLiabilitiesAsync(_companyId, range);

            _allRows = rows;
            ApplyFilters();
            // The counts come after filtering, so they reflect the current jurisdiction and status
            // selections rather than the full result.
            StatusMessage = $"Loaded {UnpaidLiabilities.Count} unpaid and {PaidLiabilities.Count} paid liability row(s).";
        }
        catch (Exception ex)
        {
            StatusMessage = "Failed to load liabilities: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Filters by jurisdiction, then by status, then splits on OutstandingBalance. Rows with a zero
    /// or negative balance count as paid. Both collections are rebuilt, the totals and summaries
    /// are recomputed, and the selection is kept only if it is still visible.
    /// </summary>
    private void ApplyFilters()
    {
        var filtered = _allRows.AsEnumerable();

        if (SelectedJurisdiction == "Federal")
        {
            filtered = filtered.Where(x => x.JurisdictionType == LiabilityJurisdictionType.Federal);
        }
        else if (SelectedJurisdiction != "All")
        {
            filtered = filtered.Where(x => string.Equals(x.JurisdictionCode, SelectedJurisdiction, StringComparison.OrdinalIgnoreCase));
        }

        if (SelectedStatus != "All" && Enum.TryParse<PayrollLiabilityStatus>(SelectedStatus, out var statusFilter))
        {
            filtered = filtered.Where(x => x.Status == statusFilter);
        }

        var withFilters = filtered.ToList();
        // Unpaid rows are sorted with the earliest due date first. Ties are broken by jurisdiction
        // code, then by liability type.
        var unpaid = withFilters
            .Where(x => x.OutstandingBalance > 0)
            .OrderBy(x => x.DueDate)
            .ThenBy(x => x.JurisdictionCode)
            .ThenBy(x => x.LiabilityType)
            .ToList();
        // Paid rows are sorted with the most recent due date first, with the same tie-breakers.
        var paid = withFilters
            .Where(x => x.OutstandingBalance <= 0)
            .OrderByDescending(x => x.DueDate)
            .ThenBy(x => x.JurisdictionCode)
            .ThenBy(x => x.LiabilityType)
            .ToList();

        // The existing collections are cleared and refilled rather than replaced, because the view
        // binds to these instances through get-only properties.
        UnpaidLiabilities.Clear();
        foreach (var item in unpaid)
        {
            UnpaidLiabilities.Add(item);
        }

        PaidLiabilities.Clear();
        foreach (var item in paid)
        {
            PaidLiabilities.Add(item);
        }

        UnpaidItemCount = UnpaidLiabilities.Count;
        PaidItemCount = PaidLiabilities.Count;
        HasUnpaidLiabilities = UnpaidItemCount > 0;
        HasPaidLiabilities = PaidItemCount > 0;

        CultureInfo culture = CultureInfo.CurrentCulture;
        // Sums OutstandingBalance and formats it as currency in the current culture. For example,
        // balances of 100.50 and 200 give 300.50, shown as "$300.50" under en-US.
        UnpaidOutstandingTotalDisplay = unpaid.Count == 0
            ? "\u2014"
            : unpaid.Sum(x => x.OutstandingBalance).ToString("C", culture);
        PaidAmountTotalDisplay = paid.Count == 0
            ? "\u2014"
            : paid.Sum(x => x.AmountPaid).ToString("C", culture);
        // For example, two unpaid rows totalling 300.50 give "2 items · $300.50 outstanding".
        UnpaidTotalSummary = unpaid.Count == 0
            ? "No unpaid liabilities in this range"
            : $"{unpaid.Count} items · {UnpaidOutstandingTotalDisplay} outstanding";
        PaidTotalSummary = paid.Count == 0
            ? "No paid liabilities in this range"
            : $"{paid.Count} items · {PaidAmountTotalDisplay} paid";

        // Membership is tested through the set, so it uses PayrollLiabilitySummary equality. A
        // selection that has been filtered out or reloaded away is replaced by the first unpaid
        // row, or else the first paid row, or null.
        var resultWindow = new HashSet<PayrollLiabilitySummary>(unpaid);
        foreach (var p in paid)
        {
            resultWindow.Add(p);
        }

        if (SelectedLiability is null || !resultWindow.Contains(SelectedLiability))
        {
            SelectedLiability = UnpaidLiabilities.FirstOrDefault() ?? PaidLiabilities.FirstOrDefault();
        }
    }

    /// <summary>
    /// Declared async void because it is the PayNow command handler. Nothing outside awaits it, so
    /// any exception not caught here propagates from the handler itself.
    /// </summary>
    private async void OnPayNow(object? parameter)
    {
        var liability = parameter as PayrollLiabilitySummary ?? SelectedLiability;
        if (liability is null)
        {
            return;
        }

        // Both payment dialogs are seeded with the period, so a blank period stops the workflow
        // before any dialog opens.
        if (string.IsNullOrWhiteSpace(liability.Period))
        {
            StatusMessage = "Liability period is missing; cannot launch payment workflow.";
            return;
        }

        // A positive OutstandingBalance is used as given. Otherwise the remainder is due minus
        // paid minus scheduled, floored at zero. For example, due 1000, paid 400 and scheduled 600
        // gives 0, which shows the already-paid message.
        decimal remainingBefore = liability.OutstandingBalance > 0
            ? liability.OutstandingBalance
            : Math.Max(0, liability.AmountDue - liability.AmountPaid - liability.AmountScheduled);
        if (remainingBefore <= 0)
        {
            StatusMessage = "This liability is already paid or fully scheduled.";
            return;
        }

        if (liability.JurisdictionType == LiabilityJurisdictionType.Federal)
        {
            // Maps the liability type to an EFTPS payment type. Any type not listed uses the
            // general federal payroll tax liability type.
            var paymentType = liability.LiabilityType switch
            {
                PayrollLiabilityType.Form941Deposit => EftpsPaymentType.Form941Deposit,
                PayrollLiabilityType.Form941Quarterly => EftpsPaymentType.Form941BalanceDue,
                PayrollLiabilityType.Form940Annual => EftpsPaymentType.Form940Annual,
                _ => EftpsPaymentType.FederalPayrollTaxLiability
            };
            // Awaits the dialog, so logging and reloading happen only after it closes.
            await ModalModuleHost.ShowDialogAsync(
                "Pay Federal Payroll Tax (EFTPS)",
                close => new Taxes.PayTaxViewModel(
                    _companyId,
                    _company,
                    _reportService,
                    _taxPaymentService,
                    close,
                    paymentType,
                    remainingBefore,
                    initialTaxPeriod: liability.Period,
                    initialExpectedFrequency: liability.ExpectedDepositFrequency,
                    initialNextDayRequired: liability.IsNextDayRequired,
                    taxLiabilityContext: TaxLiabilityPaymentContext.FromSummary(liability)));
            // The log call's task is not awaited. The reload then picks up any payment made in the
            // dialog.
            LogPaymentActionAsync(liability, "federal_pay_window_closed");
            // Liabilities are reloaded after the payment dialog closes.
            _ = RefreshAsync();
            return;
        }

        // SUTA liabilities map to the SUTA payment type. Every other state liability type is sent
        // as withholding.
        var stateType = liability.LiabilityType == PayrollLiabilityType.Suta
            ? StateTaxPaymentType.Suta
            : StateTaxPaymentType.Withholding;
        await ModalModuleHost.ShowDialogAsync(
            "Pay State Tax",
            close => new Taxes.PayStateTaxViewModel(
                _companyId,
                _company,
                _reportService,
                _taxPaymentService,
                close,
                initialStateCode: liability.JurisdictionCode,
                initialPaymentType: stateType,
                initialAmount: remainingBefore,
                initialTaxPeriod: liability.Period,
                initialExpectedFrequency: liability.ExpectedDepositFrequency,
                taxLiabilityContext: TaxLiabilityPaymentContext.FromSummary(liability)));
        // Follows the same sequence as the federal path: log, then reload after the dialog closes.
        LogPaymentActionAsync(liability, "state_pay_window_closed");
        _ = RefreshAsync();
    }

    /// <summary>
    /// Fetches the detail for the given or selected liability and opens it in a dialog. Only
    /// exceptions raised before the dialog call land in the catch, because that call is not
    /// awaited.
    /// </summary>
    private async Task ViewDetailAsync(PayrollLiabilitySummary? liability)
    {
        liability ??= SelectedLiability;
        if (liability is null)
        {
            return;
        }

        try
        {
            PayrollLiabilityDetail detail = await _liabilityService.GetLiabilityDetailAsync(_companyId, liability);
            ModalModuleHost.ShowDialogAsync(
                "Payroll Liability Detail",
                close => new PayrollLiabilityDetailViewModel(detail, close, _companyId, _liabilityService));
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not load detail: " + ex.Message;
        }
    }

    /// <summary>
    /// Takes scheduled payments whose date falls within the range widened by one month on each
    /// side, so April 1 to June 30 becomes March 1 to July 30. At most 40 are taken, in history
    /// order, and each is refreshed one at a time.
    /// </summary>
    private async Task RefreshScheduledPaymentStatusesAsync(DateRange range)
    {
        var history = await _taxPaymentService.GetPaymentHistoryAsync(_companyId);
        var candidates = history
            .Where(x => x.Status == PaymentScheduleStatus.Scheduled)
            .Where(x => x.PaymentDate.Date >= range.Start.AddMonths(-1) && x.PaymentDate.Date <= range.End.AddMonths(1))
            .Take(40)
            .ToList();

        foreach (PaymentHistory payment in candidates)
        {
            await _taxPaymentService.RefreshPaymentStatusAsync(_companyId, payment.Id);
        }
    }

    /// <summary>
    /// Opens payment history pre-filtered to match the liability. Federal rows select "Federal"
    /// with the state filter set to "All". Every other row selects "State", and state rows also
    /// select their jurisdiction code.
    /// </summary>
    private void OnViewPayments(object? parameter)
    {
        var liability = parameter as PayrollLiabilitySummary ?? SelectedLiability;
        if (liability is null)
        {
            return;
        }

        ModalModuleHost.ShowDialogAsync(
            AppResources.ReportsHome_PaymentHistory,
            close => new Taxes.PaymentHistoryViewModel(_companyId, _taxPaymentService, close)
            {
                SelectedJurisdictionFilter = liability.JurisdictionType == LiabilityJurisdictionType.Federal
                    ? "Federal"
                    : "State",
                SelectedStateFilter = liability.JurisdictionType == LiabilityJurisdictionType.State
                    ? liability.JurisdictionCode
                    : "All"
            });
    }

    /// <summary>
    /// Reports an unavailable service without setting busy. Otherwise it exports a bundle for the
    /// same range the dashboard uses, then shows the path in the status line and in an info dialog.
    /// </summary>
    private async Task ExportSupportBundleAsync()
    {
        if (App.PayrollSupportOpsService is null)
        {
            StatusMessage = "Support export service is unavailable.";
            return;
        }

        IsBusy = true;
        try
        {
            DateRange range = ResolveRange(SelectedRangePreset, CustomStartDate, CustomEndDate);
            string bundlePath = await App.PayrollSupportOpsService.ExportSupportBundleAsync(_companyId, range.Start, range.End);
            StatusMessage = "Support bundle exported: " + bundlePath;
            await UiDialogHelper.ShowInfoAsync("Support Bundle", "Support bundle exported.\n\n" + bundlePath).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            StatusMessage = "Support bundle export failed: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Does nothing when the support service is absent. Otherwise it records the operation with the
    /// status "success" and a payload of the liability's identifiers and amounts at the time of the
    /// call.
    /// </summary>
    private async Task LogPaymentActionAsync(PayrollLiabilitySummary liability, string operation)
    {
        if (App.PayrollSupportOpsService is null)
        {
            return;
        }

        await App.PayrollSupportOpsService.LogOperationAsync(
            _companyId,
            operation,
            "success",
            new
            {
                labilityId = liability.LiabilityId,
                jurisdictionType = liability.JurisdictionType,
                jurisdictionCode = liability.JurisdictionCode,
                liabilityType = liability.LiabilityType,
                period = liability.Period,
                amountDue = liability.AmountDue,
                amountPaid = liability.AmountPaid,
                amountScheduled = liability.AmountScheduled
            });
    }

    /// <summary>
    /// ThisMonth runs from the 1st to the last day of the month, found by adding one month and
    /// subtracting one day, so a leap-year February ends on the 29th. Custom and any unlisted
    /// preset use the custom dates with the time of day dropped.
    /// </summary>
    private static DateRange ResolveRange(LiabilityDateRangePreset preset, DateTime customStart, DateTime customEnd)
    {
        DateTime anchorToday = DateTime.Today;
        return preset switch
        {
            LiabilityDateRangePreset.ThisMonth => new DateRange(new DateTime(anchorToday.Year, anchorToday.Month, 1), new DateTime(anchorToday.Year, anchorToday.Month, 1).AddMonths(1).AddDays(-1)),
            LiabilityDateRangePreset.ThisQuarter => BuildQuarterRange(anchorToday),
            LiabilityDateRangePreset.ThisYear => new DateRange(new DateTime(anchorToday.Year, 1, 1), new DateTime(anchorToday.Year, 12, 31)),
            _ => new DateRange(customStart.Date, customEnd.Date)
        };
    }

    /// <summary>
    /// Finds the calendar quarter that contains the day. For a day in August: monthIndex 7, quarter
    /// 3, startMonth 7, giving July 1 to September 30, where the end is three months after the
    /// start minus one day.
    /// </summary>
    private static DateRange BuildQuarterRange(DateTime day)
    {
        var monthIndex = day.Month - 1;
        var quarter = (monthIndex / 3) + 1;
        var startMonth = ((quarter - 1) * 3) + 1;
        var start = new DateTime(day.Year, startMonth, 1);
        var end = start.AddMonths(3).AddDays(-1);
        return new DateRange(start, end);
    }
}
