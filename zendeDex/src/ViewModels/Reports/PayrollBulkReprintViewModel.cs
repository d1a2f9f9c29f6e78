/*
 * Drives a screen that loads one company's posted paychecks for a pay-date range, labels each
 * paycheck with its employee name and its void or correction relation, and lets the user filter,
 * print or export pay stubs. RefreshAsync fills _allRows from the paycheck and employee services,
 * and RebuildFilteredRows then copies the rows that match the search into the bound Rows
 * collection. Every print and export command reads Rows, so the search text decides what gets
 * printed. The company record is cached in _companyPrintSnapshot and drives the effective check
 * template. The pay-stub layout is read once from settings and written back on later changes, and
 * check printing itself runs in a dialog opened through CheckPrintingHost.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Payroll;
using zendeDex.Services.Printing;
using zendeDex.Services.Ui;
using zendeDex.ViewModels.Payroll;
using Microsoft.Win32;

namespace zendeDex.ViewModels.Reports;

/// <summary>Bulk pay stub and check printing: browse posted paychecks and re-print.</summary>
public sealed class PayrollBulkReprintViewModel : ViewModelBase
{
    /// <summary>Safety cap so a single click can't queue tens of thousands of PDFs.</summary>
    public const int PrintBatchMax = 200;
    private readonly Guid _companyId;
    private readonly IPaycheckService _paycheckService;
    private readonly ICompanyService _companyService;
    private readonly IEmployeeService _employeeService;
    private readonly IPdfExportService _pdfExportService;
    private readonly IYtdCalculator _ytdCalculator;
    private readonly ISettingsService _settingsService;
    /// <summary>
    /// Optional; when it is null the check-printing setup command stays disabled and
    /// OpenCheckPrintingSetupAsync returns at once.
    /// </summary>
    private readonly IPayrollBatchService? _payrollBatchService;
    private readonly Action _navigateBack;
    /// <summary>
    /// Full, unfiltered result of the last successful refresh; Rows holds only the subset that
    /// matches the search.
    /// </summary>
    private readonly List<BulkPaycheckRow> _allRows = new();
    /// <summary>
    /// Replaced on each refresh and used for row names, stub building and export; export skips any
    /// paycheck whose employee is absent here.
    /// </summary>
    private Dictionary<Guid, Employee> _employeesById = new();
    /// <summary>
    /// Last company record loaded; while it is null, ResolveEffectiveCheckTemplate falls back to
    /// StandardThreeCheck.
    /// </summary>
    private Company? _companyPrintSnapshot;
    /// <summary>
    /// Defaults to the first of the current month through today; RefreshAsync uses the same
    /// defaults when a picker is cleared.
    /// </summary>
    private DateTime? _payDateFrom = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateTime? _payDateTo = DateTime.Today;
    private bool _includeVoids;
    private int _loadedCount;
    private string _searchQuery = string.Empty;
    private string _statusMessage = string.Empty;
    /// <summary>
    /// Empty means the company's own template, resolved in ResolveEffectiveCheckTemplate.
    /// </summary>
    private string _checkTemplateCode = string.Empty;
    private bool _threeUpPreprintLayout;
    private bool _packThreeChecksPerSheet = true;
    /// <summary>
    /// After the setter normalizes it, this holds only "Single" or "ThreePerPage".
    /// </summary>
    private string _selectedPayStubLayout = "Single";
    /// <summary>
    /// Guard that stays false until the saved layout has been read, so loading that value does not
    /// immediately save it back.
    /// </summary>
    private bool _hydratedPayStubLayoutFromSettings;

    /// <summary>
    /// Services that are not supplied get a local instance: a new SettingsService when none is
    /// passed, and a YtdCalculator built on its own context factory in every case.
    /// </summary>
    public PayrollBulkReprintViewModel(
        Guid companyId,
        IPaycheckService paycheckService,
        ICompanyService companyService,
        IEmployeeService employeeService,
        IPdfExportService pdfExportService,
        Action navigateBack,
        bool hostedInWindow = false,
        ISettingsService? settingsService = null,
        IPayrollBatchService? payrollBatchService = null)
    {
        _companyId = companyId;
        _paycheckService = paycheckService;
        _companyService = companyService;
        _employeeService = employeeService;
        _pdfExportService = pdfExportService;
        _ytdCalculator = new YtdCalculator(new CompanyDbContextFactory());
        _settingsService = settingsService ?? new SettingsService();
        _payrollBatchService = payrollBatchService;
        _navigateBack = navigateBack;
        // hostedInWindow changes only the caption; BackCommand invokes navigateBack either way.
        BackButtonText = hostedInWindow ? AppResources.Common_Close : AppResources.ReportViewer_BackToReportCenter;

        // Each option's Value is the code stored in SelectedCheckTemplateCode; the empty value
        // selects the company default.
        CheckTemplateOptions = new ObservableCollection<BulkLabelValueItem>
        {
            new(AppResources.PayrollBulkReprint_CheckTemplateCompanyDefault, string.Empty),
            new(AppResources.PayrollBulkReprint_CheckTemplateThreeUp, "StandardThreeCheck"),
            new(AppResources.PayrollBulkReprint_CheckTemplateOneCheckTwoStub, "StandardOneCheckTwoStub"),
            new(AppResources.PayrollBulkReprint_CheckTemplateCustom, "CustomCheckTemplate"),
        };

        PayStubLayoutOptions = new ObservableCollection<BulkLabelValueItem>
        {
            new(AppResources.CheckPrinting_PayStubLayoutSingle, "Single"),
            new(AppResources.CheckPrinting_PayStubLayoutThreePerPage, "ThreePerPage"),
        };

        BackCommand = new RelayCommand(_navigateBack, null);
        RefreshCommand = new AsyncRelayCommand(RefreshAsync, null);
        ClearSearchCommand = new RelayCommand(_ => ClearSearch(), _ => IsSearchActive);
        // Print and export are enabled only while the filtered Rows has entries;
        // RaiseCanExecuteChanged makes WPF re-check this after filtering.
        PrintAllPayStubsCommand = new AsyncRelayCommand(PrintAllPayStubsAsync, _ => Rows.Count > 0);
        PrintAllPaychecksCommand = new AsyncRelayCommand(PrintAllPaychecksAsync, _ => Rows.Count > 0);
        ExportPayStubsToFolderCommand = new AsyncRelayCommand(ExportPayStubsToFolderAsync, _ => Rows.Count > 0);
        // Setup additionally needs a batch service, matching the early return in
        // OpenCheckPrintingSetupAsync.
        OpenCheckPrintingSetupCommand = new AsyncRelayCommand(
            OpenCheckPrintingSetupAsync,
            _ => Rows.Count > 0 && _payrollBatchService is not null);

        // Started without awaiting, so rows arrive after the view binds; load failures surface in
        // StatusMessage because RefreshAsync catches them.
        _ = RefreshAsync();
    }

    public ObservableCollection<BulkPaycheckRow> Rows { get; } = new();
    public ObservableCollection<BulkLabelValueItem> CheckTemplateOptions { get; }
    public ObservableCollection<BulkLabelValueItem> PayStubLayoutOptions { get; }
    public string BackButtonText { get; }

    /// <summary>Form code applied when printing checks; empty uses the company default template.</summary>
    public string SelectedCheckTemplateCode
    {
        get => _checkTemplateCode;
        set
        {
            // Null is coerced to empty, so null and "" both mean company default; the side effects
            // below run only when the value actually changes.
            if (!SetProperty(ref _checkTemplateCode, value ?? string.Empty))
            {
                return;
            }

            OnPropertyChanged(nameof(ShowThreeUpLayoutOptions));
            // Switching back to the company default re-applies the company's stored 3-up preprint
            // flag, but only once a company snapshot exists.
            if (string.IsNullOrWhiteSpace(_checkTemplateCode) && _companyPrintSnapshot is not null)
            {
                ThreeUpPreprintLayout = _companyPrintSnapshot.CheckThreeUpPreprintLayout;
            }

            // Whenever the effective template is the standard 3-up one, packing resets to true, so
            // an earlier false choice does not carry over.
            if (ShowThreeUpLayoutOptions)
            {
                PackThreeChecksPerSheet = true;
            }

            RaiseCanExecuteChanged();
        }
    }

    public bool ThreeUpPreprintLayout
    {
        get => _threeUpPreprintLayout;
        set => SetProperty(ref _threeUpPreprintLayout, value);
    }

    public bool PackThreeChecksPerSheet
    {
        get => _packThreeChecksPerSheet;
        set => SetProperty(ref _packThreeChecksPerSheet, value);
    }

    /// <summary>Packing is configurable only for the built-in standard 3-up check template.</summary>
    public bool ShowThreeUpLayoutOptions =>
        string.Equals(ResolveEffectiveCheckTemplate(), "StandardThreeCheck", StringComparison.OrdinalIgnoreCase);

    /// <summary>Pay stub pagination: <c>Single</c> one-up or <c>ThreePerPage</c>.</summary>
    public string SelectedPayStubLayout
    {
        get => _selectedPayStubLayout;
        set
        {
            // Any value other than a case-insensitive "ThreePerPage", including null, becomes
            // "Single"; e.g. "threeperpage" becomes "ThreePerPage" and "Double" becomes "Single".
            var v = string.Equals(value, "ThreePerPage", StringComparison.OrdinalIgnoreCase) ? "ThreePerPage" : "Single";
            if (!SetProperty(ref _selectedPayStubLayout, v))
            {
                return;
            }

            OnPropertyChanged(nameof(IsThreePayStubLayout));
            // Fire-and-forget save; it does nothing until the stored preference has been loaded.
            _ = PersistPayStubLayoutPreferenceAsync();
        }
    }

    public bool IsThreePayStubLayout =>
        string.Equals(_selectedPayStubLayout, "ThreePerPage", StringComparison.OrdinalIgnoreCase);

    public BulkLabelValueItem? SelectedCheckTemplateOption
    {
        // Maps the code back to an option; an unknown code shows the first option while
        // SelectedCheckTemplateCode keeps the unknown code.
        get => CheckTemplateOptions.FirstOrDefault(x => x.Value == SelectedCheckTemplateCode) ?? CheckTemplateOptions.FirstOrDefault();
        set
        {
            // A null write is ignored and the current selection is kept.
            if (value is null)
            {
                return;
            }

            SelectedCheckTemplateCode = value.Value;
        }
    }

    public BulkLabelValueItem? SelectedPayStubLayoutOption
    {
        get => PayStubLayoutOptions.FirstOrDefault(x => x.Value == SelectedPayStubLayout) ?? PayStubLayoutOptions.FirstOrDefault();
        set
        {
            if (value is null)
            {
                return;
            }

            SelectedPayStubLayout = value.Value;
        }
    }

    public DateTime? PayDateFrom
    {
        get => _payDateFrom;
        // Changing the range does not reload; it applies on the next RefreshCommand, as do
        // IncludeVoids changes.
        set => SetProperty(ref _payDateFrom, value);
    }

    public DateTime? PayDateTo
    {
        get => _payDateTo;
        set => SetProperty(ref _payDateTo, value);
    }

    public bool IncludeVoids
    {
        get => _includeVoids;
        set => SetProperty(ref _includeVoids, value);
    }

    /// <summary>Filters the loaded rows shown on screen.</summary>
    public string SearchQuery
    {
        get => _searchQuery;
        set
        {
            if (!SetProperty(ref _searchQuery, value))
            {
                return;
            }

            OnPropertyChanged(nameof(IsSearchActive));
            // Filtering runs in memory over _allRows on every change, without calling the paycheck
            // service again.
            RebuildFilteredRows();
            RaiseCanExecuteChanged();
        }
    }

    public bool IsSearchActive => !string.IsNullOrWhiteSpace(_searchQuery);

    public string ListSummary
    {
        get
        {
            // Example: with 40 loaded and 12 matching, the filtered format receives 12 and 40;
            // with all 40 matching, the "all" format receives 40.
            if (_loadedCount == 0)
            {
                return AppResources.PayrollBulkReprint_SummaryEmpty;
            }

            if (Rows.Count == _loadedCount)
            {
                return string.Format(CultureInfo.CurrentCulture, AppResources.PayrollBulkReprint_SummaryAll, _loadedCount);
            }

            return string.Format(CultureInfo.CurrentCulture, AppResources.PayrollBulkReprint_SummaryFiltered, Rows.Count, _loadedCount);
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public ICommand BackCommand { get; }
    public ICommand RefreshCommand { get; }
    public ICommand ClearSearchCommand { get; }
    public ICommand PrintAllPayStubsCommand { get; }
    public ICommand PrintAllPaychecksCommand { get; }
    public ICommand ExportPayStubsToFolderCommand { get; }
    public ICommand OpenCheckPrintingSetupCommand { get; }

    private void ClearSearch() => SearchQuery = string.Empty;

    /// <summary>
    /// Asks WPF to re-evaluate CanExecute on all commands; it needs no instance state, hence
    /// static.
    /// </summary>
    private static void RaiseCanExecuteChanged() =>
        CommandManager.InvalidateRequerySuggested();

    private async Task OpenCheckPrintingSetupAsync()
    {
        if (_payrollBatchService is null)
        {
            return;
        }

        // Read fresh from the service rather than from the cached snapshot.
        Company? company = await _companyService.GetByIdAsync(_companyId).ConfigureAwait(true);
        if (company is null)
        {
            MessageBox.Show(AppResources.PayrollBulkReprint_CompanyMissing, AppResources.PayrollBulkReprint_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Takes up to 12 visible paychecks that are paper checks, not void and with positive net
        // pay, in the order shown in Rows.
        var samples = Rows.Where(r => !r.Paycheck.IsDirectDeposit && !r.Paycheck.IsVoid && r.Paycheck.NetPay > 0)
            .Select(r => r.Paycheck)
            .Take(12)
            .ToList();

        if (samples.Count == 0)
        {
            MessageBox.Show(
                AppResources.PayrollBulkReprint_NoSampleChecksForSetup,
                AppResources.PayrollBulkReprint_Title,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            return;
        }

        // The batch id comes from the first sample, or Guid.Empty when it has none; all samples
        // are passed regardless of batch.
        Guid batchId = samples[0].PayrollBatchId ?? Guid.Empty;

        var checkLayoutService = new CheckLayoutService(new CompanyDbContextFactory());
        // Awaits until the dialog closes; passcode checks are delegated to the company service for
        // this company.
        await CheckPrintingHost.ShowDialogAsync(close => new CheckPrintingViewModel(
            _companyId,
            company,
            _payrollBatchService,
            _paycheckService,
            _employeeService,
            _companyService,
            checkLayoutService,
            _settingsService,
            _pdfExportService,
            samples,
            batchId,
            passcode => _companyService.ValidatePasscodeAsync(_companyId, passcode),
            close,
            reprint: null,
            settingsNavigateToCheckPrintingSetupOnly: false)).ConfigureAwait(true);

        // After the dialog closes, the company is re-read so ShowThreeUpLayoutOptions reflects its
        // current template name.
        await HydrateCompanySnapshotAndStubLayoutAsync().ConfigureAwait(true);
        OnPropertyChanged(nameof(ShowThreeUpLayoutOptions));
    }

    private async Task RefreshAsync()
    {
        try
        {
            StatusMessage = AppResources.PayrollBulkReprint_Loading;
            // Cleared pickers fall back to the same defaults the fields start with.
            DateTime from = PayDateFrom ?? new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            DateTime to = PayDateTo ?? DateTime.Today;
            var rows = await _paycheckService.GetPostedByPayDateRangeAsync(_companyId, from, to, IncludeVoids).ConfigureAwait(true);
            var employees = await _employeeService.GetAllAsync(_companyId).ConfigureAwait(true);
            // ToDictionary throws on duplicate employee ids; the catch then reports the error and
            // the rows from the previous load stay on screen, since _allRows is cleared only
            // later.
            _employeesById = employees.ToDictionary(e => e.Id, e => e);
            // Voids share pay date / period with paired correction rows ("original replaced" vs "voided on this run").
            Dictionary<(DateTime Start, DateTime End), int> correctionByPeriod = rows
                .Where(x => x.IsCorrection && !x.IsVoid)
                .GroupBy(x => (x.PeriodStart.Date, x.PeriodEnd.Date))
                .ToDictionary(g => g.Key, g => g.Count());
            _allRows.Clear();
            foreach (var paycheck in rows)
            {
                var key = (paycheck.PeriodStart.Date, paycheck.PeriodEnd.Date);
                // The lookup is keyed by pay period only, not by employee: a voided check for the
                // 1st–15th counts as replaced if any employee has a live correction for that same
                // period in the loaded set.
                bool hasReplacement = correctionByPeriod.TryGetValue(key, out int n) && n > 0;
                // Paychecks whose employee is not found still appear, under the placeholder name.
                var employeeName = _employeesById.TryGetValue(paycheck.EmployeeId, out Employee? employee)
                    ? employee.FullName
                    : AppResources.PayrollBulkReprint_UnknownEmployee;
                _allRows.Add(new BulkPaycheckRow(paycheck, employeeName, GetRelationLabel(paycheck, hasReplacement)));
            }

            // Total before filtering; ListSummary compares Rows.Count against it.
            _loadedCount = _allRows.Count;
            RebuildFilteredRows();
            // Runs after the rows are built; a failure here also lands in the catch, so the
            // loaded-count message appears only on full success.
            await HydrateCompanySnapshotAndStubLayoutAsync().ConfigureAwait(true);
            StatusMessage = string.Format(CultureInfo.CurrentCulture, AppResources.PayrollBulkReprint_LoadedCount, _loadedCount);
        }
        catch (Exception ex)
        {
            // The exception text is shown to the user through the status line.
            StatusMessage = string.Format(CultureInfo.CurrentCulture, AppResources.PayrollBulkReprint_LoadFailed, ex.Message);
        }
    }

    private async Task HydrateCompanySnapshotAndStubLayoutAsync()
    {
        // The snapshot is overwritten even with null, which makes the effective template fall back
        // to StandardThreeCheck.
        var company = await _companyService.GetByIdAsync(_companyId).ConfigureAwait(true);
        _companyPrintSnapshot = company;
        if (company is null)
        {
            return;
        }

        // Settings are read once per view model; the flag is set only after the assignment, so
        // that assignment's persist call returns without saving.
        if (!_hydratedPayStubLayoutFromSettings)
        {
            var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
            SelectedPayStubLayout = settings.BulkPayStubPaginationLayout;
            _hydratedPayStubLayoutFromSettings = true;
        }
    }

    private async Task PersistPayStubLayoutPreferenceAsync()
    {
        if (!_hydratedPayStubLayoutFromSettings)
        {
            return;
        }

        // Settings are reloaded on every change, and SaveAsync runs only when the stored value
        // differs from the current choice.
        var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
        var expected = IsThreePayStubLayout ? "ThreePerPage" : "Single";
        if (settings.BulkPayStubPaginationLayout == expected)
        {
            return;
        }

        settings.BulkPayStubPaginationLayout = expected;
        await _settingsService.SaveAsync(settings).ConfigureAwait(true);
    }

    /// <summary>
    /// Precedence is an explicit code (trimmed), then the company's CheckTemplateName, then
    /// StandardThreeCheck; e.g. " CustomCheckTemplate " yields "CustomCheckTemplate", and an empty
    /// code with a blank company name yields StandardThreeCheck.
    /// </summary>
    private string ResolveEffectiveCheckTemplate()
    {
        if (!string.IsNullOrWhiteSpace(_checkTemplateCode))
        {
            return _checkTemplateCode.Trim();
        }

        if (_companyPrintSnapshot is null)
        {
            return "StandardThreeCheck";
        }

        return !string.IsNullOrWhiteSpace(_companyPrintSnapshot.CheckTemplateName)
            ? _companyPrintSnapshot.CheckTemplateName
            : "StandardThreeCheck";
    }

    private void RebuildFilteredRows()
    {
        // Rows is cleared and refilled in _allRows order, so the on-screen order follows the
        // service's result order.
        Rows.Clear();
        // The query is trimmed, so a whitespace-only query shows every row.
        var q = _searchQuery.Trim();
        foreach (var row in _allRows)
        {
            if (q.Length == 0 || RowMatchesSearch(row, q))
            {
                Rows.Add(row);
            }
        }

        OnPropertyChanged(nameof(ListSummary));
        RaiseCanExecuteChanged();
    }

    /// <summary>
    /// The relation label and employee name are part of the match target, so text such as a
    /// relation label can also be searched.
    /// </summary>
    private static bool RowMatchesSearch(BulkPaycheckRow row, string q) =>
        CheckSearchMatcher.Matches(q, CheckSearchMatcher.CheckSearchTarget.FromPaycheck(row.Paycheck, row.EmployeeName, row.RelationLabel));

    /// <summary>
    /// Checks run in this order: a paycheck that is both a correction and a void gets the
    /// voided-correction label, and hasReplacement matters only for voids that are not corrections.
    /// </summary>
    private static string GetRelationLabel(Paycheck paycheck, bool hasReplacement)
    {
        if (paycheck.IsCorrection && paycheck.IsVoid)
        {
            return AppResources.PayrollBulkReprint_RelVoidedCorrection;
        }

        if (paycheck.IsCorrection)
        {
            return AppResources.PayrollBulkReprint_RelReplacementCorrection;
        }

        if (paycheck.IsVoid && hasReplacement)
        {
            return AppResources.PayrollBulkReprint_RelOriginalReplaced;
        }

        if (paycheck.IsVoid)
        {
            return AppResources.PayrollBulkReprint_RelVoidedOriginal;
        }

        return AppResources.PayrollBulkReprint_RelOriginal;
    }

    private async Task PrintAllPayStubsAsync()
    {
        // Copies the visible rows without further filtering, so direct-deposit and void paychecks
        // are included, unlike in the check paths.
        var list = Rows.ToList();
        if (list.Count == 0)
        {
            return;
        }

        // Over the cap the whole job is refused and nothing is printed; e.g. 201 rows gives a
        // message with 200 and 201.
        if (list.Count > PrintBatchMax)
        {
            MessageBox.Show(
                string.Format(CultureInfo.CurrentCulture, AppResources.PayrollBulkReprint_TooManyForPrint, PrintBatchMax, list.Count),
                AppResources.PayrollBulkReprint_Title,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            return;
        }

        var company = await _companyService.GetByIdAsync(_companyId).ConfigureAwait(true);
        if (company is null)
        {
            MessageBox.Show(AppResources.PayrollBulkReprint_CompanyMissing, AppResources.PayrollBulkReprint_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Refreshes the cached snapshot with the company just read.
        _companyPrintSnapshot = company;
        var elements = await BuildPayStubPrintElementsAsync(company, list).ConfigureAwait(true);
        // If the factory builds no elements, the job stops with a warning and no print call is
        // made.
        if (elements.Count == 0)
        {
            MessageBox.Show(AppResources.PayrollBulkReprint_NoStubsBuilt, AppResources.PayrollBulkReprint_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var jobTitle = IsThreePayStubLayout
            ? AppResources.PayrollBulkReprint_PrintJobPayStubsThreePerPage
            : AppResources.PayrollBulkReprint_PrintJobPayStubs;
        await _pdfExportService.PrintReportsAsync(elements, jobTitle).ConfigureAwait(true);
        // Reports the number of elements sent to the printer, not the number of rows.
        StatusMessage = string.Format(CultureInfo.CurrentCulture, AppResources.PayrollBulkReprint_PrintedStubs, elements.Count);
    }

    private Task PrintAllPaychecksAsync()
    {
        // Direct-deposit rows are excluded; the skipped count picks between the "all direct
        // deposit" and "nothing to print" messages.
        var printable = Rows.Where(r => !r.Paycheck.IsDirectDeposit).ToList();
        var skipped = Rows.Count - printable.Count;

        if (printable.Count == 0)
        {
            MessageBox.Show(
                skipped > 0
                    ? AppResources.PayrollBulkReprint_AllDirectDeposit
                    : AppResources.PayrollBulkReprint_NoChecksToPrint,
                AppResources.PayrollBulkReprint_Title,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            return Task.CompletedTask;
        }

        // The cap applies to the paper-check count only.
        if (printable.Count > PrintBatchMax)
        {
            MessageBox.Show(
                string.Format(CultureInfo.CurrentCulture, AppResources.PayrollBulkReprint_TooManyForPrint, PrintBatchMax, printable.Count),
                AppResources.PayrollBulkReprint_Title,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            return Task.CompletedTask;
        }

        // With a valid set, this path shows an informational message and sets the status text
        // pointing the user to check printing setup, where OpenCheckPrintingSetupCommand opens the
        // dialog.
        MessageBox.Show(
            AppResources.PayrollBulkReprint_OpenCheckPrintingSetupToolTip,
            AppResources.PayrollBulkReprint_Title,
            MessageBoxButton.OK,
            MessageBoxImage.Information);
        StatusMessage = AppResources.PayrollBulkReprint_OpenCheckPrintingSetup;
        return Task.CompletedTask;
    }

    private async Task<List<object>> BuildPayStubPrintElementsAsync(Company company, List<BulkPaycheckRow> list)
    {
        // Display options come from the company passed in, which the caller has just fetched.
        var options = PayStubDisplayOptions.FromCompany(company);
        return await PayStubPrintElementFactory.BuildPrintElementsAsync(
            list.Select(r => r.Paycheck).ToList(),
            company,
            _employeesById,
            _ytdCalculator,
            options,
            IsThreePayStubLayout,
            id =>
            {
                // Name resolver for the factory; an unknown id falls back to the id's string form.
                return _employeesById.TryGetValue(id, out Employee? emp) ? emp.FullName : id.ToString();
            }).ConfigureAwait(true);
    }

    private async Task ExportPayStubsToFolderAsync()
    {
        var list = Rows.ToList();
        if (list.Count == 0)
        {
            return;
        }

        // Uses the same cap as printing, but with the export-specific message.
        if (list.Count > PrintBatchMax)
        {
            MessageBox.Show(
                string.Format(CultureInfo.CurrentCulture, AppResources.PayrollBulkReprint_TooManyForExport, PrintBatchMax, list.Count),
                AppResources.PayrollBulkReprint_Title,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            return;
        }

        var dlg = new Microsoft.Win32.OpenFolderDialog { Title = AppResources.PayrollBulkReprint_SelectFolderTitle };
        // Cancelling the dialog, or getting an empty folder name, ends the export with nothing
        // written.
        if (dlg.ShowDialog() != true)
        {
            return;
        }

        string? folder = dlg.FolderName;
        if (string.IsNullOrWhiteSpace(folder))
        {
            return;
        }

        var company = await _companyService.GetByIdAsync(_companyId).ConfigureAwait(true);
        if (company is null)
        {
            MessageBox.Show(AppResources.PayrollBulkReprint_CompanyMissing, AppResources.PayrollBulkReprint_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var options = PayStubDisplayOptions.FromCompany(company);

        int written = 0;
        foreach (var row in list)
        {
            // Rows whose employee is missing (shown under the placeholder name) are skipped
            // silently and not counted.
            if (!_employeesById.TryGetValue(row.Paycheck.EmployeeId, out Employee? emp))
            {
                continue;
            }

            // A null element is also skipped without a message.
            var spec = await PayStubPrintElementFactory.CreateSingleElementAsync(row.Paycheck, emp, company, _ytdCalculator, options).ConfigureAwait(true);
            if (spec is null)
            {
                continue;
            }

            // Name pattern is employee name, pay date as yyyyMMdd and the paycheck id as 32 hex
            // digits without hyphens; spaces become underscores before invalid characters are
            // stripped, and the id keeps files for the same employee and date distinct.
            var safeFile = SafeFileToken($"{row.EmployeeName}_{row.Paycheck.PayDate:yyyyMMdd}_{row.Paycheck.Id:N}".Replace(' ', '_'));
            var path = Path.Combine(folder, $"PayStub_{safeFile}.pdf");
            // Files are exported one at a time, in Rows order.
            await _pdfExportService.ExportReportAsync(spec, path).ConfigureAwait(true);
            written++;
        }

        // written can be smaller than the row count because of the skips above.
        StatusMessage = string.Format(CultureInfo.CurrentCulture, AppResources.PayrollBulkReprint_ExportedCount, written, folder);
    }

    private static string SafeFileToken(string name)
    {
        // Invalid characters are removed rather than replaced, so "A/B" becomes "AB".
        var invalid = Path.GetInvalidFileNameChars();
        return new string(name.Where(c => !invalid.Contains(c)).ToArray());
    }
}
