/*
 * Backs an interactive Profit & Loss report and a drill-down overlay for its detail rows. The
 * report view model starts loading in its constructor: it fetches filter options, then builds a
 * filter from the selected dates and dropdowns and asks ProfitAndLossService for a statement. That
 * statement feeds the section tables, the breakdowns, four chart series and animated KPI totals.
 * Opening detail fetches rows with the same filter and optionally narrows them by a "Category:",
 * "Vendor:" or "Store:" scope. It wraps them, with the last statement, in a
 * ProfitAndLossDetailViewModel that can export them or close itself.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using zendeDex.Services.Reports;
using zendeDex.ViewModels.Expenses;
using zendeDex.ViewModels.Income;

namespace zendeDex.ViewModels.Reports;

/// <summary>
/// Overlay that shows one drill-down's rows and breakdowns and exports them. It holds only the
/// values handed to its constructor and never reloads data.
/// </summary>
public sealed class ProfitAndLossDetailViewModel : ViewModelBase
{
    private readonly ProfitAndLossExportService _exportService;
    private readonly Action _close;
    private readonly string _companyName;
    private readonly DateTime _startDate;
    private readonly DateTime _endDate;
    private readonly ProfitAndLossStatementData _statement;
    private readonly IReadOnlyList<ProfitAndLossDetailRow> _rows;
    private string _statusMessage = "Ready";

    public ProfitAndLossDetailViewModel(
        string companyName,
        DateTime startDate,
        DateTime endDate,
        ProfitAndLossStatementData statement,
        IReadOnlyList<ProfitAndLossDetailRow> rows,
        ProfitAndLossExportService exportService,
        Action close)
    {
        _companyName = companyName;
        _startDate = startDate;
        _endDate = endDate;
        _statement = statement;
        _rows = rows;
        _exportService = exportService;
        _close = close;

        // Only the on-screen list is sorted newest first; the exports below pass _rows in the
        // order the caller supplied.
        DetailRows = new ObservableCollection<ProfitAndLossDetailRow>(_rows.OrderByDescending(x => x.Date));
        VendorBreakdown = new ObservableCollection<ProfitAndLossVendorBreakdown>(statement.VendorBreakdown);
        StoreBreakdown = new ObservableCollection<ProfitAndLossStoreBreakdown>(statement.StoreBreakdown);

        CloseCommand = new RelayCommand(() => _close());
        ExportCsvCommand = new AsyncRelayCommand(ExportCsvAsync);
        ExportExcelCommand = new AsyncRelayCommand(ExportExcelAsync);
        ExportPdfCommand = new AsyncRelayCommand(ExportPdfAsync);
    }

    public ObservableCollection<ProfitAndLossDetailRow> DetailRows { get; }
    public ObservableCollection<ProfitAndLossVendorBreakdown> VendorBreakdown { get; }
    public ObservableCollection<ProfitAndLossStoreBreakdown> StoreBreakdown { get; }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public ICommand CloseCommand { get; }
    public ICommand ExportCsvCommand { get; }
    public ICommand ExportExcelCommand { get; }
    public ICommand ExportPdfCommand { get; }

    private async Task ExportCsvAsync()
    {
        // ConfigureAwait(true) resumes on the captured context, so the status update runs where
        // the command was invoked. All three exports use the same base name,
        // "ProfitAndLoss_Detail".
        var path = await _exportService.ExportCsvAsync(_rows, "ProfitAndLoss_Detail").ConfigureAwait(true);
        StatusMessage = $"CSV exported: {path}";
    }

    private async Task ExportExcelAsync()
    {
        var path = await _exportService.ExportExcelAsync(_rows, "ProfitAndLoss_Detail").ConfigureAwait(true);
        StatusMessage = $"Excel exported: {path}";
    }

    private async Task ExportPdfAsync()
    {
        var path = await _exportService.ExportPdfAsync(_companyName, _startDate, _endDate, _statement, _rows, "ProfitAndLoss_Detail").ConfigureAwait(true);
        StatusMessage = $"PDF exported: {path}";
    }
}

/// <summary>
/// Main Profit &amp; Loss screen. Filter properties only store values; nothing is recomputed until
/// ApplyFiltersCommand or DatePresetChangedCommand runs a refresh.
/// </summary>
public sealed class ProfitAndLossReportViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly string _companyName;
    private readonly ProfitAndLossService _service;
    private readonly ProfitAndLossExportService _exportService;
    private readonly Action _backToCenter;
    private readonly CultureInfo _culture = zendeDex.Ui.AppFormatCulture.Number;
    /// <summary>
    /// Final KPI values for the current animation, keyed by "income", "expense", "bills", "profit"
    /// and "margin", and overwritten on each refresh.
    /// </summary>
    private readonly Dictionary<string, decimal> _kpiTargets = new();

    /// <summary>
    /// Defaults match the ThisMonth preset: the first of the current month through today.
    /// </summary>
    private ProfitAndLossDatePreset _selectedDatePreset = ProfitAndLossDatePreset.ThisMonth;
    private DateTime _startDate = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateTime _endDate = DateTime.Today;
    private string _selectedStore = "All";
    private string _selectedCategoryType = "All";
    private string _selectedVendor = "All";
    private string _selectedPaymentMethod = "All";
    private bool _includeUnpaidBills = true;
    private string _statusMessage = "Loading Profit & Loss...";
    private ProfitAndLossStatementData? _latestStatement;
    private object? _detailOverlayViewModel;

    private string _totalIncomeDisplay = "$0.00";
    private string _totalExpensesDisplay = "$0.00";
    private string _totalBillsDisplay = "$0.00";
    private string _netProfitDisplay = "$0.00";
    private string _netMarginDisplay = "0.00%";

    public ProfitAndLossReportViewModel(
        Guid companyId,
        string companyName,
        ProfitAndLossService service,
        ProfitAndLossExportService exportService,
        Action backToCenter,
        DateTime? initialStart = null,
        DateTime? initialEnd = null,
        string? initialStore = null)
    {
        _companyId = companyId;
        _companyName = companyName;
        _service = service;
        _exportService = exportService;
        _backToCenter = backToCenter;

        // Only the date part of a supplied start or end is kept, and a blank store leaves the
        // "All" default.
        if (initialStart.HasValue) _startDate = initialStart.Value.Date;
        if (initialEnd.HasValue) _endDate = initialEnd.Value.Date;
        if (!string.IsNullOrWhiteSpace(initialStore)) _selectedStore = initialStore;

        DatePresets = Enum.GetValues<ProfitAndLossDatePreset>();

        // These seed lists are cleared by ReplaceItems once options load, so afterwards they hold
        // only what the service returns. CategoryTypes is never replaced and stays fixed.
        Stores = new ObservableCollection<string> { "All" };
        CategoryTypes = new ObservableCollection<string> { "All", "Income", "Expense" };
        Vendors = new ObservableCollection<string> { "All" };
        PaymentMethods = new ObservableCollection<string> { "All" };

        NetTrend = new ObservableCollection<LineChartPointItem>();
        IncomeVsExpenses = new ObservableCollection<ChartSegmentItem>();
        BillsTimeline = new ObservableCollection<LineChartPointItem>();
        CategoryContribution = new ObservableCollection<ChartSegmentItem>();
        Sections = new ObservableCollection<ProfitAndLossSection>();
        StoreBreakdown = new ObservableCollection<ProfitAndLossStoreBreakdown>();
        VendorBreakdown = new ObservableCollection<ProfitAndLossVendorBreakdown>();

        BackCommand = new RelayCommand(() => _backToCenter());
        ApplyFiltersCommand = new AsyncRelayCommand(RefreshAsync);
        DatePresetChangedCommand = new AsyncRelayCommand(ApplyDatePresetAndRefreshAsync);
        OpenDetailCommand = new AsyncRelayCommand<object?>(OpenDetailAsync);
        CloseDetailCommand = new RelayCommand(() => DetailOverlayViewModel = null);

        // The task is not awaited, so the constructor returns at once. InitializeAsync catches its
        // own exceptions and reports them in StatusMessage.
        InitializeAsync();
    }

    public IReadOnlyList<ProfitAndLossDatePreset> DatePresets { get; }
    public ObservableCollection<string> Stores { get; }
    public ObservableCollection<string> CategoryTypes { get; }
    public ObservableCollection<string> Vendors { get; }
    public ObservableCollection<string> PaymentMethods { get; }

    public ObservableCollection<LineChartPointItem> NetTrend { get; }
    public ObservableCollection<ChartSegmentItem> IncomeVsExpenses { get; }
    public ObservableCollection<LineChartPointItem> BillsTimeline { get; }
    public ObservableCollection<ChartSegmentItem> CategoryContribution { get; }

    public ObservableCollection<ProfitAndLossSection> Sections { get; }
    public ObservableCollection<ProfitAndLossStoreBreakdown> StoreBreakdown { get; }
    public ObservableCollection<ProfitAndLossVendorBreakdown> VendorBreakdown { get; }

    public ProfitAndLossDatePreset SelectedDatePreset
    {
        get => _selectedDatePreset;
        set => SetProperty(ref _selectedDatePreset, value);
    }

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

    public string SelectedCategoryType
    {
        get => _selectedCategoryType;
        set => SetProperty(ref _selectedCategoryType, value);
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

    public bool IncludeUnpaidBills
    {
        get => _includeUnpaidBills;
        set => SetProperty(ref _includeUnpaidBills, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public string TotalIncomeDisplay
    {
        get => _totalIncomeDisplay;
        private set => SetProperty(ref _totalIncomeDisplay, value);
    }

    public string TotalExpensesDisplay
    {
        get => _totalExpensesDisplay;
        private set => SetProperty(ref _totalExpensesDisplay, value);
    }

    public string TotalBillsDisplay
    {
        get => _totalBillsDisplay;
        private set => SetProperty(ref _totalBillsDisplay, value);
    }

    public string NetProfitDisplay
    {
        get => _netProfitDisplay;
        private set => SetProperty(ref _netProfitDisplay, value);
    }

    public string NetMarginDisplay
    {
        get => _netMarginDisplay;
        private set => SetProperty(ref _netMarginDisplay, value);
    }

    public object? DetailOverlayViewModel
    {
        get => _detailOverlayViewModel;
        private set
        {
            // HasDetailOverlay is raised only when the overlay reference actually changes.
            if (!SetProperty(ref _detailOverlayViewModel, value))
            {
                return;
            }

            OnPropertyChanged(nameof(HasDetailOverlay));
        }
    }

    public bool HasDetailOverlay => DetailOverlayViewModel is not null;

    public ICommand BackCommand { get; }
    public ICommand ApplyFiltersCommand { get; }
    public ICommand DatePresetChangedCommand { get; }
    public ICommand OpenDetailCommand { get; }
    public ICommand CloseDetailCommand { get; }

    private async Task InitializeAsync()
    {
        try
        {
            var options = await _service.GetFilterOptionsAsync(_companyId).ConfigureAwait(true);

            ReplaceItems(Stores, options.Stores);
            ReplaceItems(Vendors, options.Vendors);
            ReplaceItems(PaymentMethods, options.PaymentMethods);

            // An initial store that the loaded options lack falls back to the first option, or to
            // "All" when the list is empty.
            if (!Stores.Contains(SelectedStore))
            {
                SelectedStore = Stores.FirstOrDefault() ?? "All";
            }

            // The first statement is built only after the dropdowns are filled, so the selected
            // store has already been checked against real options.
            await RefreshAsync().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to generate P&L: {ex.Message}";
        }
    }

    /// <summary>
    /// Presets other than the four handled cases leave StartDate and EndDate as they were and only
    /// refresh.
    /// </summary>
    private async Task ApplyDatePresetAndRefreshAsync()
    {
        var today = DateTime.Today;
        switch (SelectedDatePreset)
        {
            case ProfitAndLossDatePreset.Today:
                StartDate = today;
                EndDate = today;
                break;
            case ProfitAndLossDatePreset.ThisMonth:
                StartDate = new DateTime(today.Year, today.Month, 1);
                EndDate = today;
                break;
            case ProfitAndLossDatePreset.ThisQuarter:
                // Worked example: in August, month 8 gives quarter (7/3)+1 = 3, and quarterStart
                // (2*3)+1 = 7, so the range runs from July 1 to today.
                var quarter = ((today.Month - 1) / 3) + 1;
                var quarterStart = ((quarter - 1) * 3) + 1;
                StartDate = new DateTime(today.Year, quarterStart, 1);
                EndDate = today;
                break;
            case ProfitAndLossDatePreset.ThisYear:
                StartDate = new DateTime(today.Year, 1, 1);
                EndDate = today;
                break;
        }

        await RefreshAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Rebuilds every table, chart and KPI from one statement. On failure the previous data stays
    /// on screen and only StatusMessage changes.
    /// </summary>
    private async Task RefreshAsync()
    {
        try
        {
            StatusMessage = "Generating Profit & Loss statement...";
            var statement = await _service.GetStatementAsync(_companyId, BuildFilter()).ConfigureAwait(true);
            // Kept so OpenDetailAsync can pass the statement behind the visible figures to the
            // overlay.
            _latestStatement = statement;

            ReplaceItems(Sections, statement.Sections);
            ReplaceItems(StoreBreakdown, statement.StoreBreakdown);
            ReplaceItems(VendorBreakdown, statement.VendorBreakdown);

            // NetTrend and BillsTimeline share the same points and labels and differ only in which
            // value they plot.
            ReplaceItems(NetTrend, statement.Trend.Select(x => new LineChartPointItem
            {
                Label = x.Date.ToString("MMM dd", _culture),
                Value = x.Net
            }));

            ReplaceItems(BillsTimeline, statement.Trend.Select(x => new LineChartPointItem
            {
                Label = x.Date.ToString("MMM dd", _culture),
                Value = x.Bills
            }));

            ReplaceItems(IncomeVsExpenses, new[]
            {
                new ChartSegmentItem { Label = "Income", Value = statement.Summary.TotalIncome },
                new ChartSegmentItem { Label = "Expenses", Value = statement.Summary.TotalExpenses }
            });

            // Net amount per category across all sections: Income rows add and every other source
            // type subtracts. For example, 100 of income and 250 of expense in one category give
            // -150. The chart keeps the 12 categories with the largest magnitude, whatever their
            // sign.
            ReplaceItems(CategoryContribution, statement.Sections
                .SelectMany(s => s.Rows)
                .GroupBy(x => x.Category)
                .Select(g => new ChartSegmentItem
                {
                    Label = g.Key,
                    Value = g.Sum(x => x.SourceType == "Income" ? x.Amount : -x.Amount)
                })
                .OrderByDescending(x => Math.Abs(x.Value))
                .Take(12));

            // The completion message is set only after the animation finishes, so it appears once
            // the KPIs reach their final values.
            await AnimateKpisAsync(statement.Summary).ConfigureAwait(true);
            StatusMessage = $"P&L generated for {StartDate:yyyy-MM-dd} to {EndDate:yyyy-MM-dd}.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to generate P&L: {ex.Message}";
        }
    }

    /// <summary>
    /// Counts each KPI up from zero in 22 steps about 16 ms apart, roughly a third of a second.
    /// Step 11 shows half of each target, and step 22 multiplies by exactly 1, so the last frame
    /// shows the exact totals.
    /// </summary>
    private async Task AnimateKpisAsync(ProfitAndLossSummary summary)
    {
        _kpiTargets["income"] = summary.TotalIncome;
        _kpiTargets["expense"] = summary.TotalExpenses;
        _kpiTargets["bills"] = summary.TotalBills;
        _kpiTargets["profit"] = summary.NetProfit;
        _kpiTargets["margin"] = summary.NetMarginPercent;

        for (var i = 1; i <= 22; i++)
        {
            var progress = i / 22m;
            TotalIncomeDisplay = FormatCurrency(_kpiTargets["income"] * progress);
            TotalExpensesDisplay = FormatCurrency(_kpiTargets["expense"] * progress);
            TotalBillsDisplay = FormatCurrency(_kpiTargets["bills"] * progress);
            NetProfitDisplay = FormatCurrency(_kpiTargets["profit"] * progress);
            // The margin is formatted with the current culture, while the currency values use
            // _culture.
            NetMarginDisplay = $"{(_kpiTargets["margin"] * progress):N2}%";
            await Task.Delay(16).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// A blank or non-string parameter, or an unrecognised prefix, keeps every detail row. For
    /// example, "Vendor:Acme" keeps rows whose Vendor equals "Acme" in any letter case, and the
    /// prefix itself is matched case-insensitively too.
    /// </summary>
    private async Task OpenDetailAsync(object? parameter)
    {
        // The rows are fetched with the current filter, which can differ from the one behind
        // _latestStatement if filters changed without a refresh.
        var detailRows = await _service.GetDetailRowsAsync(_companyId, BuildFilter()).ConfigureAwait(true);

        if (parameter is string scope && !string.IsNullOrWhiteSpace(scope))
        {
            if (scope.StartsWith("Category:", StringComparison.OrdinalIgnoreCase))
            {
                var key = scope["Category:".Length..];
                detailRows = detailRows.Where(x => x.Category.Equals(key, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            else if (scope.StartsWith("Vendor:", StringComparison.OrdinalIgnoreCase))
            {
                var key = scope["Vendor:".Length..];
                detailRows = detailRows.Where(x => x.Vendor.Equals(key, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            else if (scope.StartsWith("Store:", StringComparison.OrdinalIgnoreCase))
            {
                var key = scope["Store:".Length..];
                detailRows = detailRows.Where(x => x.Store.Equals(key, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        // No overlay opens until a statement has been generated at least once, even though the
        // rows were already fetched.
        if (_latestStatement is null)
        {
            return;
        }

        DetailOverlayViewModel = new ProfitAndLossDetailViewModel(
            _companyName,
            StartDate,
            EndDate,
            _latestStatement,
            detailRows,
            _exportService,
            () => DetailOverlayViewModel = null);
    }

    /// <summary>
    /// Blank selections become "All". Dates are reduced to their date part and swapped when
    /// reversed: a start of Mar 10 and an end of Mar 1 query Mar 1 to Mar 10. StartDate and EndDate
    /// themselves keep the reversed values shown in the status text.
    /// </summary>
    private ProfitAndLossFilter BuildFilter()
    {
        var start = StartDate.Date;
        var end = EndDate.Date;
        if (end < start)
        {
            (start, end) = (end, start);
        }

        return new ProfitAndLossFilter
        {
            StartDate = start,
            EndDate = end,
            Store = string.IsNullOrWhiteSpace(SelectedStore) ? "All" : SelectedStore,
            CategoryType = string.IsNullOrWhiteSpace(SelectedCategoryType) ? "All" : SelectedCategoryType,
            Vendor = string.IsNullOrWhiteSpace(SelectedVendor) ? "All" : SelectedVendor,
            PaymentMethod = string.IsNullOrWhiteSpace(SelectedPaymentMethod) ? "All" : SelectedPaymentMethod,
            IncludeUnpaidBills = IncludeUnpaidBills
        };
    }

    /// <summary>
    /// C2 uses the currency symbol and grouping of _culture, so the "$0.00" defaults above match
    /// only a culture that formats that way.
    /// </summary>
    private string FormatCurrency(decimal value) => string.Format(_culture, "{0:C2}", value);

    /// <summary>
    /// Clears and refills the existing instance so bindings stay attached. Each Clear and Add
    /// raises its own change notification.
    /// </summary>
    private static void ReplaceItems<T>(ObservableCollection<T> target, IEnumerable<T> source)
    {
        target.Clear();
        foreach (var row in source)
        {
            target.Add(row);
        }
    }
}
