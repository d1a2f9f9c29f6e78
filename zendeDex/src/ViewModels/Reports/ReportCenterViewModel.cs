/*
 * Drives a report center screen for one company: it loads report definitions and the store,
 * employee and department lists, builds one card view model per definition, and filters those
 * cards by the selected category. Loading starts in the constructor without being awaited, so
 * Cards stays empty until LoadAsync finishes its work on the main thread. When a card asks to run,
 * GenerateAsync either opens a dedicated view model for a fixed set of report keys or runs the
 * report engine and opens a generic viewer. Every opened screen gets a callback that reopens this
 * view model. IsGenerating blocks a second run while one is in progress and disables the shortcut
 * commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Data;
using System.Collections.ObjectModel;
using Microsoft.Maui.ApplicationModel;
using zendeDex.Services.Reports;
using zendeDex.Database;
using zendeDex.Services.EFile;
using zendeDex.Services;
using zendeDex.Services.Payroll;

namespace zendeDex.ViewModels.Reports;

public sealed partial class ReportCenterViewModel : ViewModelBase
{
    /// <summary>
    /// Built-in preset names offered on every card; they are listed first and keep their spelling
    /// when a custom preset differs only by case.
    /// </summary>
    private static readonly IReadOnlyList<string> SystemPresetNames = ["Owner View", "CPA View", "HR Safe"];

    private readonly Guid _companyId;
    private readonly ReportDataService _dataService;
    private readonly ReportEngine _reportEngine;
    private readonly ExportService _exportService;
    private readonly ISettingsService _settingsService;
    /// <summary>
    /// Receives each screen to display; the report center passes itself through this action so a
    /// child screen can return here.
    /// </summary>
    private readonly Action<object> _openViewer;
    private readonly Action<EFileCorrectionTarget> _navigateToCorrectionTarget;
    private readonly IPaycheckService _paycheckService;
    private readonly ICompanyService _companyService;
    private readonly IEmployeeService _employeeService;
    private readonly IPdfExportService _pdfExportService;
    private readonly IPayrollBatchService _payrollBatchService;
    private readonly Action? _back;
    private ReportCategory _selectedCategory;
    private bool _isLoading;
    private bool _isGenerating;
    private string _statusMessage = string.Empty;

    public ReportCenterViewModel(
        Guid companyId,
        ReportDataService dataService,
        ReportEngine reportEngine,
        ExportService exportService,
        Action<object> openViewer,
        Action<EFileCorrectionTarget> navigateToCorrectionTarget,
        IPaycheckService paycheckService,
        ICompanyService companyService,
        IEmployeeService employeeService,
        IPdfExportService pdfExportService,
        ISettingsService settingsService,
        IPayrollBatchService payrollBatchService,
        Action? back = null)
    {
        _companyId = companyId;
        _dataService = dataService;
        _reportEngine = reportEngine;
        _exportService = exportService;
        _settingsService = settingsService;
        _openViewer = openViewer;
        _navigateToCorrectionTarget = navigateToCorrectionTarget;
        _paycheckService = paycheckService;
        _companyService = companyService;
        _employeeService = employeeService;
        _pdfExportService = pdfExportService;
        _payrollBatchService = payrollBatchService;
        _back = back;
        // Every value of ReportCategory becomes a selectable category.
        Categories = Enum.GetValues<ReportCategory>().ToList();
        Cards = new ObservableCollection<ReportCardItemViewModel>();
        VisibleCards = new ObservableCollection<ReportCardItemViewModel>();
        // FilteredCards is the default collection view over Cards, so adds and clears on Cards
        // reach it through collection-change notifications; only a category change needs an
        // explicit Refresh.
        FilteredCards = CollectionViewSource.GetDefaultView(Cards);
        FilteredCards.Filter = FilterByCategory;
        // Each shortcut command is disabled while a report is generating; the IsGenerating setter
        // prompts WPF to re-query these predicates.
        OpenBankReconciliationCommand = new AsyncRelayCommand(OpenBankReconciliationAsync, _ => !IsGenerating);
        OpenBankFeedSyncOpsCommand = new AsyncRelayCommand(OpenBankFeedSyncOpsAsync, _ => !IsGenerating);
        OpenAuthorizationPolicyAuditCommand = new AsyncRelayCommand(OpenAuthorizationPolicyAuditAsync, _ => !IsGenerating);
        OpenPayrollFinalizationGateCertificatesCommand = new AsyncRelayCommand(OpenPayrollFinalizationGateCertificatesAsync, _ => !IsGenerating);
        OpenPayrollFinalizationRiskTrendCommand = new AsyncRelayCommand(OpenPayrollFinalizationRiskTrendAsync, _ => !IsGenerating);
        // Bulk reprint opens its screen directly instead of going through GenerateAsync, so
        // opening it never sets IsGenerating.
        OpenPayrollBulkReprintCommand = new RelayCommand(_ => OpenPayrollBulkReprint(), _ => !IsGenerating);
        // Without a back action CloseCommand stays null, which hides the close button through
        // ShowCloseButton.
        if (back is not null)
        {
            CloseCommand = new RelayCommand(back);
        }
        // Fire-and-forget: the constructor returns before any data arrives, and LoadAsync catches
        // its own exceptions and reports them through StatusMessage.
        _ = LoadAsync();
    }

    public IReadOnlyList<ReportCategory> Categories { get; }
    public ObservableCollection<ReportCardItemViewModel> Cards { get; }
    public ObservableCollection<ReportCardItemViewModel> VisibleCards { get; }
    public ICollectionView FilteredCards { get; }
    public bool IsLoading
    {
        get => _isLoading;
        private set
        {
            // ShowBusyIndicator is derived, so it is raised only when SetProperty reports an
            // actual change.
            if (SetProperty(ref _isLoading, value))
            {
                OnPropertyChanged(nameof(ShowBusyIndicator));
            }
        }
    }

    public bool IsGenerating
    {
        get => _isGenerating;
        private set
        {
            if (SetProperty(ref _isGenerating, value))
            {
                OnPropertyChanged(nameof(ShowBusyIndicator));
                // Makes WPF re-evaluate CanExecute on its commands, so the shortcut commands
                // enable or disable as soon as generation starts or ends.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public bool ShowBusyIndicator => IsLoading || IsGenerating;
    public ICommand? CloseCommand { get; }
    public bool ShowCloseButton => CloseCommand is not null;

    public ReportCategory SelectedCategory
    {
        get => _selectedCategory;
        set
        {
            // Setting the same category again does nothing, which avoids a needless refresh of
            // both card views.
            if (!SetProperty(ref _selectedCategory, value))
            {
                return;
            }

            // Both card views must be updated: FilteredCards re-applies FilterByCategory, and
            // VisibleCards is rebuilt with the same rule.
            FilteredCards.Refresh();
            RefreshVisibleCards();
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public ICommand OpenBankReconciliationCommand { get; }
    public ICommand OpenBankFeedSyncOpsCommand { get; }
    public ICommand OpenAuthorizationPolicyAuditCommand { get; }
    public ICommand OpenPayrollFinalizationGateCertificatesCommand { get; }
    public ICommand OpenPayrollFinalizationRiskTrendCommand { get; }
    public ICommand OpenPayrollBulkReprintCommand { get; }

    private void OpenPayrollBulkReprint()
    {
        // The bulk reprint screen gets a back callback that reopens this report center.
        var vm = new PayrollBulkReprintViewModel(
            _companyId,
            _paycheckService,
            _companyService,
            _employeeService,
            _pdfExportService,
            () => _openViewer(this),
            false,
            _settingsService,
            _payrollBatchService);
        _openViewer(vm);
    }

    private async System.Threading.Tasks.Task LoadAsync()
    {
        IsLoading = true;
        try
        {
            // The lookups run one after another, and each continuation may resume on a pool thread
            // because of ConfigureAwait(false); the same three lists are handed to every card.
            var stores = await _dataService.GetStoresAsync(_companyId).ConfigureAwait(false);
            var employees = await _dataService.GetEmployeesAsync(_companyId).ConfigureAwait(false);
            var departments = await _dataService.GetDepartmentsAsync(_companyId).ConfigureAwait(false);
            // The badge is computed once per load and attached only to the startup diagnostics
            // card.
            var diagnosticsStatus = BuildMigrationDiagnosticsStatus();
            var presetOptionsByReportKey = await LoadPresetOptionsByReportKeyAsync().ConfigureAwait(false);
            var definitions = _reportEngine.GetDefinitions();

            // Cards is bound to the UI, so clearing and refilling it is marshalled onto the main
            // thread.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // Clearing first keeps the collection matching exactly the definitions returned by
                // this load.
                Cards.Clear();
                foreach (var definition in definitions)
                {
                    var badge = definition.Key.Equals("migration-startup-diagnostics", StringComparison.OrdinalIgnoreCase)
                        ? diagnosticsStatus
                        : null;
                    // Presets are looked up by a key built from the title; the dictionary ignores
                    // case. A report with no saved presets falls back to the three system names.
                    var reportKey = BuildReportPresetKey(definition.Title);
                    presetOptionsByReportKey.TryGetValue(reportKey, out var reportPresets);
                    Cards.Add(new ReportCardItemViewModel(
                        definition,
                        stores,
                        employees,
                        departments,
                        async card => await GenerateAsync(card),
                        badge,
                        reportPresets ?? SystemPresetNames));
                }

                // VisibleCards is a separate copy and must be rebuilt after Cards changes;
                // FilteredCards follows on its own.
                RefreshVisibleCards();
                StatusMessage = $"Loaded {Cards.Count} report definitions.";
            }).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            // A failure in any data lookup, the definition list or card building lands here; any
            // cards already added are kept.
            StatusMessage = "Unable to load report center: " + ex.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Rebuilds VisibleCards from Cards in their original order, using the same rule as
    /// FilterByCategory; with the All category every card is kept.
    /// </summary>
    private void RefreshVisibleCards()
    {
        VisibleCards.Clear();
        foreach (var card in Cards)
        {
            if (SelectedCategory == ReportCategory.All || card.Definition.Category == SelectedCategory)
            {
                VisibleCards.Add(card);
            }
        }
    }

    private async System.Threading.Tasks.Task GenerateAsync(ReportCardItemViewModel card)
    {
        // A second request while a report is running is ignored without a message, and the running
        // report keeps its status.
        if (IsGenerating)
        {
            return;
        }

        IsGenerating = true;
        try
        {
            StatusMessage = "Generating " + card.Definition.Title + "...";
            // Yield returns control to the caller before any report work starts, so the UI can
            // process the new status and busy state first.
            await System.Threading.Tasks.Task.Yield();

            // The keys below are compared case-insensitively and the first match wins. Each opens
            // a dedicated screen, built with fresh services over a new CompanyDbContextFactory,
            // and returns early, so the generic table path never runs for these keys. The finally
            // block still clears IsGenerating.
            if (string.Equals(card.Definition.Key, "profit-loss-statement", StringComparison.OrdinalIgnoreCase))
            {
                var companyName = await _dataService.GetCompanyDisplayNameAsync(_companyId);
                var plViewModel = new ProfitAndLossReportViewModel(
                    _companyId,
                    companyName,
                    new ProfitAndLossService(new CompanyDbContextFactory()),
                    new ProfitAndLossExportService(),
                    () => _openViewer(this),
                    card.StartDate,
                    card.EndDate,
                    card.SelectedStore);
                _openViewer(plViewModel);
                return;
            }

            if (string.Equals(card.Definition.Key, "cashflow-statement", StringComparison.OrdinalIgnoreCase))
            {
                var companyName = await _dataService.GetCompanyDisplayNameAsync(_companyId);
                var cfViewModel = new CashflowStatementViewModel(
                    _companyId,
                    companyName,
                    new CashflowAggregationService(new CompanyDbContextFactory()),
                    new CashflowExportService(),
                    () => _openViewer(this),
                    card.StartDate,
                    card.EndDate,
                    card.SelectedStore);
                _openViewer(cfViewModel);
                return;
            }

            if (string.Equals(card.Definition.Key, "cashflow-timeline", StringComparison.OrdinalIgnoreCase))
            {
                var companyName = await _dataService.GetCompanyDisplayNameAsync(_companyId);
                var timelineViewModel = new CashflowTimelineViewModel(
                    _companyId,
                    companyName,
                    new CashflowAggregationService(new CompanyDbContextFactory()),
                    new CashflowExportService(),
                    () => _openViewer(this),
                    card.StartDate,
                    card.EndDate,
                    card.SelectedStore);
                _openViewer(timelineViewModel);
                return;
            }

            if (string.Equals(card.Definition.Key, "ap-aging-30-60-90", StringComparison.OrdinalIgnoreCase))
            {
                var companyName = await _dataService.GetCompanyDisplayNameAsync(_companyId);
                var apViewModel = new APAgingReportViewModel(
                    _companyId,
                    companyName,
                    new APAgingService(new CompanyDbContextFactory()),
                    new APAgingExportService(),
                    () => _openViewer(this),
                    card.StartDate,
                    card.EndDate,
                    card.SelectedStore);
                _openViewer(apViewModel);
                return;
            }

            if (string.Equals(card.Definition.Key, "ar-aging-30-60-90", StringComparison.OrdinalIgnoreCase))
            {
                var companyName = await _dataService.GetCompanyDisplayNameAsync(_companyId);
                var arViewModel = new ARAgingReportViewModel(
                    _companyId,
                    companyName,
                    new zendeDex.Services.AR.ARAggregationService(new CompanyDbContextFactory()),
                    new zendeDex.Services.AR.ARExportService(),
                    () => _openViewer(this),
                    card.StartDate,
                    card.EndDate,
                    card.SelectedStore);
                _openViewer(arViewModel);
                return;
            }

            if (string.Equals(card.Definition.Key, "executive-owner-dashboard", StringComparison.OrdinalIgnoreCase))
            {
                var companyName = await _dataService.GetCompanyDisplayNameAsync(_companyId);
                var executiveViewModel = new zendeDex.ViewModels.Executive.ExecutiveDashboardViewModel(
                    _companyId,
                    companyName,
                    new zendeDex.Services.Executive.ExecutiveDashboardService(new CompanyDbContextFactory()),
                    new zendeDex.Services.Executive.ExecutiveExportService(),
                    () => _openViewer(this),
                    card.StartDate,
                    card.EndDate,
                    card.SelectedStore);
                _openViewer(executiveViewModel);
                return;
            }

            if (string.Equals(card.Definition.Key, "ai-financial-advisor", StringComparison.OrdinalIgnoreCase))
            {
                var companyName = await _dataService.GetCompanyDisplayNameAsync(_companyId);
                var advisorViewModel = new zendeDex.ViewModels.AI.FinancialAdvisorViewModel(
                    _companyId,
                    companyName,
                    new zendeDex.Services.AI.FinancialAdvisorService(new CompanyDbContextFactory()),
                    new zendeDex.Services.AI.FinancialAdvisorExportService(),
                    () => _openViewer(this),
                    card.StartDate,
                    card.EndDate,
                    card.SelectedStore);
                _openViewer(advisorViewModel);
                return;
            }

            if (string.Equals(card.Definition.Key, "ai-pricing-optimization", StringComparison.OrdinalIgnoreCase))
            {
                var companyName = await _dataService.GetCompanyDisplayNameAsync(_companyId);
                var pricingViewModel = new zendeDex.ViewModels.AI.PricingOptimizationViewModel(
                    _companyId,
                    companyName,
                    new zendeDex.Services.AI.PricingOptimizationService(new CompanyDbContextFactory()),
                    new zendeDex.Services.AI.PricingOptimizationExportService(),
                    () => _openViewer(this),
                    card.StartDate,
                    card.EndDate,
                    card.SelectedStore);
                _openViewer(pricingViewModel);
                return;
            }

            // The close integrity, bank reconciliation, collections and audit trail screens take
            // no store argument, so the card's store choice is not passed to them.
            if (string.Equals(card.Definition.Key, "accounting-close-integrity", StringComparison.OrdinalIgnoreCase))
            {
                var companyName = await _dataService.GetCompanyDisplayNameAsync(_companyId);
                var closeIntegrityViewModel = new AccountingCloseIntegrityViewModel(
                    _companyId,
                    companyName,
                    new zendeDex.Services.Accounting.AccountingPeriodLockService(new CompanyDbContextFactory()),
                    new zendeDex.Services.Accounting.AccountingIntegrityService(new CompanyDbContextFactory()),
                    new zendeDex.Services.Accounting.AccountingIntegrityExportService(),
                    () => _openViewer(this),
                    card.StartDate,
                    card.EndDate);
                _openViewer(closeIntegrityViewModel);
                return;
            }

            if (string.Equals(card.Definition.Key, "bank-reconciliation", StringComparison.OrdinalIgnoreCase))
            {
                var companyName = await _dataService.GetCompanyDisplayNameAsync(_companyId);
                var bankReconViewModel = new zendeDex.ViewModels.Banking.BankReconciliationViewModel(
                    _companyId,
                    companyName,
                    new zendeDex.Services.Banking.BankReconciliationService(new CompanyDbContextFactory()),
                    new zendeDex.Services.Banking.BankReconciliationExportService(),
                    () => _openViewer(this),
                    card.StartDate,
                    card.EndDate);
                _openViewer(bankReconViewModel);
                return;
            }

            if (string.Equals(card.Definition.Key, "ar-ap-collections-automation", StringComparison.OrdinalIgnoreCase))
            {
                var companyName = await _dataService.GetCompanyDisplayNameAsync(_companyId);
                // The collections service combines its own context factory with AR aggregation and
                // bill ledger services, and each of these gets a separate factory instance.
                var collectionsViewModel = new CollectionsAutomationViewModel(
                    _companyId,
                    companyName,
                    new zendeDex.Services.Accounting.CollectionsAutomationService(
                        new CompanyDbContextFactory(),
                        new zendeDex.Services.AR.ARAggregationService(new CompanyDbContextFactory()),
                        new zendeDex.Services.Bills.BillLedgerService(new CompanyDbContextFactory())),
                    new zendeDex.Services.Collections.CollectionsAutomationExportService(),
                    () => _openViewer(this),
                    card.StartDate,
                    card.EndDate);
                _openViewer(collectionsViewModel);
                return;
            }

            if (string.Equals(card.Definition.Key, "audit-trail", StringComparison.OrdinalIgnoreCase))
            {
                var companyName = await _dataService.GetCompanyDisplayNameAsync(_companyId);
                var auditViewModel = new zendeDex.ViewModels.Audit.AuditTrailViewModel(
                    _companyId,
                    companyName,
                    new zendeDex.Services.Audit.AuditTrailService(new CompanyDbContextFactory()),
                    new zendeDex.Services.Audit.AuditTrailExportService(),
                    () => _openViewer(this),
                    card.StartDate,
                    card.EndDate);
                _openViewer(auditViewModel);
                return;
            }

            // Any other key goes through the report engine. The dates are cut to midnight with
            // .Date, and EmployeeId is null when no employee is selected.
            var filter = new ReportFilter
            {
                StartDate = card.StartDate.Date,
                EndDate = card.EndDate.Date,
                Store = card.SelectedStore,
                Department = card.SelectedDepartment,
                EmployeeId = card.SelectedEmployee?.Id
            };

            // These awaits keep the caller's context, so the rest of this method stays on the UI
            // thread. That includes the status update and the _openViewer call.
            var table = await _reportEngine.GenerateAsync(_companyId, card.Definition.Key, filter);
            var companyDisplayName = await _dataService.GetCompanyDisplayNameAsync(_companyId);
            // Header fields are filled in on the returned table after generation: company name,
            // local timestamp, period label and a fixed confidentiality label.
            table.CompanyName = companyDisplayName;
            table.GeneratedAtLocal = DateTime.Now;
            table.ReportPeriodLabel = BuildPeriodLabel(card);
            table.ConfidentialityLabel = "CONFIDENTIAL - INTERNAL USE";
            // Yields again before building the viewer, which gives the UI a chance to process
            // pending work once the table is ready.
            await System.Threading.Tasks.Task.Yield();

            // The viewer receives the card's chosen preset and masking flag, plus the action that
            // navigates to correction targets.
            var viewer = new ReportViewerViewModel(
                table,
                _exportService,
                () => _openViewer(this),
                _navigateToCorrectionTarget,
                card.SelectedPresetName,
                card.MaskSensitiveData);
            _openViewer(viewer);
            StatusMessage = "Opened " + card.Definition.Title + ".";
        }
        catch (Exception ex)
        {
            // Failures from either path, including construction of a dedicated screen, are
            // reported here and do not propagate to the card's callback.
            StatusMessage = "Generate failed: " + ex.Message;
        }
        finally
        {
            // Runs on every path, including the early returns, so the commands become available
            // again.
            IsGenerating = false;
        }
    }

    /// <summary>
    /// Dates use the yyyy-MM-dd format. Store and department are added only when they are set to
    /// something other than blank or All in any case. For example, store North with department All
    /// gives the period followed by " | Store: North" and no department part.
    /// </summary>
    private static string BuildPeriodLabel(ReportCardItemViewModel card)
    {
        var period = $"{card.StartDate:yyyy-MM-dd} to {card.EndDate:yyyy-MM-dd}";
        var store = string.IsNullOrWhiteSpace(card.SelectedStore) || string.Equals(card.SelectedStore, "All", StringComparison.OrdinalIgnoreCase)
            ? string.Empty
            : " | Store: " + card.SelectedStore;
        var department = string.IsNullOrWhiteSpace(card.SelectedDepartment) || string.Equals(card.SelectedDepartment, "All", StringComparison.OrdinalIgnoreCase)
            ? string.Empty
            : " | Dept: " + card.SelectedDepartment;

        return "Period: " + period + store + department;
    }

    private bool FilterByCategory(object obj)
    {
        // Items that are not cards are hidden from the view.
        if (obj is not ReportCardItemViewModel card)
        {
            return false;
        }

        return SelectedCategory == ReportCategory.All || card.Definition.Category == SelectedCategory;
    }

    /// <summary>
    /// Reads the saved field presets from settings and builds, for each report key, the system
    /// preset names followed by that report's custom names. Keys with no valid presets get no
    /// entry, and a settings failure leaves the map as built so far.
    /// </summary>
    private async System.Threading.Tasks.Task<Dictionary<string, IReadOnlyList<string>>> LoadPresetOptionsByReportKeyAsync()
    {
        var result = new Dictionary<string, IReadOnlyList<string>>(StringComparer.OrdinalIgnoreCase);
        try
        {
            var settings = await _settingsService.LoadAsync().ConfigureAwait(false);
            // A null preset list is replaced with an empty one on the loaded settings object so
            // the query below can run.
            settings.ReportFieldPresets ??= [];
            // Entries without a key or name are skipped, and keys that differ only by case fall
            // into one group.
            var groups = settings.ReportFieldPresets
                .Where(x => !string.IsNullOrWhiteSpace(x.ReportKey) && !string.IsNullOrWhiteSpace(x.PresetName))
                .GroupBy(x => x.ReportKey, StringComparer.OrdinalIgnoreCase);
            foreach (var group in groups)
            {
                // Custom names are trimmed, deduplicated ignoring case and sorted alphabetically.
                var custom = group
                    .Select(x => x.PresetName.Trim())
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                    .ToList();
                // System names come first, and Distinct keeps the first occurrence. For example,
                // custom names Audit and cpa view become Owner View, CPA View, HR Safe, Audit.
                var merged = SystemPresetNames
                    .Concat(custom)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
                // The group key has the spelling of the first entry in the group; lookups ignore
                // case either way.
                result[group.Key] = merged;
            }
        }
        catch
        {
            // Keep defaults when settings cannot be read.
        }

        // Callers treat a missing key as system presets only.
        return result;
    }

    private Task OpenBankReconciliationAsync()
    {
        // Shortcut commands reuse the card flow by key, so the card's current dates, store and
        // preset selection apply.
        return OpenCardByKeyAsync("bank-reconciliation");
    }

    private Task OpenBankFeedSyncOpsAsync()
    {
        // This key and the payroll and authorization keys below have no dedicated branch in
        // GenerateAsync, so they open through the report engine and the generic viewer.
        return OpenCardByKeyAsync("bank-feed-sync-ops");
    }

    private Task OpenAuthorizationPolicyAuditAsync()
    {
        return OpenCardByKeyAsync("authorization-policy-audit");
    }

    private Task OpenPayrollFinalizationGateCertificatesAsync()
    {
        return OpenCardByKeyAsync("payroll-finalization-gate-certificates");
    }

    private Task OpenPayrollFinalizationRiskTrendAsync()
    {
        return OpenCardByKeyAsync("payroll-finalization-risk-trend");
    }

    private async Task OpenCardByKeyAsync(string key)
    {
        // Cards is empty until LoadAsync finishes, so a shortcut used before then only sets the
        // not-found status.
        var card = Cards.FirstOrDefault(c =>
            string.Equals(c.Definition.Key, key, StringComparison.OrdinalIgnoreCase));
        if (card is null)
        {
            StatusMessage = $"Unable to find report card '{key}'.";
            return;
        }

        // GenerateAsync applies the IsGenerating guard, so a shortcut used during another run is
        // ignored.
        await GenerateAsync(card);
    }

    /// <summary>
    /// Maps the latest recorded startup diagnostics for this company to one of three badges, each
    /// made of a text and two color strings.
    /// </summary>
    private ReportHealthBadge BuildMigrationDiagnosticsStatus()
    {
        if (!CompanyMigrationDiagnostics.TryGetLatest(_companyId, out var report))
        {
            return new ReportHealthBadge("No startup diagnostics yet", "#E6EAF2", "#324154");
        }

        if (report.HasFailures)
        {
            // The badge counts each step that did not succeed; for example, two failed steps give
            // "2 startup check(s) failed".
            var failed = report.Steps.Count(x => !x.Succeeded);
            return new ReportHealthBadge($"{failed} startup check(s) failed", "#FDE8E8", "#9B1C1C");
        }

        // The healthy badge shows the total run time reported by the diagnostics in milliseconds.
        return new ReportHealthBadge($"Startup checks healthy ({report.TotalDurationMs} ms)", "#E7F8EE", "#0F5132");
    }
}
