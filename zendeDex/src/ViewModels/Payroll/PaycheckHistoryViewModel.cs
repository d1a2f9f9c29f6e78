/*
 * Loads one employee's paychecks, tags each with a label describing how it relates to voids and
 * corrections, and keeps the bound Paychecks collection as a filtered, capped view of that full
 * list. Every change to the search text, the pay-date range or the show-all toggle goes through
 * RebuildDisplayedPaychecks, which rebuilds Paychecks from _allPaycheckRows and raises change
 * notifications for the summary and banner properties. Row commands open the pay stub, paycheck
 * viewer, check printing and correction dialogs. Void, revert-void and draft deletion each call a
 * service, recalculate YTD for the pay-date year, log the operation when the ops service is
 * present, and then reload through LoadAsync.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Payroll;
using zendeDex.Services.Printing;
using zendeDex.Services.Subscription;
using zendeDex.Services.Ui;
using zendeDex.Ui;

namespace zendeDex.ViewModels.Payroll;

public partial class PaycheckHistoryViewModel : ViewModelBase
{
    /// <summary>
    /// Company and employee ids passed to every service call, so the list only ever holds this one
    /// employee's paychecks.
    /// </summary>
    private readonly Guid _companyId;
    private readonly Guid _employeeId;
    private readonly IPaycheckService _paycheckService;
    private readonly ICompanyService _companyService;
    private readonly IEmployeeService _employeeService;
    private readonly IYtdCalculator _ytdCalculator;
    private readonly IPdfExportService _pdfExportService;
    private readonly IPayrollCalculator _payrollCalculator;
    private readonly IPayrollCorrectionService _payrollCorrectionService;
    private readonly IPayrollReversalService _payrollReversalService;
    private readonly IYtdAdjustmentService _ytdAdjustmentService;
    private readonly IPayrollBatchService _payrollBatchService;
    private readonly ISettingsService _settingsService;
    private readonly ICompanyShellNavigation _shell;
    private bool _hasPaychecks;
    /// <summary>
    /// When false and no filter is active, only the first PaycheckPreviewLimit rows are displayed;
    /// LoadAsync sets it back to false on every load.
    /// </summary>
    private bool _showAllPaychecks;
    private bool _hasVisiblePaychecks;
    private DateTime? _payDateFilterFrom;
    private DateTime? _payDateFilterTo;
    /// <summary>
    /// Number of rows that passed the preview or filters before the PaycheckMaxRenderCount cut; the
    /// summary text uses it to report how many really matched.
    /// </summary>
    private int _matchCountBeforeCap;
    /// <summary>
    /// Set only in filter or show-all mode when matches exceed PaycheckMaxRenderCount; with 260
    /// matches it is true and 200 rows are rendered.
    /// </summary>
    private bool _displayCapped;

    /// <summary>Recent paychecks shown before “see more” (search still evaluates all rows).</summary>
    public const int PaycheckPreviewLimit = 7;

    /// <summary>Maximum rows rendered when filters or show-all are active.</summary>
    public const int PaycheckMaxRenderCount = 200;

    private string _statusMessage = string.Empty;

    /// <summary>
    /// Full unfiltered set of rows in the order the paycheck service returned them; the preview
    /// takes its first rows in that order.
    /// </summary>
    private readonly List<PaycheckHistoryRow> _allPaycheckRows = new();
    private string _paycheckSearchQuery = string.Empty;

    public PaycheckHistoryViewModel(
        Guid companyId,
        Guid employeeId,
        string employeeName,
        IPaycheckService paycheckService,
        ICompanyService companyService,
        IEmployeeService employeeService,
        IYtdCalculator ytdCalculator,
        IPdfExportService pdfExportService,
        IPayrollCalculator payrollCalculator,
        IPayrollCorrectionService payrollCorrectionService,
        IPayrollReversalService payrollReversalService,
        IYtdAdjustmentService ytdAdjustmentService,
        IPayrollBatchService payrollBatchService,
        ISettingsService settingsService,
        ICompanyShellNavigation shell)
    {
        _companyId = companyId;
        _employeeId = employeeId;
        EmployeeName = employeeName;
        _paycheckService = paycheckService;
        _companyService = companyService;
        _employeeService = employeeService;
        _ytdCalculator = ytdCalculator;
        _pdfExportService = pdfExportService;
        _payrollCalculator = payrollCalculator;
        _payrollCorrectionService = payrollCorrectionService;
        _payrollReversalService = payrollReversalService;
        _ytdAdjustmentService = ytdAdjustmentService;
        _payrollBatchService = payrollBatchService;
        _settingsService = settingsService;
        _shell = shell;
        Paychecks = new ObservableCollection<PaycheckHistoryRow>();
        BackCommand = new RelayCommand(() => _shell.ShowEmployeeList());
        // Enabled only when the parameter is a Paycheck or a PaycheckHistoryRow; any other
        // parameter, including null, disables the command.
        ViewPayStubCommand = new RelayCommand(p => OpenPayStubAsync(p), p => ExtractPaycheck(p) != null);
        ViewPaycheckCommand = new RelayCommand(p => OpenPaycheckAsync(p), p => ExtractPaycheck(p) != null);
        // Printing needs both the subscription gate and a printable paycheck, as
        // CanPrintPaperCheck defines it.
        OpenProcessPrintingForPaycheckCommand = new RelayCommand(
            p => OpenProcessPrintingForPaycheckAsync(p),
            p => SubscriptionUiGate.AllowsPayrollMutation && CanPrintPaperCheck(ExtractPaycheck(p)));
        // Void and revert are mutually exclusive per row: void is offered only for non-void checks
        // and revert only for void ones.
        VoidPaycheckCommand = new RelayCommand(p => VoidPaycheckAsync(p), p => SubscriptionUiGate.AllowsPayrollMutation && ExtractPaycheck(p) is { IsVoid: false });
        RevertVoidPaycheckCommand = new RelayCommand(p => RevertVoidPaycheckAsync(p), p => SubscriptionUiGate.AllowsPayrollMutation && ExtractPaycheck(p) is { IsVoid: true });
        // Also offered for correction paychecks, but OpenCorrectionWindowAsync returns without
        // opening anything for those.
        CreateCorrectionCommand = new RelayCommand(p => OpenCorrectionAsync(p), p => SubscriptionUiGate.AllowsPayrollMutation && ExtractPaycheck(p) is { IsVoid: false });
        DeleteDraftPaycheckCommand = new RelayCommand(p => DeleteDraftPaycheckAsync(p), p => SubscriptionUiGate.AllowsPayrollMutation && ExtractPaycheck(p) is { } d && IsDraftPaycheck(d));
        ShowAllPaychecksCommand = new RelayCommand(_ => SetShowAllPaychecks(true));
        // Enabled under the same conditions that show ShowFewerPaychecksBanner, so the button and
        // the banner appear together.
        ShowFewerPaychecksCommand = new RelayCommand(_ => SetShowAllPaychecks(false), _ => _showAllPaychecks && _allPaycheckRows.Count > PaycheckPreviewLimit && !IsAnyFilterActive);
        ClearPaycheckFiltersCommand = new RelayCommand(_ => ClearAllFilters(), _ => IsAnyFilterActive);
        // Started without awaiting, so the constructor returns with an empty list and rows appear
        // once the load finishes; a load failure ends up in StatusMessage rather than throwing.
        _ = LoadAsync();
    }

    public string EmployeeName { get; }

    /// <summary>When true, mutating payroll actions are hidden or disabled; historical data remains available.</summary>
    public bool IsSubscriptionReadOnly => !SubscriptionUiGate.AllowsPayrollMutation;

    public ObservableCollection<PaycheckHistoryRow> Paychecks { get; }

    public bool HasPaychecks
    {
        get => _hasPaychecks;
        private set => SetProperty(ref _hasPaychecks, value);
    }

    /// <summary>True when at least one paycheck is shown after search and filters are applied.</summary>
    public bool HasVisiblePaychecks
    {
        get => _hasVisiblePaychecks;
        private set => SetProperty(ref _hasVisiblePaychecks, value);
    }

    public string PaycheckSearchQuery
    {
        get => _paycheckSearchQuery;
        set
        {
            // SetProperty returns false when the value is unchanged, and that skips the rebuild
            // when the same text is typed again.
            if (!SetProperty(ref _paycheckSearchQuery, value))
            {
                return;
            }

            // These properties are computed from the backing field, so they have no setter of
            // their own and must be notified by hand here.
            OnPropertyChanged(nameof(IsSearchActive));
            OnPropertyChanged(nameof(IsAnyFilterActive));
            RebuildDisplayedPaychecks();
        }
    }

    public bool IsSearchActive => !string.IsNullOrWhiteSpace(_paycheckSearchQuery);

    public bool IsDateFilterActive => _payDateFilterFrom.HasValue || _payDateFilterTo.HasValue;

    /// <summary>True when either substring search or pay-date range is restricting what is shown.</summary>
    public bool IsAnyFilterActive => IsSearchActive || IsDateFilterActive;

    public DateTime? PayDateFilterFrom
    {
        get => _payDateFilterFrom;
        set
        {
            if (!SetProperty(ref _payDateFilterFrom, value))
            {
                return;
            }

            OnPropertyChanged(nameof(IsDateFilterActive));
            OnPropertyChanged(nameof(IsAnyFilterActive));
            RebuildDisplayedPaychecks();
        }
    }

    public DateTime? PayDateFilterTo
    {
        get => _payDateFilterTo;
        set
        {
            if (!SetProperty(ref _payDateFilterTo, value))
            {
                return;
            }

            OnPropertyChanged(nameof(IsDateFilterActive));
            OnPropertyChanged(nameof(IsAnyFilterActive));
            RebuildDisplayedPaychecks();
        }
    }

    public int PaycheckTotalCount => _allPaycheckRows.Count;

    /// <summary>
    /// With 12 paychecks, no filters and show-all off, this is true and the list shows 7 of the 12.
    /// </summary>
    public bool IsPaycheckListTruncated =>
        !IsAnyFilterActive && !_showAllPaychecks && _allPaycheckRows.Count > PaycheckPreviewLimit;

    public bool ShowFewerPaychecksBanner =>
        !IsAnyFilterActive && _showAllPaychecks && _allPaycheckRows.Count > PaycheckPreviewLimit;

    public string PaycheckListSummaryText
    {
        get
        {
            // An empty history gives no summary line at all, not a zero count.
            if (_allPaycheckRows.Count == 0)
            {
                return string.Empty;
            }

            string summary;
            // Preview mode, e.g. the truncated text is formatted with 7 and 12.
            if (IsPaycheckListTruncated)
            {
                summary = string.Format(
                    CultureInfo.CurrentCulture,
                    AppResources.PaycheckHistory_TruncatedSummary,
                    PaycheckPreviewLimit,
                    _allPaycheckRows.Count);
            }
            else if (IsAnyFilterActive || (_showAllPaychecks && _allPaycheckRows.Count > PaycheckPreviewLimit))
            {
                // This branch covers any active filter and the expanded show-all list; a
                // render-cap notice is appended afterwards unless the message chosen below already
                // includes both counts.
                var showRenderCapNotice = _displayCapped;

                // When search and a date range are both active, the search wording is used, but
                // _matchCountBeforeCap counts rows that passed both filters.
                if (IsSearchActive)
                {
                    summary = string.Format(
                        CultureInfo.CurrentCulture,
                        AppResources.PaycheckHistory_SearchSummary,
                        _matchCountBeforeCap,
                        _paycheckSearchQuery.Trim());
                }
                else if (IsDateFilterActive)
                {
                    summary = string.Format(
                        CultureInfo.CurrentCulture,
                        AppResources.PaycheckHistory_DateFilterSummary,
                        _matchCountBeforeCap);
                }
                else if (_showAllPaychecks && _displayCapped)
                {
                    // With 350 paychecks expanded, Paychecks.Count is 200 and the total is 350, so
                    // this message already states the cap.
                    summary = string.Format(
                        CultureInfo.CurrentCulture,
                        AppResources.PaycheckHistory_ShowingAllCappedSummary,
                        Paychecks.Count,
                        _allPaycheckRows.Count);
                    // Suppressed so the cap is not reported twice.
                    showRenderCapNotice = false;
                }
                else if (_showAllPaychecks)
                {
                    summary = string.Format(
                        CultureInfo.CurrentCulture,
                        AppResources.PaycheckHistory_ShowingAllSummary,
                        _allPaycheckRows.Count);
                }
                else
                {
                    summary = string.Empty;
                }

                // E.g. a search matching 260 rows appends a second line reporting 200 shown of
                // 260.
                if (showRenderCapNotice)
                {
                    summary += Environment.NewLine + string.Format(
                        CultureInfo.CurrentCulture,
                        AppResources.PaycheckHistory_DisplayCapNotice,
                        Paychecks.Count,
                        _matchCountBeforeCap);
                }
            }
            else
            {
                // Reached with no filters and show-all off when there are at most
                // PaycheckPreviewLimit rows, or with show-all on and seven or fewer rows.
                summary = string.Format(
                    CultureInfo.CurrentCulture,
                    AppResources.PaycheckHistory_FullListSummary,
                    _allPaycheckRows.Count);
            }

            return summary;
        }
    }

    public string ShowFewerPaychecksLabel => string.Format(
        CultureInfo.CurrentCulture,
        AppResources.PaycheckHistory_ShowFewerPaychecks,
        PaycheckPreviewLimit);

    public ICommand ShowAllPaychecksCommand { get; }
    public ICommand ShowFewerPaychecksCommand { get; }
    public ICommand ClearPaycheckFiltersCommand { get; }
    public ICommand BackCommand { get; }

    public ICommand ViewPayStubCommand { get; }
    public ICommand ViewPaycheckCommand { get; }
    public ICommand OpenProcessPrintingForPaycheckCommand { get; }
    public ICommand VoidPaycheckCommand { get; }
    public ICommand RevertVoidPaycheckCommand { get; }
    public ICommand CreateCorrectionCommand { get; }
    public ICommand DeleteDraftPaycheckCommand { get; }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// Both dates use the current culture's short date pattern.
    /// </summary>
    public static string FormatPeriod(Paycheck p)
        => $"{p.PeriodStart:d} – {p.PeriodEnd:d}";

    /// <summary>
    /// Includes OtherDeductions as well as the four tax amounts; e.g. 62 + 14.50 + 100 + 40 + 10
    /// gives 226.50.
    /// </summary>
    public static decimal TotalTaxes(Paycheck p)
        => p.SocialSecurityTax + p.MedicareTax + p.FederalWithholding + p.StateWithholding + p.OtherDeductions;

    private async Task OpenPayStubAsync(object? parameter)
    {
        var paycheck = ExtractPaycheck(parameter);
        if (paycheck == null)
        {
            return;
        }

        // Company and employee are fetched fresh each time; if either is missing, a warning is
        // shown and no dialog opens.
        var company = await _companyService.GetByIdAsync(_companyId);
        var employee = await _employeeService.GetByIdAsync(_companyId, _employeeId);
        if (company == null || employee == null)
        {
            MessageBox.Show("Could not load company or employee information for this pay stub.", "Pay Stub", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // YTD is computed for the pay-date year up to that pay date, so the stub shows totals as
        // of that check, not as of today.
        var ytd = await _ytdCalculator.GetYtdAsync(_companyId, _employeeId, paycheck.PayDate.Year, paycheck.PayDate);
        await ModalModuleHost.ShowDialogAsync(
            AppResources.PayStubViewerWindow_Title,
            close => new PayStubViewerViewModel(paycheck, employee, company, ytd, _pdfExportService, close, PayStubDisplayOptions.FromCompany(company)));
    }

    /// <summary>
    /// A paper check needs a payroll batch, no direct deposit, no void and a positive net pay;
    /// drafts, which have no batch, never qualify.
    /// </summary>
    private static bool CanPrintPaperCheck(Paycheck? paycheck)
    {
        if (paycheck == null)
            return false;
        return paycheck.PayrollBatchId is not null &&
               !paycheck.IsDirectDeposit &&
               !paycheck.IsVoid &&
               paycheck.NetPay > 0;
    }

    private async Task OpenProcessPrintingForPaycheckAsync(object? parameter)
    {
        // The subscription gate is checked again at run time, in addition to CanExecute; if it
        // refuses, nothing else happens.
        if (!await SubscriptionUiGate.EnsurePayrollMutationAsync(AppResources.PaycheckHistory_PrintPaperCheckTitle))
            return;
        var paycheck = ExtractPaycheck(parameter);
        // The batch id is tested again so that .Value below always has a value to read.
        if (!CanPrintPaperCheck(paycheck) || paycheck!.PayrollBatchId is null)
            return;

        var company = await _companyService.GetByIdAsync(_companyId);
        if (company == null)
        {
            MessageBox.Show("Could not load company information.", AppResources.PaycheckHistory_PrintPaperCheckTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // CheckPrintingViewModel takes a list, so the single paycheck is wrapped in one after the
        // same non-void and positive-amount test.
        var paychecks = new[] { paycheck }.Where(x => !x.IsVoid && (x.GrossPay > 0m || x.NetPay > 0m)).ToList();
        if (paychecks.Count == 0)
            return;

        var batchId = paycheck.PayrollBatchId.Value;
        // A new layout service and context factory are created for each dialog, not shared through
        // the constructor.
        var checkLayout = new CheckLayoutService(new CompanyDbContextFactory());
        await CheckPrintingHost.ShowDialogAsync(close => new CheckPrintingViewModel(
            _companyId,
            company,
            _payrollBatchService,
            _paycheckService,
            _employeeService,
            _companyService,
            checkLayout,
            _settingsService,
            _pdfExportService,
            paychecks,
            batchId,
            passcode => _companyService.ValidatePasscodeAsync(_companyId, passcode),
            close,
            openPayStubAfterClose: null));
    }

    private async Task OpenPaycheckAsync(object? parameter)
    {
        var paycheck = ExtractPaycheck(parameter);
        if (paycheck == null)
        {
            return;
        }

        var company = await _companyService.GetByIdAsync(_companyId);
        var employee = await _employeeService.GetByIdAsync(_companyId, _employeeId);
        if (company == null || employee == null)
        {
            MessageBox.Show("Could not load company or employee information for this paycheck.", "View Paycheck", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Same per-dialog layout service as the printing path.
        var checkLayout = new CheckLayoutService(new CompanyDbContextFactory());
        await ModalModuleHost.ShowDialogAsync(
            AppResources.PaycheckViewerWindow_Title,
            close => new PaycheckViewerViewModel(
                _companyId,
                company,
                paycheck,
                employee.FullName,
                checkLayout,
                _pdfExportService,
                close));
    }

    private async Task LoadAsync()
    {
        try
        {
            var paychecks = await _paycheckService.GetByEmployeeAsync(_companyId, _employeeId);
            // Counts non-void corrections per pay period, keyed by start and end dates with time
            // dropped; a voided correction does not count as a replacement.
            var correctionCountsByPeriod = paychecks
                .Where(x => x.IsCorrection && !x.IsVoid)
                .GroupBy(x => (x.PeriodStart.Date, x.PeriodEnd.Date))
                .ToDictionary(g => g.Key, g => g.Count());

            // Cleared only after the fetch has succeeded, so a failed reload keeps the previous
            // rows on screen.
            _allPaycheckRows.Clear();
            foreach (var p in paychecks)
            {
                // E.g. a voided original for Jan 1 – Jan 15 plus a live correction for that same
                // period is labelled "Original replaced".
                var key = (p.PeriodStart.Date, p.PeriodEnd.Date);
                var hasReplacement = correctionCountsByPeriod.TryGetValue(key, out var count) && count > 0;
                var relation = GetRelationLabel(p, hasReplacement);
                _allPaycheckRows.Add(new PaycheckHistoryRow(p, relation));
            }

            // Each reload collapses back to the preview; the search text and date range are kept.
            _showAllPaychecks = false;
            RebuildDisplayedPaychecks();
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not load paychecks: " + ex.Message;
        }
    }

    private void SetShowAllPaychecks(bool showAll)
    {
        _showAllPaychecks = showAll;
        RebuildDisplayedPaychecks();
    }

    private void RebuildDisplayedPaychecks()
    {
        Paychecks.Clear();

        // The date range is applied first, then the search, and both always run over every row,
        // even in preview mode.
        var afterDate = ApplyPayDateRange(_allPaycheckRows).ToList();
        var filtered = ApplyPaycheckSearch(afterDate, _paycheckSearchQuery).ToList();

        List<PaycheckHistoryRow> matches;
        // Preview mode takes the first rows of the full list; no filter is active here, so
        // filtered would hold every row anyway.
        if (!IsAnyFilterActive && !_showAllPaychecks && _allPaycheckRows.Count > PaycheckPreviewLimit)
        {
            matches = _allPaycheckRows.Take(PaycheckPreviewLimit).ToList();
        }
        else
        {
            matches = filtered;
        }

        // In preview mode this equals PaycheckPreviewLimit, but the summary then uses the
        // truncated message and does not read it.
        _matchCountBeforeCap = matches.Count;

        // The render cap applies only when filtering or showing all; the preview of 7 rows is
        // below the cap of 200 anyway.
        var paginateMode = IsAnyFilterActive || _showAllPaychecks;
        _displayCapped = paginateMode && matches.Count > PaycheckMaxRenderCount;

        IEnumerable<PaycheckHistoryRow> toRender = _displayCapped
            ? matches.Take(PaycheckMaxRenderCount)
            : matches;

        foreach (var row in toRender)
        {
            Paychecks.Add(row);
        }

        // HasPaychecks reflects the whole history and HasVisiblePaychecks only what survived the
        // filters, so the view can tell "no paychecks" apart from "no matches".
        HasPaychecks = _allPaycheckRows.Count > 0;
        HasVisiblePaychecks = Paychecks.Count > 0;
        OnPropertyChanged(nameof(PaycheckTotalCount));
        OnPropertyChanged(nameof(IsPaycheckListTruncated));
        OnPropertyChanged(nameof(ShowFewerPaychecksBanner));
        OnPropertyChanged(nameof(PaycheckListSummaryText));
        OnPropertyChanged(nameof(ShowFewerPaychecksLabel));
        // Makes WPF re-query CanExecute so that Show Fewer and Clear Filters update with the new
        // filter state.
        CommandManager.InvalidateRequerySuggested();
    }

    private void ClearAllFilters()
    {
        // Writes the backing fields directly instead of going through the setters, so one rebuild
        // runs instead of up to three.
        _paycheckSearchQuery = string.Empty;
        OnPropertyChanged(nameof(PaycheckSearchQuery));
        _payDateFilterFrom = null;
        _payDateFilterTo = null;
        OnPropertyChanged(nameof(PayDateFilterFrom));
        OnPropertyChanged(nameof(PayDateFilterTo));
        OnPropertyChanged(nameof(IsSearchActive));
        OnPropertyChanged(nameof(IsDateFilterActive));
        OnPropertyChanged(nameof(IsAnyFilterActive));
        RebuildDisplayedPaychecks();
    }

    private IEnumerable<PaycheckHistoryRow> ApplyPayDateRange(IEnumerable<PaycheckHistoryRow> source)
    {
        // Time of day is dropped and both bounds are inclusive; either bound may be absent.
        DateTime? from = _payDateFilterFrom?.Date;
        DateTime? to = _payDateFilterTo?.Date;

        // A reversed range is swapped, so from Mar 31 to Mar 1 selects Mar 1 through Mar 31 rather
        // than nothing.
        if (from.HasValue && to.HasValue && from.Value > to.Value)
        {
            (from, to) = (to, from);
        }

        foreach (var row in source)
        {
            var d = row.Paycheck.PayDate.Date;
            if (from.HasValue && d < from.Value)
            {
                continue;
            }

            if (to.HasValue && d > to.Value)
            {
                continue;
            }

            yield return row;
        }
    }

    private static IEnumerable<PaycheckHistoryRow> ApplyPaycheckSearch(IEnumerable<PaycheckHistoryRow> source, string rawQuery)
    {
        // A whitespace-only query counts as no search, matching IsSearchActive.
        var q = rawQuery.Trim();
        if (q.Length == 0)
        {
            return source;
        }

        return source.Where(row => RowMatchesPaycheckSearch(row, q));
    }

    /// <summary>
    /// Matching is delegated to CheckSearchMatcher, with the row's relation label passed into the
    /// search target alongside the paycheck.
    /// </summary>
    private static bool RowMatchesPaycheckSearch(PaycheckHistoryRow row, string query) =>
        CheckSearchMatcher.Matches(query, CheckSearchMatcher.CheckSearchTarget.FromPaycheck(row.Paycheck, null, row.RelationLabel));

    private async Task VoidPaycheckAsync(object? parameter)
    {
        var paycheck = ExtractPaycheck(parameter);
        if (paycheck == null || paycheck.IsVoid)
        {
            return;
        }

        // Any answer other than Yes cancels; corrections get extra wording because their void
        // affects YTD and liabilities.
        if (MessageBox.Show(
                paycheck.IsCorrection
                    ? $"Void correction paycheck dated {paycheck.PayDate:d} for {AppFormatCulture.FormatCurrency(paycheck.NetPay)}?\nThis will recalculate YTD and liabilities."
                    : $"Void paycheck dated {paycheck.PayDate:d} for {AppFormatCulture.FormatCurrency(paycheck.NetPay)}?",
                "Void Paycheck",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning) != MessageBoxResult.Yes)
        {
            return;
        }

        // The void is recorded under the Windows user name, and YTD for the pay-date year is then
        // recalculated as of today.
        await _payrollBatchService.MarkCheckVoidAsync(_companyId, paycheck.Id, Environment.UserName);
        await _ytdAdjustmentService.RecalculateYtdAsync(
            _companyId,
            paycheck.EmployeeId,
            paycheck.PayDate.Year,
            DateTime.Today,
            "Paycheck voided");
        // Operation logging is optional and is skipped when the app has no support ops service.
        if (App.PayrollSupportOpsService is not null)
        {
            await App.PayrollSupportOpsService.LogOperationAsync(
                _companyId,
                "void_paycheck",
                "success",
                new { paycheck.Id, paycheck.EmployeeId, paycheck.PeriodStart, paycheck.PeriodEnd, paycheck.PayDate });
        }

        StatusMessage = paycheck.IsCorrection
            ? "Correction paycheck marked void. YTD and liabilities recalculated."
            : "Paycheck marked void and YTD recalculated.";
        // Reloaded so that relation labels such as "Original replaced" and the void and revert
        // command states reflect the change.
        await LoadAsync();
    }

    private async Task OpenCorrectionAsync(object? parameter)
    {
        var paycheck = ExtractPaycheck(parameter);
        if (paycheck == null || paycheck.IsVoid)
        {
            return;
        }

        await OpenCorrectionWindowAsync(paycheck);
    }

    private async Task RevertVoidPaycheckAsync(object? parameter)
    {
        var paycheck = ExtractPaycheck(parameter);
        if (paycheck == null || !paycheck.IsVoid)
        {
            return;
        }

        if (MessageBox.Show(
                paycheck.IsCorrection
                    ? $"Revert void for correction paycheck dated {paycheck.PayDate:d}?\nThis will recalculate YTD and liabilities."
                    : $"Revert void for paycheck dated {paycheck.PayDate:d}?\nThis will recalculate YTD and liabilities.",
                "Revert Void Paycheck",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            return;
        }

        // Mirrors the void path: revert under the Windows user name, recalculate YTD for the
        // pay-date year, log, then reload.
        await _payrollBatchService.RevertCheckVoidAsync(_companyId, paycheck.Id, Environment.UserName);
        await _ytdAdjustmentService.RecalculateYtdAsync(
            _companyId,
            paycheck.EmployeeId,
            paycheck.PayDate.Year,
            DateTime.Today,
            "Paycheck void reverted");
        if (App.PayrollSupportOpsService is not null)
        {
            await App.PayrollSupportOpsService.LogOperationAsync(
                _companyId,
                "revert_void_paycheck",
                "success",
                new { paycheck.Id, paycheck.EmployeeId, paycheck.PeriodStart, paycheck.PeriodEnd, paycheck.PayDate });
        }

        StatusMessage = paycheck.IsCorrection
            ? "Void reverted for correction paycheck. YTD and liabilities recalculated."
            : "Void reverted for paycheck. YTD and liabilities recalculated.";
        await LoadAsync();
    }

    /// <summary>
    /// Only originals open the workflow; a correction paycheck or a missing company returns with no
    /// message.
    /// </summary>
    private async Task OpenCorrectionWindowAsync(Paycheck paycheck, string? initialDescription = null)
    {
        if (paycheck.IsCorrection)
        {
            return;
        }

        var company = await _companyService.GetByIdAsync(_companyId);
        if (company == null)
        {
            return;
        }

        // Awaited, so the logging and reload below run after the dialog closes and pick up any
        // corrections made in it.
        await ModalModuleHost.ShowDialogAsync(
            AppResources.PayrollCorrectionsWindow_Title,
            close => new PayrollCorrectionsViewModel(
                _companyId,
                company,
                _companyService,
                _employeeService,
                _paycheckService,
                _payrollCalculator,
                _ytdCalculator,
                _pdfExportService,
                _payrollCorrectionService,
                _payrollReversalService,
                _ytdAdjustmentService,
                close,
                _employeeId,
                paycheck.Id,
                initialDescription));
        if (App.PayrollSupportOpsService is not null)
        {
            await App.PayrollSupportOpsService.LogOperationAsync(
                _companyId,
                "open_correction_workflow",
                "success",
                new { paycheck.Id, paycheck.EmployeeId, paycheck.PeriodStart, paycheck.PeriodEnd, paycheck.PayDate });
        }

        await LoadAsync();
        // Set after the reload, so it is the message left showing.
        StatusMessage = "Correction workflow opened.";
    }

    private async Task DeleteDraftPaycheckAsync(object? parameter)
    {
        var paycheck = ExtractPaycheck(parameter);
        if (paycheck == null || !IsDraftPaycheck(paycheck))
        {
            return;
        }

        if (MessageBox.Show(
                $"Delete draft paycheck dated {paycheck.PayDate:d}?",
                "Delete Draft Paycheck",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning) != MessageBoxResult.Yes)
        {
            return;
        }

        // The row is deleted first, then YTD is recalculated, the operation is logged and an
        // employee audit entry is written.
        await _paycheckService.DeleteAsync(_companyId, paycheck.Id);
        await _ytdAdjustmentService.RecalculateYtdAsync(
            _companyId,
            paycheck.EmployeeId,
            paycheck.PayDate.Year,
            DateTime.Today,
            "Draft paycheck deleted");
        if (App.PayrollSupportOpsService is not null)
        {
            await App.PayrollSupportOpsService.LogOperationAsync(
                _companyId,
                "delete_draft_paycheck",
                "success",
                new { paycheck.Id, paycheck.EmployeeId, paycheck.PeriodStart, paycheck.PeriodEnd, paycheck.PayDate });
        }

        // Each deletion gets a new audit id, and the entry records the Windows user name and the
        // pay date.
        await _employeeService.AddAuditLogAsync(_companyId, new EmployeeAuditLog
        {
            Id = Guid.NewGuid(),
            EmployeeId = paycheck.EmployeeId,
            Action = "DraftPaycheckDeleted",
            ChangedBy = Environment.UserName,
            Details = $"Draft paycheck dated {paycheck.PayDate:d} deleted.",
        });
        StatusMessage = "Draft paycheck deleted.";
        await LoadAsync();
    }

    /// <summary>
    /// A draft has no payroll batch and is neither a correction nor void; the same test gates
    /// DeleteDraftPaycheckCommand.
    /// </summary>
    private static bool IsDraftPaycheck(Paycheck paycheck)
        => paycheck.PayrollBatchId is null && !paycheck.IsCorrection && !paycheck.IsVoid;

    /// <summary>
    /// The order of checks matters: correction status comes first, then void originals split by
    /// whether a replacement exists, then unbatched drafts. E.g. a non-void correction is
    /// "Replacement correction" even without a batch.
    /// </summary>
    private static string GetRelationLabel(Paycheck paycheck, bool hasReplacement)
    {
        if (paycheck.IsCorrection && paycheck.IsVoid)
        {
            return "Voided correction";
        }

        if (paycheck.IsCorrection)
        {
            return "Replacement correction";
        }

        if (paycheck.IsVoid && hasReplacement)
        {
            return "Original replaced";
        }

        if (paycheck.IsVoid)
        {
            return "Voided original";
        }

        if (paycheck.PayrollBatchId == null)
        {
            return "Draft";
        }

        return "Original";
    }

    /// <summary>
    /// Commands may be bound either to a raw Paycheck or to its row wrapper; both resolve to the
    /// same Paycheck.
    /// </summary>
    private static Paycheck? ExtractPaycheck(object? parameter)
        => parameter switch
        {
            Paycheck p => p,
            PaycheckHistoryRow row => row.Paycheck,
            _ => null,
        };
}
