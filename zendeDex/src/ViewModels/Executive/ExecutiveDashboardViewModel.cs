/*
 * Backs an executive dashboard for one company: it holds the filter selections, turns them into a
 * filter, asks the dashboard service for data and copies the results into observable collections
 * for charts, KPI cards and store rows. The constructor sets defaults and starts InitializeAsync
 * without awaiting it. InitializeAsync restores the saved simple-mode preference, fills the filter
 * option lists, then runs the first RefreshAsync. Later refreshes come from ApplyFiltersCommand or
 * from overlay forms calling back after a save. The detail view and the quick-add and pay forms
 * share one overlay slot, DetailOverlayViewModel, so opening any of them replaces whatever was
 * shown.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using zendeDex.Services;
using zendeDex.Services.AR;
using zendeDex.Services.Bills;
using zendeDex.Services.Executive;
using zendeDex.Services.Expenses;
using zendeDex.Services.Income;
using zendeDex.Services.Reports;
using zendeDex.ViewModels.AR;
using zendeDex.ViewModels.Bills;
using zendeDex.ViewModels.Expenses;
using zendeDex.ViewModels.Income;
using zendeDex.Database;
using zendeDex.Models;

namespace zendeDex.ViewModels.Executive;

public sealed class ExecutiveDashboardViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly string _companyName;
    private readonly ExecutiveDashboardService _service;
    private readonly ExecutiveExportService _exportService;
    private readonly ISettingsService _settingsService;
    /// <summary>
    /// Invoked by both BackCommand and QuickGenerateReportsCommand.
    /// </summary>
    private readonly Action _backToCenter;
    /// <summary>
    /// Captured once at construction and used for every date label and currency string this class
    /// produces.
    /// </summary>
    private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

    private readonly IncomeAggregationService _incomeService;
    private readonly ExpenseLedgerService _expenseLedgerService;
    private readonly BillLedgerService _billLedgerService;
    private readonly ARAggregationService _arService;

    /// <summary>
    /// Final KPI values keyed by card key. The dictionary is never cleared, so a card whose key is
    /// missing from a later refresh keeps its previous target. A card that never had a target
    /// animates to zero.
    /// </summary>
    private readonly Dictionary<string, decimal> _kpiTargets = new();

    /// <summary>
    /// Default range is the first of the current month through today; on the 17th that is the 1st
    /// to the 17th.
    /// </summary>
    private DateTime _startDate = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateTime _endDate = DateTime.Today;
    private string _selectedStore = "All";
    private string _selectedCategory = "All";
    private string _selectedVendor = "All";
    private string _selectedCustomer = "All";
    private string _selectedStatus = "All";
    private bool _includeUnpaidBills = true;
    private bool _isSimpleMode;
    /// <summary>
    /// True only while LoadSimpleModePreferenceAsync assigns IsSimpleMode, so restoring the value
    /// does not write it straight back to settings.
    /// </summary>
    private bool _isApplyingPersistedSimpleMode;
    private string _statusMessage = "Loading executive dashboard...";
    private object? _detailOverlayViewModel;
    /// <summary>
    /// Stays null until the first successful refresh. The budget texts and OpenDetailAsync depend
    /// on it.
    /// </summary>
    private ExecutiveDashboardData? _latestDashboard;
    /// <summary>
    /// Taken from the latest dashboard summary and used as the target of the quick Pay Bill action.
    /// </summary>
    private Guid? _largestBillId;
    /// <summary>
    /// Combined with the company id to form the per-company settings key for simple mode.
    /// </summary>
    private const string SimpleModeScope = "ExecutiveDashboard";

    public ExecutiveDashboardViewModel(
        Guid companyId,
        string companyName,
        ExecutiveDashboardService service,
        ExecutiveExportService exportService,
        Action backToCenter,
        DateTime? initialStart = null,
        DateTime? initialEnd = null,
        string? initialStore = null)
    {
        _companyId = companyId;
        _companyName = companyName;
        _service = service;
        _exportService = exportService;
        // Created here rather than passed in, and shared by the preference load and the preference
        // save.
        _settingsService = new SettingsService();
        _backToCenter = backToCenter;

        // One factory feeds all four ledger services handed to the quick-action overlays.
        var factory = new CompanyDbContextFactory();
        _incomeService = new IncomeAggregationService(factory, _settingsService);
        _expenseLedgerService = new ExpenseLedgerService(factory, _settingsService);
        _billLedgerService = new BillLedgerService(factory);
        _arService = new ARAggregationService(factory);

        // Initial dates are reduced to their date part only. Their order is not checked here,
        // because BuildFilter swaps a reversed range.
        if (initialStart.HasValue)
        {
            _startDate = initialStart.Value.Date;
        }

        if (initialEnd.HasValue)
        {
            _endDate = initialEnd.Value.Date;
        }

        // A blank or whitespace store keeps the "All" default. InitializeAsync later replaces a
        // store that is not in the loaded list.
        if (!string.IsNullOrWhiteSpace(initialStore))
        {
            _selectedStore = initialStore;
        }

        // Seeded with "All" so the selectors have a value before the options load. InitializeAsync
        // replaces these lists wholesale.
        Stores = new ObservableCollection<string> { "All" };
        Categories = new ObservableCollection<string> { "All" };
        Vendors = new ObservableCollection<string> { "All" };
        Customers = new ObservableCollection<string> { "All" };
        Statuses = new ObservableCollection<string> { "All", "Unpaid", "PartiallyPaid", "Overdue" };

        // Card keys must match the Key values of the KPIs the service returns, or the card never
        // updates. The boolean marks cards shown as percentages. The "store" card is formatted
        // separately in AnimateKpisAsync.
        KpiCards = new ObservableCollection<ExecutiveKpiCardItem>
        {
            new("income", "Total Income", false),
            new("expense", "Total Expenses", false),
            new("bills", "Total Bills Due", false),
            new("profit", "Net Profit", false),
            new("cash", "Cash on Hand", false),
            new("ar", "AR Outstanding", false),
            new("ap", "AP Outstanding", false),
            new("budget", "Budget Variance %", true),
            new("store", "Store Performance Score", true)
        };

        NetIncomeTrend = [];
        CashflowDaily = [];
        CashflowWeekly = [];
        CashflowMonthly = [];
        IncomeVsExpenses = [];
        BillsTimeline = [];
        ArAging = [];
        ApAging = [];
        StoreRows = [];

        BackCommand = new RelayCommand(() => _backToCenter());
        ApplyFiltersCommand = new AsyncRelayCommand(RefreshAsync);
        OpenDetailCommand = new ExecutiveAsyncRelayCommand<object?>(OpenDetailAsync);
        // Clearing the overlay also raises HasDetailOverlay through the property setter.
        CloseDetailCommand = new RelayCommand(() => DetailOverlayViewModel = null);

        QuickAddIncomeCommand = new RelayCommand(OpenAddIncome);
        QuickAddExpenseCommand = new RelayCommand(OpenAddExpense);
        QuickAddBillCommand = new RelayCommand(OpenAddBill);
        QuickAddInvoiceCommand = new RelayCommand(OpenAddInvoice);
        QuickPayBillCommand = new RelayCommand(OpenPayBill);
        // Only sets a status message and opens nothing.
        QuickRunPayrollCommand = new RelayCommand(() => StatusMessage = "Run Payroll quick action is reserved for future expansion.");
        QuickGenerateReportsCommand = new RelayCommand(() => _backToCenter());

        // The task is discarded, but InitializeAsync catches its own exceptions and reports them
        // through StatusMessage.
        _ = InitializeAsync();
    }

    public ObservableCollection<string> Stores { get; }
    public ObservableCollection<string> Categories { get; }
    public ObservableCollection<string> Vendors { get; }
    public ObservableCollection<string> Customers { get; }
    public ObservableCollection<string> Statuses { get; }
    public ObservableCollection<ExecutiveKpiCardItem> KpiCards { get; }

    public ObservableCollection<LineChartPointItem> NetIncomeTrend { get; }
    public ObservableCollection<LineChartPointItem> CashflowDaily { get; }
    public ObservableCollection<ChartSegmentItem> CashflowWeekly { get; }
    public ObservableCollection<ChartSegmentItem> CashflowMonthly { get; }
    public ObservableCollection<ChartSegmentItem> IncomeVsExpenses { get; }
    public ObservableCollection<ChartSegmentItem> BillsTimeline { get; }
    public ObservableCollection<ChartSegmentItem> ArAging { get; }
    public ObservableCollection<ChartSegmentItem> ApAging { get; }
    public ObservableCollection<ExecutiveStoreSummary> StoreRows { get; }

    public DateTime StartDate
    {
        get => _startDate;
        set => SetProperty(ref _startDate, value);
    }

    public DateTime EndDate
    {
        get => _endDate;
        set => SetProperty(ref _endDate, value);
    }

    public string SelectedStore
    {
        get => _selectedStore;
        set => SetProperty(ref _selectedStore, value);
    }

    public string SelectedCategory
    {
        get => _selectedCategory;
        set => SetProperty(ref _selectedCategory, value);
    }

    public string SelectedVendor
    {
        get => _selectedVendor;
        set => SetProperty(ref _selectedVendor, value);
    }

    public string SelectedCustomer
    {
        get => _selectedCustomer;
        set => SetProperty(ref _selectedCustomer, value);
    }

    public string SelectedStatus
    {
        get => _selectedStatus;
        set => SetProperty(ref _selectedStatus, value);
    }

    public bool IncludeUnpaidBills
    {
        get => _includeUnpaidBills;
        set => SetProperty(ref _includeUnpaidBills, value);
    }

    /// <summary>
    /// Persists only when the value actually changed and the change did not come from restoring the
    /// saved preference.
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

            if (_isApplyingPersistedSimpleMode)
            {
                return;
            }

            _ = PersistSimpleModePreferenceAsync();
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// Computed from _latestDashboard, so RefreshAsync must raise change notifications for these
    /// texts itself after storing a new dashboard.
    /// </summary>
    public string BudgetIncomeText => _latestDashboard != null
        ? $"Budgeted Income {FormatCurrency(_latestDashboard.BudgetSnapshot.BudgetedIncome)} vs Actual {FormatCurrency(_latestDashboard.BudgetSnapshot.ActualIncome)} ({_latestDashboard.BudgetSnapshot.IncomeVariancePercent:N2}%)"
        : "Budgeted Income: -";

    public string BudgetExpenseText => _latestDashboard != null
        ? $"Budgeted Expenses {FormatCurrency(_latestDashboard.BudgetSnapshot.BudgetedExpenses)} vs Actual {FormatCurrency(_latestDashboard.BudgetSnapshot.ActualExpenses)} ({_latestDashboard.BudgetSnapshot.ExpenseVariancePercent:N2}%)"
        : "Budgeted Expenses: -";

    /// <summary>
    /// Falls back to the on-target text both before any load and when the snapshot has no alert.
    /// </summary>
    public string BudgetAlertText => _latestDashboard?.BudgetSnapshot.AlertMessage ?? "Budget tracking is on target.";

    public object? DetailOverlayViewModel
    {
        get => _detailOverlayViewModel;
        private set
        {
            if (!SetProperty(ref _detailOverlayViewModel, value))
            {
                return;
            }

            // HasDetailOverlay is derived from this property, so it is announced only when the
            // overlay actually changes.
            OnPropertyChanged(nameof(HasDetailOverlay));
        }
    }

    public bool HasDetailOverlay => DetailOverlayViewModel is not null;

    public ICommand BackCommand { get; }
    public ICommand ApplyFiltersCommand { get; }
    public ICommand OpenDetailCommand { get; }
    public ICommand CloseDetailCommand { get; }

    public ICommand QuickAddIncomeCommand { get; }
    public ICommand QuickAddExpenseCommand { get; }
    public ICommand QuickAddBillCommand { get; }
    public ICommand QuickAddInvoiceCommand { get; }
    public ICommand QuickPayBillCommand { get; }
    public ICommand QuickRunPayrollCommand { get; }
    public ICommand QuickGenerateReportsCommand { get; }

    private async Task InitializeAsync()
    {
        try
        {
            // Failures in the preference load are swallowed inside it, so they cannot stop the
            // filter options or the first refresh.
            await LoadSimpleModePreferenceAsync().ConfigureAwait(true);

            var options = await _service.GetFilterOptionsAsync(_companyId).ConfigureAwait(true);
            ReplaceItems(Stores, options.Stores);
            ReplaceItems(Categories, options.Categories);
            ReplaceItems(Vendors, options.Vendors);
            ReplaceItems(Customers, options.Customers);
            ReplaceItems(Statuses, options.Statuses);

            // Keeps the initial store only if the loaded list contains it. Otherwise it uses the
            // first entry, or "All" when the list is empty.
            if (!Stores.Contains(SelectedStore))
            {
                SelectedStore = Stores.FirstOrDefault() ?? "All";
            }

            await RefreshAsync().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to generate executive dashboard: " + ex.Message;
        }
    }

    private async Task LoadSimpleModePreferenceAsync()
    {
        try
        {
            var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
            // The "N" format writes the id as 32 hex digits without hyphens, followed by
            // ":ExecutiveDashboard".
            var scopeKey = $"{_companyId:N}:{SimpleModeScope}";
            // A value saved for this company and scope wins. Otherwise the global dashboard
            // default applies.
            var simpleMode = settings.AnalyticsSimpleModeByScope is not null
                && settings.AnalyticsSimpleModeByScope.TryGetValue(scopeKey, out var saved)
                ? saved
                : settings.DashboardSimpleModeDefault;

            // The flag is set before the assignment so the IsSimpleMode setter skips persisting.
            // The finally block resets it even if loading throws.
            _isApplyingPersistedSimpleMode = true;
            IsSimpleMode = simpleMode;
        }
        catch
        {
            // Best-effort preference restore.
        }
        finally
        {
            _isApplyingPersistedSimpleMode = false;
        }
    }

    private async Task PersistSimpleModePreferenceAsync()
    {
        try
        {
            var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
            // Creates the map on first save so the indexer below has something to write into.
            settings.AnalyticsSimpleModeByScope ??= [];
            // Overwrites only this company's entry and leaves other scopes as they were.
            settings.AnalyticsSimpleModeByScope[$"{_companyId:N}:{SimpleModeScope}"] = IsSimpleMode;
            await _settingsService.SaveAsync(settings).ConfigureAwait(true);
        }
        catch
        {
            // Ignore preference save failures to keep analytics responsive.
        }
    }

    private async Task RefreshAsync()
    {
        try
        {
            StatusMessage = "Generating executive dashboard...";

            // Rebuilt on each refresh so the current selections are used.
            var filter = BuildFilter();
            var dashboard = await _service.GetDashboardAsync(_companyId, filter).ConfigureAwait(true);

            // Stored before the collections are refilled, so the detail and pay actions see the
            // newest data even while the KPI animation runs.
            _latestDashboard = dashboard;
            _largestBillId = dashboard.Summary.LargestOutstandingBillId;

            // Each collection is cleared and refilled from the service result, with dates turned
            // into culture-formatted labels.
            ReplaceItems(NetIncomeTrend, dashboard.Trend.Select(x => new LineChartPointItem
            {
                Label = x.Date.ToString("MMM dd", _culture),
                Value = x.NetIncome
            }));

            ReplaceItems(CashflowDaily, dashboard.CashflowDaily.Select(x => new LineChartPointItem { Label = x.PeriodStart.ToString("MMM dd", _culture), Value = x.NetCash }));
            ReplaceItems(CashflowWeekly, dashboard.CashflowWeekly.Select(x => new ChartSegmentItem { Label = x.PeriodLabel, Value = x.NetCash }));
            ReplaceItems(CashflowMonthly, dashboard.CashflowMonthly.Select(x => new ChartSegmentItem { Label = x.PeriodStart.ToString("MMM yyyy", _culture), Value = x.NetCash }));

            // These series arrive as label/value tuples, with Item1 as the label and Item2 as the
            // value.
            ReplaceItems(IncomeVsExpenses, dashboard.IncomeVsExpenses.Select(x => new ChartSegmentItem { Label = x.Item1, Value = x.Item2 }));
            ReplaceItems(BillsTimeline, dashboard.BillsTimeline.Select(x => new ChartSegmentItem { Label = x.Item1, Value = x.Item2 }));
            ReplaceItems(ArAging, dashboard.ArAging.Select(x => new ChartSegmentItem { Label = x.BucketLabel, Value = x.TotalBalance }));
            ReplaceItems(ApAging, dashboard.ApAging.Select(x => new ChartSegmentItem { Label = x.BucketLabel, Value = x.TotalBalance }));

            ReplaceItems(StoreRows, dashboard.Stores);

            // Awaited, so the budget notifications and the success message appear only after the
            // KPI animation finishes.
            await AnimateKpisAsync(dashboard.Kpis).ConfigureAwait(true);

            OnPropertyChanged(nameof(BudgetIncomeText));
            OnPropertyChanged(nameof(BudgetExpenseText));
            OnPropertyChanged(nameof(BudgetAlertText));
            StatusMessage = $"Executive dashboard generated for {StartDate:yyyy-MM-dd} to {EndDate:yyyy-MM-dd}.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to generate executive dashboard: " + ex.Message;
        }
    }

    private async Task AnimateKpisAsync(IReadOnlyList<ExecutiveKPI> kpis)
    {
        foreach (var card in KpiCards)
        {
            // Cards are matched to KPIs by key. A card with no matching KPI keeps its old change,
            // glyph and brush.
            var kpi = kpis.FirstOrDefault(x => x.Key == card.Key);
            if (kpi is null)
            {
                continue;
            }

            _kpiTargets[card.Key] = kpi.Value;
            // A value of 3.456 shows as "+3.46%" and -2 shows as "-2.00%". Zero counts as
            // non-negative and gets a plus sign.
            card.ChangeDisplay = $"{(kpi.ChangePercent >= 0 ? "+" : string.Empty)}{kpi.ChangePercent:N2}%";
            card.TrendGlyph = kpi.IsPositiveTrend ? "â–²" : "â–¼";
            card.TrendBrush = kpi.IsPositiveTrend ? "#2D6A4F" : "#D85656";
        }

        // Counts each value up over 22 steps using step/22 as the ratio. For a target of 1100,
        // step 11 shows 550 and step 22 shows exactly 1100.
        const int steps = 22;
        for (var step = 1; step <= steps; step++)
        {
            var ratio = (decimal)step / steps;

            foreach (var card in KpiCards)
            {
                var target = _kpiTargets.GetValueOrDefault(card.Key) * ratio;
                // Percent cards get a percent sign, the store score is shown as a plain
                // two-decimal number, and every other card is shown as currency.
                if (card.IsPercent)
                {
                    card.ValueDisplay = $"{target:N2}%";
                }
                else if (card.Key == "store")
                {
                    card.ValueDisplay = $"{target:N2}";
                }
                else
                {
                    card.ValueDisplay = FormatCurrency(target);
                }
            }

            // The short delay between steps gives the counting animation its pace.
            // ConfigureAwait(true) resumes on the captured context, so the card updates stay
            // there.
            await Task.Delay(16).ConfigureAwait(true);
        }
    }

    private async Task OpenDetailAsync(object? parameter)
    {
        // Does nothing until a dashboard has loaded, because the detail view needs
        // _latestDashboard.
        if (_latestDashboard == null)
        {
            return;
        }

        // A non-string parameter becomes "All". Scopes starting with "Trend:", in any letter case,
        // are also widened to "All".
        var scope = parameter as string ?? "All";
        if (scope.StartsWith("Trend:", StringComparison.OrdinalIgnoreCase))
        {
            scope = "All";
        }

        var rows = await _service.GetDetailRowsAsync(_companyId, BuildFilter(), scope).ConfigureAwait(true);

        // The detail view receives its own close callback that empties the shared overlay slot.
        DetailOverlayViewModel = new ExecutiveDetailViewModel(
            _companyName,
            StartDate,
            EndDate,
            _latestDashboard,
            rows,
            _exportService,
            () => DetailOverlayViewModel = null);
    }

    private void OpenAddIncome()
    {
        // Saving triggers a background refresh, and closing empties the overlay. The two are
        // separate callbacks.
        DetailOverlayViewModel = new AddIncomeViewModel(
            _companyId,
            _incomeService,
            () => _ = RefreshAsync(),
            () => DetailOverlayViewModel = null);
    }

    private void OpenAddExpense()
    {
        DetailOverlayViewModel = new AddExpenseViewModel(
            _companyId,
            _expenseLedgerService,
            () => _ = RefreshAsync(),
            () => DetailOverlayViewModel = null);
    }

    private void OpenAddBill()
    {
        DetailOverlayViewModel = new AddBillViewModel(
            _companyId,
            _billLedgerService,
            onSaved: () => _ = RefreshAsync(),
            close: () => DetailOverlayViewModel = null,
            editBillId: null);
    }

    private void OpenAddInvoice()
    {
        // The invoice form reports through a single close callback whether it saved. The dashboard
        // refreshes only when it did.
        DetailOverlayViewModel = new AddInvoiceViewModel(
            _companyId,
            _arService,
            close: saved =>
            {
                DetailOverlayViewModel = null;
                if (saved)
                {
                    _ = RefreshAsync();
                }
            });
    }

    private void OpenPayBill()
    {
        // The id comes from the last refresh, so it is empty before the first load or when the
        // summary reports no outstanding bill.
        if (!_largestBillId.HasValue)
        {
            StatusMessage = "No outstanding bill is available to pay.";
            return;
        }

        DetailOverlayViewModel = new PayBillViewModel(
            _companyId,
            _largestBillId.Value,
            _billLedgerService,
            onSaved: () => _ = RefreshAsync(),
            close: () => DetailOverlayViewModel = null);
    }

    private ExecutiveDashboardFilter BuildFilter()
    {
        // A reversed range is swapped. A start on the 10th and an end on the 2nd becomes a filter
        // from the 2nd to the 10th, while the bound properties stay as entered.
        var start = StartDate.Date;
        var end = EndDate.Date;
        if (end < start)
        {
            (start, end) = (end, start);
        }

        // Blank or whitespace selections are sent as "All".
        return new ExecutiveDashboardFilter
        {
            StartDate = start,
            EndDate = end,
            Store = string.IsNullOrWhiteSpace(SelectedStore) ? "All" : SelectedStore,
            Category = string.IsNullOrWhiteSpace(SelectedCategory) ? "All" : SelectedCategory,
            Vendor = string.IsNullOrWhiteSpace(SelectedVendor) ? "All" : SelectedVendor,
            Customer = string.IsNullOrWhiteSpace(SelectedCustomer) ? "All" : SelectedCustomer,
            Status = string.IsNullOrWhiteSpace(SelectedStatus) ? "All" : SelectedStatus,
            IncludeUnpaidBills = IncludeUnpaidBills
        };
    }

    /// <summary>
    /// "C2" formats the value as currency with two decimals, using the culture captured at
    /// construction.
    /// </summary>
    private string FormatCurrency(decimal value)
        => string.Format(_culture, "{0:C2}", value);

    private static void ReplaceItems<T>(ObservableCollection<T> target, IEnumerable<T> source)
    {
        // Clearing and re-adding notifies bound views with a reset followed by one add per item.
        target.Clear();
        foreach (var item in source)
        {
            target.Add(item);
        }
    }
}
