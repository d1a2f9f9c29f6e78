/*
 * Drives an expense dashboard for one company: it turns date, category, vendor, payment-method and
 * store selections into an ExpenseFilter, asks the expense aggregation and income services for
 * totals, and fills observable chart, ledger and KPI collections that a view binds to.
 * Construction wires the services and starts an unawaited initialization that loads saved
 * preferences, then filter options, then applies the date preset and refreshes. Three groups of
 * preference properties write back to settings when the user changes them, while guard flags stop
 * that write-back and its refresh while saved values are being applied. Add, category and vendor
 * panels and a drill-down list all share a single overlay slot, and a save in an overlay reloads
 * the options before refreshing.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Services.Expenses;
using zendeDex.Services.Income;
using zendeDex.ViewModels;
using zendeDex.ViewModels.Income;

namespace zendeDex.ViewModels.Expenses;

/// <summary>
/// Every refresh path ends in RefreshAsync, which rebuilds all bound collections and KPI strings
/// from one dashboard result; the date and selection setters only store values, so a new selection
/// takes effect when a command triggers a refresh.
/// </summary>
public sealed class ExpenseTrackerViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly ExpenseLedgerService _ledgerService;
    private readonly ExpenseAggregationService _aggregationService;
    private readonly IncomeAggregationService _incomeAggregationService;
    private readonly ExpenseExportService _exportService;
    private readonly ISettingsService _settingsService;
    /// <summary>
    /// Captured once at construction; chart labels, drill-down titles and currency text are all
    /// formatted with this culture.
    /// </summary>
    private readonly CultureInfo _culture = CultureInfo.CurrentCulture;
    /// <summary>
    /// Final KPI values of the latest refresh, keyed "expense", "burn", "avgDaily", "net" and
    /// "income"; AnimateKpisAsync overwrites them on each refresh and scales them up to build the
    /// displayed text.
    /// </summary>
    private readonly Dictionary<string, decimal> _kpiTargets = [];

    private DateTime _startDate;
    private DateTime _endDate;
    private ExpenseDateRangePreset _selectedDatePreset;
    private string _selectedCategory;
    private string _selectedVendor;
    private string _selectedPaymentMethod;
    private string _selectedStoreLocation;
    private bool _isFilterPanelExpanded;
    private bool _isSimpleMode;
    /// <summary>
    /// This flag and the two like it below are true only while a Load…Async method assigns a saved
    /// value, so the matching setter skips persisting and refreshing.
    /// </summary>
    private bool _isApplyingPersistedSimpleMode;
    private bool _includePayrollAutoExpense;
    private bool _isApplyingPayrollAutoPreference;
    private string _financeAccountingBasis;
    private bool _splitEmployerTaxOnRemittance;
    private bool _allocatePayrollLaborByStore;
    private bool _isApplyingFinancePrefs;
    private bool _isBusy;
    private string _statusMessage;
    private object? _overlayPanelViewModel;

    private string _totalExpensesDisplay;
    private string _burnRateDisplay;
    private string _largestCategoryDisplay;
    private string _topVendorDisplay;
    private string _averageDailyExpenseDisplay;
    private string _netIncomeDisplay;
    private string _incomeTotalDisplay;
    private string _netMarginDisplay;
    private string _netHealthBadgeText;
    private string _netHealthBadgeBackground;
    private string _netHealthBadgeForeground;

    /// <summary>
    /// All services share one CompanyDbContextFactory and one SettingsService, and the aggregation
    /// service is built on top of the ledger and income services.
    /// </summary>
    public ExpenseTrackerViewModel(Company company)
    {
        Company = company;
        _companyId = company.Id;

        var factory = new CompanyDbContextFactory();
        _settingsService = new SettingsService();
        _ledgerService = new ExpenseLedgerService(factory, _settingsService);
        _incomeAggregationService = new IncomeAggregationService(factory, _settingsService);
        _aggregationService = new ExpenseAggregationService(_ledgerService, _incomeAggregationService);
        _exportService = new ExpenseExportService();

        // Each option list starts with only "All", so bindings have a valid selection before
        // LoadFilterOptionsAsync replaces the lists.
        Categories = ["All"];
        Vendors = ["All"];
        PaymentMethods = ["All"];
        StoreLocations = ["All"];
        DatePresets = Enum.GetValues<ExpenseDateRangePreset>();
        FinanceAccountingBasisChoices = ["Accrual", "Cash"];

        ExpenseTrend = [];
        NetProfitTrend = [];
        CategoryChart = [];
        VendorChart = [];
        PaymentChart = [];
        LedgerRows = [];

        // Apply and Refresh run the same refresh; because the selection setters do not refresh on
        // their own, these commands are what make a changed filter take effect.
        ApplyFiltersCommand = new AsyncRelayCommand(RefreshAsync);
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        DatePresetChangedCommand = new AsyncRelayCommand(ApplyDatePresetAndRefreshAsync);
        ToggleFilterPanelCommand = new RelayCommand(() => IsFilterPanelExpanded = !IsFilterPanelExpanded);
        OpenAddExpenseCommand = new RelayCommand(OpenAddExpense);
        OpenCategoryManagerCommand = new RelayCommand(OpenCategoryManager);
        OpenVendorManagerCommand = new RelayCommand(OpenVendorManager);
        CloseOverlayCommand = new RelayCommand(() => OverlayPanelViewModel = null);
        DrillDownCommand = new AsyncRelayCommand<object?>(OpenDrillDownAsync);

        // These starting dates are placeholders: the preset is ThisMonth, so
        // ApplyDatePresetAndRefreshAsync resets StartDate to the first of the month before the
        // first query.
        var today = DateTime.Today;
        _startDate = today.AddDays(-29);
        _endDate = DateTime.Today;
        _selectedDatePreset = ExpenseDateRangePreset.ThisMonth;
        _selectedCategory = "All";
        _selectedVendor = "All";
        _selectedPaymentMethod = "All";
        _selectedStoreLocation = "All";

        _isFilterPanelExpanded = true;
        _includePayrollAutoExpense = true;
        _financeAccountingBasis = "Accrual";
        _statusMessage = "Loading expense analytics...";

        // Placeholder KPI text shown until the first refresh finishes; the badge defaults match
        // the WATCH state in ApplyHealthBadge.
        _totalExpensesDisplay = "$0.00";
        _burnRateDisplay = "$0.00";
        _largestCategoryDisplay = "-";
        _topVendorDisplay = "-";
        _averageDailyExpenseDisplay = "$0.00";
        _netIncomeDisplay = "$0.00";
        _incomeTotalDisplay = "$0.00";
        _netMarginDisplay = "0.00%";
        _netHealthBadgeText = "WATCH";
        _netHealthBadgeBackground = "#FEF3C7";
        _netHealthBadgeForeground = "#92400E";

        // Not awaited: the constructor returns at once and the data loads in the background; a
        // failure inside the refresh is reported through StatusMessage.
        InitializeAsync();
    }

    public Company Company { get; }

    public IReadOnlyList<ExpenseDateRangePreset> DatePresets { get; }

    public ObservableCollection<string> Categories { get; }

    public ObservableCollection<string> Vendors { get; }

    public ObservableCollection<string> PaymentMethods { get; }

    public ObservableCollection<string> StoreLocations { get; }

    public ObservableCollection<LineChartPointItem> ExpenseTrend { get; }

    public ObservableCollection<LineChartPointItem> NetProfitTrend { get; }

    public ObservableCollection<ChartSegmentItem> CategoryChart { get; }

    public ObservableCollection<ChartSegmentItem> VendorChart { get; }

    public ObservableCollection<ChartSegmentItem> PaymentChart { get; }

    public ObservableCollection<ExpenseLedgerRow> LedgerRows { get; }

    public ICommand ApplyFiltersCommand { get; }

    public ICommand RefreshCommand { get; }

    public ICommand DatePresetChangedCommand { get; }

    public ICommand ToggleFilterPanelCommand { get; }

    public ICommand OpenAddExpenseCommand { get; }

    public ICommand OpenCategoryManagerCommand { get; }

    public ICommand OpenVendorManagerCommand { get; }

    public ICommand CloseOverlayCommand { get; }

    public ICommand DrillDownCommand { get; }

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

    public ExpenseDateRangePreset SelectedDatePreset
    {
        get => _selectedDatePreset;
        set => SetProperty(ref _selectedDatePreset, value);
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

    public string SelectedPaymentMethod
    {
        get => _selectedPaymentMethod;
        set => SetProperty(ref _selectedPaymentMethod, value);
    }

    public string SelectedStoreLocation
    {
        get => _selectedStoreLocation;
        set => SetProperty(ref _selectedStoreLocation, value);
    }

    public bool IsFilterPanelExpanded
    {
        get => _isFilterPanelExpanded;
        set => SetProperty(ref _isFilterPanelExpanded, value);
    }

    public bool IsSimpleMode
    {
        get => _isSimpleMode;
        set
        {
            // Nothing more happens when SetProperty reports no change, so repeating the current
            // value neither saves nor notifies.
            if (!SetProperty(ref _isSimpleMode, value))
                return;

            if (_isApplyingPersistedSimpleMode)
                return;
            // Fire-and-forget save; the task is discarded, and PersistSimpleModePreferenceAsync
            // swallows its own errors.
            _ = PersistSimpleModePreferenceAsync();
        }
    }

    /// <summary>
    /// Assigns the saved mode through the property so the view is notified; the guard is raised
    /// only after the await and cleared in finally, so later user toggles are persisted again even
    /// if the load fails.
    /// </summary>
    private async Task LoadSimpleModePreferenceAsync()
    {
        try
        {
            // ConfigureAwait(true) resumes on the captured synchronization context, so the
            // property assignment that follows raises its change notification there.
            var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
            _isApplyingPersistedSimpleMode = true;
            IsSimpleMode = settings.ExpenseTrackerSimpleMode;
        }
        catch
        {
            // Ignore read failures and keep default mode.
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
            // Loads the whole settings object, changes one field and saves it, so the saved object
            // carries the other values LoadAsync returned.
            var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
            settings.ExpenseTrackerSimpleMode = IsSimpleMode;
            await _settingsService.SaveAsync(settings).ConfigureAwait(true);
        }
        catch
        {
            // Keep UI usable even if persistence fails.
        }
    }

    public bool IncludePayrollAutoExpense
    {
        get => _includePayrollAutoExpense;
        set
        {
            if (!SetProperty(ref _includePayrollAutoExpense, value))
                return;

            if (_isApplyingPayrollAutoPreference)
                return;

            // Saving and refreshing start together and neither is awaited, so the refresh does not
            // wait for the save to finish.
            _ = PersistPayrollAutoPreferenceAsync();
            _ = RefreshAsync();
        }
    }

    private async Task LoadPayrollAutoPreferenceAsync()
    {
        try
        {
            var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
            // With the guard raised, applying the saved value triggers neither a save nor a
            // refresh; the refresh at the end of InitializeAsync covers the loaded value.
            _isApplyingPayrollAutoPreference = true;
            IncludePayrollAutoExpense = settings.ExpenseIncludePayrollAutoFeed;
        }
        catch
        {
            // Ignore and keep default behavior.
        }
        finally
        {
            _isApplyingPayrollAutoPreference = false;
        }
    }

    private async Task PersistPayrollAutoPreferenceAsync()
    {
        try
        {
            var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
            settings.ExpenseIncludePayrollAutoFeed = IncludePayrollAutoExpense;
            await _settingsService.SaveAsync(settings).ConfigureAwait(true);
        }
        catch
        {
            // Keep UI usable even if persistence fails.
        }
    }

    public ObservableCollection<string> FinanceAccountingBasisChoices { get; }

    public string FinanceAccountingBasis
    {
        get => _financeAccountingBasis;
        set
        {
            if (!SetProperty(ref _financeAccountingBasis, value))
                return;
            // FinanceSplitTaxEnabled is derived from the basis, so it is re-notified here, also
            // while preferences are being applied.
            OnPropertyChanged(nameof(FinanceSplitTaxEnabled));
            if (_isApplyingFinancePrefs)
                return;
            // Same save-and-refresh pair as IncludePayrollAutoExpense, but the save writes all
            // three finance options.
            _ = PersistFinanceOptionsAsync();
            _ = RefreshAsync();
        }
    }

    public bool SplitEmployerTaxOnRemittance
    {
        get => _splitEmployerTaxOnRemittance;
        set
        {
            if (!SetProperty(ref _splitEmployerTaxOnRemittance, value))
                return;
            if (_isApplyingFinancePrefs)
                return;
            _ = PersistFinanceOptionsAsync();
            _ = RefreshAsync();
        }
    }

    public bool AllocatePayrollLaborByStore
    {
        get => _allocatePayrollLaborByStore;
        set
        {
            if (!SetProperty(ref _allocatePayrollLaborByStore, value))
                return;
            if (_isApplyingFinancePrefs)
                return;
            _ = PersistFinanceOptionsAsync();
            _ = RefreshAsync();
        }
    }

    /// <summary>
    /// True only when the basis is "Cash", compared case-insensitively, so "cash" also enables it.
    /// </summary>
    public bool FinanceSplitTaxEnabled =>
        string.Equals(FinanceAccountingBasis, "Cash", StringComparison.OrdinalIgnoreCase);

    private async Task LoadFinanceOptionsAsync()
    {
        try
        {
            var s = await _settingsService.LoadAsync().ConfigureAwait(true);
            // One flag covers all three assignments below, so none of them persists or refreshes
            // while the saved options are applied.
            _isApplyingFinancePrefs = true;
            // Any stored value other than exactly "Cash" becomes "Accrual", so a loaded value is
            // always one of the two entries in FinanceAccountingBasisChoices.
            FinanceAccountingBasis = s.ExpenseFinanceAccountingBasis == "Cash" ? "Cash" : "Accrual";
            SplitEmployerTaxOnRemittance = s.SplitEmployerTaxOnRemittance;
            AllocatePayrollLaborByStore = s.ExpenseAllocatePayrollLaborByStore;
        }
        catch
        {
            // ignore
        }
        finally
        {
            _isApplyingFinancePrefs = false;
        }
    }

    private async Task PersistFinanceOptionsAsync()
    {
        try
        {
            // All three finance options are written together from the current property values,
            // whichever one changed.
            var s = await _settingsService.LoadAsync().ConfigureAwait(true);
            s.ExpenseFinanceAccountingBasis = FinanceAccountingBasis;
            s.SplitEmployerTaxOnRemittance = SplitEmployerTaxOnRemittance;
            s.ExpenseAllocatePayrollLaborByStore = AllocatePayrollLaborByStore;
            await _settingsService.SaveAsync(s).ConfigureAwait(true);
        }
        catch
        {
            // ignore
        }
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public string TotalExpensesDisplay
    {
        get => _totalExpensesDisplay;
        private set => SetProperty(ref _totalExpensesDisplay, value);
    }

    public string BurnRateDisplay
    {
        get => _burnRateDisplay;
        private set => SetProperty(ref _burnRateDisplay, value);
    }

    public string LargestCategoryDisplay
    {
        get => _largestCategoryDisplay;
        private set => SetProperty(ref _largestCategoryDisplay, value);
    }

    public string TopVendorDisplay
    {
        get => _topVendorDisplay;
        private set => SetProperty(ref _topVendorDisplay, value);
    }

    public string AverageDailyExpenseDisplay
    {
        get => _averageDailyExpenseDisplay;
        private set => SetProperty(ref _averageDailyExpenseDisplay, value);
    }

    public string NetIncomeDisplay
    {
        get => _netIncomeDisplay;
        private set => SetProperty(ref _netIncomeDisplay, value);
    }

    public string IncomeTotalDisplay
    {
        get => _incomeTotalDisplay;
        private set => SetProperty(ref _incomeTotalDisplay, value);
    }

    public string NetMarginDisplay
    {
        get => _netMarginDisplay;
        private set => SetProperty(ref _netMarginDisplay, value);
    }

    public string NetHealthBadgeText
    {
        get => _netHealthBadgeText;
        private set => SetProperty(ref _netHealthBadgeText, value);
    }

    public string NetHealthBadgeBackground
    {
        get => _netHealthBadgeBackground;
        private set => SetProperty(ref _netHealthBadgeBackground, value);
    }

    public string NetHealthBadgeForeground
    {
        get => _netHealthBadgeForeground;
        private set => SetProperty(ref _netHealthBadgeForeground, value);
    }

    public object? OverlayPanelViewModel
    {
        get => _overlayPanelViewModel;
        private set
        {
            // HasOverlayPanel is computed from this field, so it is re-notified only when
            // SetProperty reports a change of the overlay reference.
            if (SetProperty(ref _overlayPanelViewModel, value))
                OnPropertyChanged(nameof(HasOverlayPanel));
        }
    }

    public bool HasOverlayPanel => OverlayPanelViewModel is not null;

    /// <summary>
    /// Order matters: preferences are applied first under their guard flags, so none starts its own
    /// refresh, and the single refresh at the end runs after the options and the date range are
    /// set. The preference loaders swallow their own errors, and a failed options load is caught
    /// here so the refresh still runs.
    /// </summary>
    private async Task InitializeAsync()
    {
        await LoadSimpleModePreferenceAsync();
        await LoadPayrollAutoPreferenceAsync();
        await LoadFinanceOptionsAsync();
        try
        {
            await LoadFilterOptionsAsync();
        }
        catch
        {
            // keep the "All" defaults; the refresh below reports any failure
        }
        await ApplyDatePresetAndRefreshAsync();
    }

    /// <summary>
    /// Replaces each option list with the service's list, then selects "All" when the new list
    /// contains it, otherwise the first entry, and "All" for an empty list.
    /// </summary>
    private async Task LoadFilterOptionsAsync()
    {
        var options = await _aggregationService.GetFilterOptionsAsync(_companyId);

        ReplaceItems(Categories, options.Categories);
        ReplaceItems(Vendors, options.Vendors);
        ReplaceItems(PaymentMethods, options.PaymentMethods);
        ReplaceItems(StoreLocations, options.Stores);

        SelectedCategory = Categories.Contains("All") ? "All" : Categories.FirstOrDefault() ?? "All";
        SelectedVendor = Vendors.Contains("All") ? "All" : Vendors.FirstOrDefault() ?? "All";
        SelectedPaymentMethod = PaymentMethods.Contains("All") ? "All" : PaymentMethods.FirstOrDefault() ?? "All";
        SelectedStoreLocation = StoreLocations.Contains("All") ? "All" : StoreLocations.FirstOrDefault() ?? "All";
    }

    /// <summary>
    /// Sets the date range from the preset and then refreshes; Custom leaves StartDate and EndDate
    /// as the user set them.
    /// </summary>
    private async Task ApplyDatePresetAndRefreshAsync()
    {
        var today = DateTime.Today;

        switch (SelectedDatePreset)
        {
            case ExpenseDateRangePreset.Today:
                StartDate = today;
                EndDate = today;
                break;
            case ExpenseDateRangePreset.ThisWeek:
                // Monday-based week: DayOfWeek counts Sunday as 0, so Monday (1) gives 0,
                // Wednesday (3) gives 2 and Sunday (0) gives 6, stepping back to the preceding
                // Monday.
                var weekOffset = ((int)today.DayOfWeek + 6) % 7;
                StartDate = today.AddDays(-weekOffset);
                EndDate = today;
                break;
            case ExpenseDateRangePreset.ThisMonth:
                StartDate = new DateTime(today.Year, today.Month, 1);
                EndDate = today;
                break;
            case ExpenseDateRangePreset.Custom:
                break;
        }

        await RefreshAsync();
    }

    /// <summary>
    /// One filter feeds both the expense dashboard and the income query, so every panel shows the
    /// same range. Both service calls finish before any collection is replaced, so if either
    /// throws, the charts, ledger and KPIs keep their previous values and only StatusMessage shows
    /// the error. IsBusy is cleared in finally on every path.
    /// </summary>
    private async Task RefreshAsync()
    {
        try
        {
            IsBusy = true;
            StatusMessage = "Refreshing expense tracker...";

            var filter = BuildFilter();
            var data = await _aggregationService.GetDashboardAsync(_companyId, filter);

            await RefreshNetTrendAsync(filter, data);
            PopulateCharts(data);

            ReplaceItems(LedgerRows, data.LedgerRows);

            // Awaited, so "Updated at" appears only after the count-up animation has finished.
            await AnimateKpisAsync(data.Summary);
            StatusMessage = $"Updated at {DateTime.Now:t}";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Expense tracker failed: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Each chart collection is rebuilt from its dashboard rows; daily points keep the date in
    /// OccurredOn next to the "MMM dd" label, for example "Mar 03" in an English culture.
    /// </summary>
    private void PopulateCharts(ExpenseDashboardData data)
    {
        ReplaceItems(
            ExpenseTrend,
            data.DailyTrend.Select(x => new LineChartPointItem
            {
                Label = x.Date.ToString("MMM dd", _culture),
                Value = x.Amount,
                OccurredOn = x.Date,
            }));

        ReplaceItems(
            CategoryChart,
            data.CategoryRows.Select(x => new ChartSegmentItem
            {
                Label = x.Category,
                Value = x.Amount,
            }));

        ReplaceItems(
            VendorChart,
            data.VendorRows.Select(x => new ChartSegmentItem
            {
                Label = x.Vendor,
                Value = x.Amount,
            }));

        ReplaceItems(
            PaymentChart,
            data.PaymentRows.Select(x => new ChartSegmentItem
            {
                Label = x.PaymentMethod,
                Value = x.Amount,
            }));
    }

    /// <summary>
    /// Computes the final KPI values, sets the category, vendor and badge texts at once, then
    /// counts the numeric displays up from zero.
    /// </summary>
    private async Task AnimateKpisAsync(ExpenseSummary summary)
    {
        // Inclusive day count: 1 to 10 March gives 9 + 1 = 10 days, so a total of 500 averages 50
        // per day. A reversed range gives a negative difference, which is clamped to 1.
        var dayCount = Math.Max(1, (EndDate.Date - StartDate.Date).Days + 1);
        var averageDaily = summary.TotalExpenses / dayCount;

        _kpiTargets["expense"] = summary.TotalExpenses;
        _kpiTargets["burn"] = summary.MonthlyBurnRate;
        _kpiTargets["avgDaily"] = averageDaily;
        _kpiTargets["net"] = summary.NetIncome;
        // Income is recovered as net income plus expenses, floored at zero: net 200 with expenses
        // 800 gives income 1000.
        _kpiTargets["income"] = Math.Max(0m, summary.NetIncome + summary.TotalExpenses);

        LargestCategoryDisplay = $"{summary.LargestCategory} ({summary.LargestCategoryAmount:N2})";
        TopVendorDisplay = $"{summary.TopVendor} ({summary.TopVendorAmount:N2})";
        // Margin as a percentage of that income, or 0 when income is zero so there is no division
        // by zero; with the numbers above, 200 / 1000 × 100 = 20, which ApplyHealthBadge rates
        // HEALTHY.
        var netMargin = _kpiTargets["income"] <= 0m ? 0m : (summary.NetIncome / _kpiTargets["income"]) * 100m;
        ApplyHealthBadge(netMargin);

        // 24 frames with a 16 ms delay each take roughly 384 ms; the last frame has factor 1, so
        // the final text shows the exact targets.
        const int steps = 24;
        for (var step = 1; step <= steps; step++)
        {
            var factor = step / (decimal)steps;
            TotalExpensesDisplay = FormatCurrency(_kpiTargets["expense"] * factor);
            BurnRateDisplay = FormatCurrency(_kpiTargets["burn"] * factor);
            AverageDailyExpenseDisplay = FormatCurrency(_kpiTargets["avgDaily"] * factor);
            NetIncomeDisplay = FormatCurrency(_kpiTargets["net"] * factor);
            IncomeTotalDisplay = FormatCurrency(_kpiTargets["income"] * factor);
            NetMarginDisplay = $"{(netMargin * factor):N2}%";

            await Task.Delay(16);
        }
    }

    /// <summary>
    /// Builds a monthly net-profit line: income and expense amounts are each summed per calendar
    /// month, the months from both sides are merged and sorted, and a month missing on one side
    /// counts as zero. For example, income of 1000 in January with expenses of 600 in January and
    /// 300 in February gives January 400 and February -300.
    /// </summary>
    private async Task RefreshNetTrendAsync(ExpenseFilter expenseFilter, ExpenseDashboardData data)
    {
        // The income query reuses the dates, store and payment method but always asks for the
        // "All" category and passes no vendor, so the expense category and vendor selections do
        // not narrow the income side.
        var incomeFilter = new IncomeFilter
        {
            StartDate = expenseFilter.StartDate,
            EndDate = expenseFilter.EndDate,
            Store = expenseFilter.StoreLocation,
            Category = "All",
            PaymentMethod = expenseFilter.PaymentMethod,
        };

        var incomeData = await _incomeAggregationService.GetDashboardAsync(_companyId, incomeFilter);

        // Keys are set to the first day of the month, so several trend points in the same month
        // are summed into one entry.
        var incomeByMonth = incomeData.MonthlyTrend
            .GroupBy(x => new DateTime(x.Date.Year, x.Date.Month, 1))
            .ToDictionary(g => g.Key, g => g.Sum(x => x.Amount));

        var expenseByMonth = data.MonthlyTrend
            .GroupBy(x => new DateTime(x.Date.Year, x.Date.Month, 1))
            .ToDictionary(g => g.Key, g => g.Sum(x => x.Amount));

        var months = incomeByMonth.Keys
            .Concat(expenseByMonth.Keys)
            .Distinct()
            .OrderBy(x => x)
            .ToList();

        ReplaceItems(NetProfitTrend, months.Select(month => new LineChartPointItem
        {
            Label = month.ToString("MMM yy", _culture),
            Value = (incomeByMonth.TryGetValue(month, out var income) ? income : 0m)
                    - (expenseByMonth.TryGetValue(month, out var expense) ? expense : 0m),
        }));
    }

    /// <summary>
    /// Thresholds are inclusive: 20 or more is HEALTHY, 8 up to just below 20 is WATCH (12.5 lands
    /// here), and anything lower, negative margins included, is RISK.
    /// </summary>
    private void ApplyHealthBadge(decimal netMargin)
    {
        if (netMargin >= 20m)
        {
            NetHealthBadgeText = "HEALTHY";
            NetHealthBadgeBackground = "#EAF7EE";
            NetHealthBadgeForeground = "#1D7A3A";
            return;
        }

        if (netMargin >= 8m)
        {
            NetHealthBadgeText = "WATCH";
            NetHealthBadgeBackground = "#FEF3C7";
            NetHealthBadgeForeground = "#92400E";
            return;
        }

        NetHealthBadgeText = "RISK";
        NetHealthBadgeBackground = "#FDECEC";
        NetHealthBadgeForeground = "#A12622";
    }

    /// <summary>
    /// Each overlay gets the shared ledger service, OnOverlaySaved as its save callback and a close
    /// callback that clears the slot; opening one replaces any overlay already shown.
    /// </summary>
    private void OpenAddExpense()
    {
        OverlayPanelViewModel = new AddExpenseViewModel(
            _companyId,
            _ledgerService,
            OnOverlaySaved,
            () => OverlayPanelViewModel = null);
    }

    /// <summary>
    /// Same wiring as OpenAddExpense, with the category manager in the overlay slot.
    /// </summary>
    private void OpenCategoryManager()
    {
        OverlayPanelViewModel = new CategoryManagerViewModel(
            _companyId,
            _ledgerService,
            OnOverlaySaved,
            () => OverlayPanelViewModel = null);
    }

    /// <summary>
    /// Same wiring as OpenAddExpense, with the vendor manager in the overlay slot.
    /// </summary>
    private void OpenVendorManager()
    {
        OverlayPanelViewModel = new VendorManagerViewModel(
            _companyId,
            _ledgerService,
            OnOverlaySaved,
            () => OverlayPanelViewModel = null);
    }

    private void OnOverlaySaved()
    {
        // The options reload first and the refresh follows it. Reloading the options also resets
        // the selections to "All".
        _ = ReloadOptionsThenRefreshAsync();
    }

    /// <summary>
    /// finally makes the refresh run even when the options load throws; that exception still
    /// propagates afterwards into the task that OnOverlaySaved discards.
    /// </summary>
    private async Task ReloadOptionsThenRefreshAsync()
    {
        try
        {
            await LoadFilterOptionsAsync();
        }
        finally
        {
            await RefreshAsync();
        }
    }

    /// <summary>
    /// Loads the ledger for the current filter, narrows it by a text parameter of the form
    /// "Date:…", "Category:…", "Vendor:…" or "Payment:…", and shows the rows in a detail overlay. A
    /// null, blank or unrecognised parameter shows all rows under the default title.
    /// </summary>
    private async Task OpenDrillDownAsync(object? parameter)
    {
        var filter = BuildFilter();
        var allRows = await _ledgerService.GetLedgerAsync(_companyId, filter);

        var spec = parameter?.ToString();
        var title = "Expense Drill-Down";

        if (!string.IsNullOrWhiteSpace(spec))
        {
            // The date part is trimmed and parsed with the invariant culture; if parsing fails,
            // the chain moves on, no other prefix matches, and the unfiltered rows are shown.
            if (spec.StartsWith("Date:", StringComparison.OrdinalIgnoreCase)
                && DateTime.TryParse(spec["Date:".Length..].Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
            {
                // Compares calendar days only, so any time portion of the parsed value or of a
                // row's Date is ignored.
                var dayOnly = day.Date;
                allRows = [.. allRows.Where(x => x.Date.Date == dayOnly)];
                title = string.Format(_culture, "Expenses — {0:d}", dayOnly);
            }
            else if (spec.StartsWith("Category:", StringComparison.OrdinalIgnoreCase))
            {
                // Names after the prefix are not trimmed and are matched case-insensitively, so
                // "Category:fuel" matches a category "Fuel" but "Category: Fuel" with a space does
                // not; only the date branch changes the title.
                var name = spec["Category:".Length..];
                allRows = [.. allRows.Where(x => string.Equals(x.Category, name, StringComparison.OrdinalIgnoreCase))];
            }
            else if (spec.StartsWith("Vendor:", StringComparison.OrdinalIgnoreCase))
            {
                var name = spec["Vendor:".Length..];
                allRows = [.. allRows.Where(x => string.Equals(x.Vendor, name, StringComparison.OrdinalIgnoreCase))];
            }
            else if (spec.StartsWith("Payment:", StringComparison.OrdinalIgnoreCase))
            {
                var name = spec["Payment:".Length..];
                allRows = [.. allRows.Where(x => string.Equals(x.PaymentMethod, name, StringComparison.OrdinalIgnoreCase))];
            }
        }

        // The detail overlay receives the narrowed rows together with the unnarrowed filter, and
        // its close callback clears the slot.
        OverlayPanelViewModel = new ExpenseDetailViewModel(
            title,
            allRows,
            filter,
            _exportService,
            () => OverlayPanelViewModel = null);
    }

    /// <summary>
    /// Drops the time of day and swaps a reversed range, so 10 to 1 March is queried as 1 to 10
    /// March; blank selections fall back to "All".
    /// </summary>
    private ExpenseFilter BuildFilter()
    {
        var start = StartDate.Date;
        var end = EndDate.Date;
        if (end < start)
            (start, end) = (end, start);

        return new ExpenseFilter
        {
            StartDate = start,
            EndDate = end,
            Category = string.IsNullOrWhiteSpace(SelectedCategory) ? "All" : SelectedCategory,
            Vendor = string.IsNullOrWhiteSpace(SelectedVendor) ? "All" : SelectedVendor,
            PaymentMethod = string.IsNullOrWhiteSpace(SelectedPaymentMethod) ? "All" : SelectedPaymentMethod,
            StoreLocation = string.IsNullOrWhiteSpace(SelectedStoreLocation) ? "All" : SelectedStoreLocation,
        };
    }

    /// <summary>
    /// C2 formats with the captured culture's currency symbol and two decimals.
    /// </summary>
    private string FormatCurrency(decimal value) => string.Format(_culture, "{0:C2}", value);

    /// <summary>
    /// Clears and then adds items one by one, so the bound collection object stays the same and
    /// bindings see a reset followed by one add notification per item.
    /// </summary>
    private static void ReplaceItems<T>(ObservableCollection<T> target, IEnumerable<T> source)
    {
        target.Clear();
        foreach (var item in source)
            target.Add(item);
    }
}
