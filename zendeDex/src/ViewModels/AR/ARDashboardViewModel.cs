/*
 * Runs an accounts-receivable dashboard for one company. The constructor starts InitializeAsync
 * without awaiting it. That method loads a saved simple-mode flag, fills the filter dropdowns from
 * ARAggregationService, and then builds KPI totals, chart series and detail rows from the current
 * filter. Exceptions that reach InitializeAsync or RefreshAsync are shown in StatusMessage. A
 * single slot, OverlayPanelViewModel, holds whichever child panel is open. Each child receives a
 * callback that empties the slot and, after a save, reloads the data. ARDetailViewModel displays
 * sorted copies of the drill-down rows and passes the unsorted rows to ARExportService.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Services.AR;
using zendeDex.ViewModels.Expenses;
using zendeDex.ViewModels.Income;

namespace zendeDex.ViewModels.AR;

public sealed class ARDashboardViewModel : ViewModelBase
{
    /// <summary>
    /// Second half of the settings key; the company id in "N" format comes before it, so every
    /// company keeps its own flag.
    /// </summary>
    private const string SimpleModeScope = "ARDashboard";

    private readonly Guid _companyId;
    private readonly string _companyName;
    private readonly ARAggregationService _service;
    private readonly ARExportService _exportService;
    private readonly ISettingsService _settingsService;

    private bool _isSimpleMode;
    /// <summary>
    /// True only while LoadSimpleModePreferenceAsync assigns IsSimpleMode, so applying the stored
    /// value does not save it back straight away.
    /// </summary>
    private bool _isApplyingPersistedSimpleMode;
    private object? _overlayPanelViewModel;
    private readonly CultureInfo _culture = CultureInfo.CurrentCulture;
    /// <summary>
    /// Final KPI values that AnimateKpisAsync counts up to, under the keys "outstanding",
    /// "overdue", "avg" and "paid".
    /// </summary>
    private readonly Dictionary<string, decimal> _kpiTargets = new();
    /// <summary>
    /// Aging result from the most recent RefreshAsync that got past its aging call, reused by
    /// OpenDetailAsync; stays null until then.
    /// </summary>
    private ARAgingData? _latestAging;

    public Company Company { get; }

    public ARDashboardViewModel(Company company)
    {
        Company = company;
        _companyId = company.Id;
        _companyName = company.Name;
        _service = new ARAggregationService(new CompanyDbContextFactory());
        _exportService = new ARExportService();
        _settingsService = new SettingsService();

        // Seeded with "All" so the selectors have a matching value before ReloadFilterOptionsAsync
        // replaces these lists with the service's options.
        Customers = new ObservableCollection<string> { "All" };
        Categories = new ObservableCollection<string> { "All" };
        Stores = new ObservableCollection<string> { "All" };
        Statuses = new ObservableCollection<string> { "All", "Unpaid", "PartiallyPaid", "Paid", "Overdue" };

        AgingChart = new ObservableCollection<ChartSegmentItem>();
        PaymentsTrend = new ObservableCollection<LineChartPointItem>();
        ByCustomerChart = new ObservableCollection<ChartSegmentItem>();
        ByCategoryChart = new ObservableCollection<ChartSegmentItem>();
        DetailRows = new ObservableCollection<ARInvoiceDetailRow>();

        // Applying filters only reruns RefreshAsync; the dropdown options are reloaded only at
        // startup and after a customer or invoice save.
        ApplyFiltersCommand = new AsyncRelayCommand(RefreshAsync);
        OpenCustomerManagerCommand = new RelayCommand(OpenCustomerManager);
        OpenAddInvoiceCommand = new RelayCommand(OpenAddInvoice);
        OpenAddPaymentCommand = new RelayCommand(OpenAddPayment);
        OpenDetailCommand = new AsyncRelayCommand<object?>(OpenDetailAsync);
        CloseOverlayCommand = new RelayCommand(() => OverlayPanelViewModel = null);

        // Discarded task: the constructor returns before any data loads, and InitializeAsync
        // catches its own exceptions.
        _ = InitializeAsync();
    }

    public ObservableCollection<string> Customers { get; }
    public ObservableCollection<string> Categories { get; }
    public ObservableCollection<string> Stores { get; }
    public ObservableCollection<string> Statuses { get; }
    public ObservableCollection<ChartSegmentItem> AgingChart { get; }
    public ObservableCollection<LineChartPointItem> PaymentsTrend { get; }
    public ObservableCollection<ChartSegmentItem> ByCustomerChart { get; }
    public ObservableCollection<ChartSegmentItem> ByCategoryChart { get; }
    public ObservableCollection<ARInvoiceDetailRow> DetailRows { get; }

    public DateTime StartDate
    {
        get => _startDate;
        set => SetProperty(ref _startDate, value);
    }
    /// <summary>
    /// Start defaults to one month before today; nothing stops it from being set after EndDate,
    /// because BuildFilter swaps the two.
    /// </summary>
    private DateTime _startDate = DateTime.Today.AddMonths(-1);

    public DateTime EndDate
    {
        get => _endDate;
        set => SetProperty(ref _endDate, value);
    }
    private DateTime _endDate = DateTime.Today;

    public string SelectedCustomer
    {
        get => _selectedCustomer;
        set => SetProperty(ref _selectedCustomer, value);
    }
    private string _selectedCustomer = "All";

    public string SelectedCategory
    {
        get => _selectedCategory;
        set => SetProperty(ref _selectedCategory, value);
    }
    private string _selectedCategory = "All";

    public string SelectedStore
    {
        get => _selectedStore;
        set => SetProperty(ref _selectedStore, value);
    }
    private string _selectedStore = "All";

    public string SelectedStatus
    {
        get => _selectedStatus;
        set => SetProperty(ref _selectedStatus, value);
    }
    private string _selectedStatus = "All";

    public bool IsSimpleMode
    {
        get => _isSimpleMode;
        set
        {
            // SetProperty returns false when the value did not change, so reassigning the same
            // mode never triggers a save.
            if (!SetProperty(ref _isSimpleMode, value))
            {
                return;
            }

            if (_isApplyingPersistedSimpleMode)
            {
                return;
            }

            // Fire-and-forget save; PersistSimpleModePreferenceAsync swallows its own failures.
            _ = PersistSimpleModePreferenceAsync();
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }
    private string _statusMessage = "Loading Accounts Receivable...";

    public string TotalOutstandingDisplay
    {
        get => _totalOutstandingDisplay;
        private set => SetProperty(ref _totalOutstandingDisplay, value);
    }
    private string _totalOutstandingDisplay = "$0.00";

    public string TotalOverdueDisplay
    {
        get => _totalOverdueDisplay;
        private set => SetProperty(ref _totalOverdueDisplay, value);
    }
    private string _totalOverdueDisplay = "$0.00";

    public string AverageDaysToCollectDisplay
    {
        get => _avgDaysToCollectDisplay;
        private set => SetProperty(ref _avgDaysToCollectDisplay, value);
    }
    private string _avgDaysToCollectDisplay = "0.00";

    public string LargestCustomerBalanceDisplay
    {
        get => _largestCustomerBalanceDisplay;
        private set => SetProperty(ref _largestCustomerBalanceDisplay, value);
    }
    private string _largestCustomerBalanceDisplay = "-";

    public string PaymentsReceivedDisplay
    {
        get => _paymentsReceivedDisplay;
        private set => SetProperty(ref _paymentsReceivedDisplay, value);
    }
    private string _paymentsReceivedDisplay = "$0.00";

    public object? OverlayPanelViewModel
    {
        get => _overlayPanelViewModel;
        private set
        {
            // HasOverlayPanel is computed from this field, so it needs its own change notification
            // whenever the slot really changes.
            if (!SetProperty(ref _overlayPanelViewModel, value))
            {
                return;
            }

            OnPropertyChanged(nameof(HasOverlayPanel));
        }
    }

    public bool HasOverlayPanel => OverlayPanelViewModel is not null;

    public System.Windows.Input.ICommand ApplyFiltersCommand { get; }
    public System.Windows.Input.ICommand OpenCustomerManagerCommand { get; }
    public System.Windows.Input.ICommand OpenAddInvoiceCommand { get; }
    public System.Windows.Input.ICommand OpenAddPaymentCommand { get; }
    public System.Windows.Input.ICommand OpenDetailCommand { get; }
    public System.Windows.Input.ICommand CloseOverlayCommand { get; }

    private async Task InitializeAsync()
    {
        try
        {
            // Order matters: options load before the refresh so that stale selections are
            // corrected before BuildFilter reads them.
            await LoadSimpleModePreferenceAsync().ConfigureAwait(true);
            await ReloadFilterOptionsAsync().ConfigureAwait(true);
            await RefreshAsync().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to generate AR dashboard: " + ex.Message;
        }
    }

    private async Task LoadSimpleModePreferenceAsync()
    {
        try
        {
            var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
            // Guid "N" format is 32 hex digits without hyphens, followed by ":ARDashboard".
            var key = $"{_companyId:N}:{SimpleModeScope}";
            // A stored value for this company and scope wins; otherwise the global
            // DashboardSimpleModeDefault is used.
            var persisted = settings.AnalyticsSimpleModeByScope is not null
                && settings.AnalyticsSimpleModeByScope.TryGetValue(key, out var scopeValue)
                ? scopeValue
                : settings.DashboardSimpleModeDefault;

            // The flag is set just before the assignment so the IsSimpleMode setter returns before
            // persisting; finally clears it even if loading throws, and a failed load leaves the
            // mode unchanged.
            _isApplyingPersistedSimpleMode = true;
            IsSimpleMode = persisted;
        }
        catch
        {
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
            // Settings are reloaded before writing, and only this one key changes, so other scopes
            // and settings keep their stored values.
            var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
            settings.AnalyticsSimpleModeByScope ??= new Dictionary<string, bool>();
            settings.AnalyticsSimpleModeByScope[$"{_companyId:N}:{SimpleModeScope}"] = IsSimpleMode;
            await _settingsService.SaveAsync(settings).ConfigureAwait(true);
        }
        catch
        {
        }
    }

    private async Task ReloadFilterOptionsAsync()
    {
        // No catch here: failures propagate to the caller, which at startup is InitializeAsync.
        var options = await _service.GetFilterOptionsAsync(_companyId).ConfigureAwait(true);
        ReplaceItems(Customers, options.Customers);
        ReplaceItems(Categories, options.Categories);
        ReplaceItems(Stores, options.Stores);
        ReplaceItems(Statuses, options.Statuses);

        // A selection that is no longer among the options falls back to the first option, or to
        // "All" if the list is empty; for example, a customer removed in the manager resets the
        // customer filter.
        if (!Customers.Contains(SelectedCustomer))
        {
            SelectedCustomer = Customers.FirstOrDefault() ?? "All";
        }

        if (!Categories.Contains(SelectedCategory))
        {
            SelectedCategory = Categories.FirstOrDefault() ?? "All";
        }

        if (!Stores.Contains(SelectedStore))
        {
            SelectedStore = Stores.FirstOrDefault() ?? "All";
        }

        if (!Statuses.Contains(SelectedStatus))
        {
            SelectedStatus = Statuses.FirstOrDefault() ?? "All";
        }
    }

    private async Task RefreshAsync()
    {
        try
        {
            StatusMessage = "Generating AR dashboard...";
            var filter = BuildFilter();
            // Dashboard and aging are two separate queries with the same filter; the aging result
            // is cached for the detail overlay.
            var data = await _service.GetDashboardAsync(_companyId, filter).ConfigureAwait(true);
            var aging = await _service.GetAgingDataAsync(_companyId, filter).ConfigureAwait(true);
            _latestAging = aging;

            ReplaceItems(AgingChart, data.AgingBuckets.Select(x => new ChartSegmentItem
            {
                Label = x.BucketLabel,
                Value = x.TotalBalance
            }));

            // Each point uses the "MMM dd" pattern in the current culture, so a point at the first
            // of March reads "Mar 01" under en-US.
            ReplaceItems(PaymentsTrend, data.PaymentsTrend.Select(x => new LineChartPointItem
            {
                Label = x.Month.ToString("MMM dd", _culture),
                Value = x.Amount
            }));

            // Take(12) keeps the first twelve customers in the order the service returned them.
            ReplaceItems(ByCustomerChart, data.ByCustomer.Select(x => new ChartSegmentItem
            {
                Label = x.Customer,
                Value = x.Amount
            }).Take(12));

            ReplaceItems(ByCategoryChart, data.ByCategory.Select(x => new ChartSegmentItem
            {
                Label = x.Category,
                Value = x.Amount
            }));

            // The dashboard grid shows at most 120 rows; the detail overlay fetches its rows
            // separately.
            ReplaceItems(DetailRows, data.DetailRows.Take(120));

            // Awaited, so the success message appears only after the counting animation, which
            // takes at least 22 × 16 ms.
            await AnimateKpisAsync(data).ConfigureAwait(true);
            StatusMessage = $"AR dashboard generated for {StartDate:yyyy-MM-dd} to {EndDate:yyyy-MM-dd}.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to generate AR dashboard: " + ex.Message;
        }
    }

    private async Task AnimateKpisAsync(ARDashboardData data)
    {
        _kpiTargets["outstanding"] = data.TotalOutstanding;
        _kpiTargets["overdue"] = data.TotalOverdue;
        _kpiTargets["avg"] = data.AverageDaysToCollect;
        _kpiTargets["paid"] = data.PaymentsReceived;
        // The largest-customer value arrives as a ready-made string and is not animated.
        LargestCustomerBalanceDisplay = data.LargestCustomerBalance;

        // Step 22 gives a ratio of exactly 1, so the last frame shows the exact target. For an
        // outstanding total of 1100, step 1 shows 50.00, step 11 shows 550.00 and step 22 shows
        // 1100.00.
        for (var step = 1; step <= 22; step++)
        {
            var ratio = step / 22m;
            TotalOutstandingDisplay = FormatCurrency(_kpiTargets["outstanding"] * ratio);
            TotalOverdueDisplay = FormatCurrency(_kpiTargets["overdue"] * ratio);
            AverageDaysToCollectDisplay = $"{(_kpiTargets["avg"] * ratio):N2}";
            PaymentsReceivedDisplay = FormatCurrency(_kpiTargets["paid"] * ratio);
            // Resumes on the captured context, so every display property is set on that context
            // between frames.
            await Task.Delay(16).ConfigureAwait(true);
        }
    }

    private async Task OpenDetailAsync(object? parameter)
    {
        // A null or non-string command parameter scopes the detail to "All".
        var scope = parameter as string ?? "All";
        var filter = BuildFilter();
        var details = await _service.GetDetailRowsAsync(_companyId, filter, scope).ConfigureAwait(true);
        var payments = await _service.GetPaymentHistoryAsync(_companyId, filter, scope).ConfigureAwait(true);
        // The cached aging reflects the filter of the last refresh, not filter edits made since;
        // the service is queried only when no refresh has stored aging data yet.
        var aging = _latestAging ?? await _service.GetAgingDataAsync(_companyId, filter).ConfigureAwait(true);

        // The close callback empties the same slot that CloseOverlayCommand clears.
        OverlayPanelViewModel = new ARDetailViewModel(
            _companyName,
            StartDate,
            EndDate,
            details,
            payments,
            aging.CustomerRows,
            _exportService,
            () => OverlayPanelViewModel = null);
    }

    private void OpenCustomerManager()
    {
        // The callback empties the overlay first; on a save it reloads the options and then
        // refreshes, because customer changes can alter the dropdown lists.
        OverlayPanelViewModel = new CustomerManagerViewModel(
            _companyId,
            _service,
            async saved =>
            {
                OverlayPanelViewModel = null;
                if (!saved)
                {
                    return;
                }

                await ReloadFilterOptionsAsync().ConfigureAwait(true);
                await RefreshAsync().ConfigureAwait(true);
            });
    }

    private void OpenAddInvoice()
    {
        // Same callback pattern as the customer manager; a saved invoice can add categories,
        // stores or customers to the filter options.
        OverlayPanelViewModel = new AddInvoiceViewModel(
            _companyId,
            _service,
            async saved =>
            {
                OverlayPanelViewModel = null;
                if (!saved)
                {
                    return;
                }

                await ReloadFilterOptionsAsync().ConfigureAwait(true);
                await RefreshAsync().ConfigureAwait(true);
            });
    }

    private void OpenAddPayment()
    {
        // A saved payment only triggers a refresh; the filter options are not reloaded.
        OverlayPanelViewModel = new AddPaymentViewModel(
            _companyId,
            _service,
            async saved =>
            {
                OverlayPanelViewModel = null;
                if (!saved)
                {
                    return;
                }

                await RefreshAsync().ConfigureAwait(true);
            });
    }

    private ARFilter BuildFilter()
    {
        // Time of day is dropped, and a reversed range is swapped, so a start on day 10 and an end
        // on day 1 become a filter from day 1 to day 10.
        var start = StartDate.Date;
        var end = EndDate.Date;
        if (end < start)
        {
            (start, end) = (end, start);
        }

        return new ARFilter
        {
            StartDate = start,
            EndDate = end,
            Customer = string.IsNullOrWhiteSpace(SelectedCustomer) ? "All" : SelectedCustomer,
            Category = string.IsNullOrWhiteSpace(SelectedCategory) ? "All" : SelectedCategory,
            Store = string.IsNullOrWhiteSpace(SelectedStore) ? "All" : SelectedStore,
            Status = string.IsNullOrWhiteSpace(SelectedStatus) ? "All" : SelectedStatus
        };
    }

    private string FormatCurrency(decimal value)
    {
        // "C2" uses the current culture's currency symbol and grouping, so 1234.5 becomes
        // "$1,234.50" under en-US.
        return string.Format(_culture, "{0:C2}", value);
    }

    /// <summary>
    /// Clears, then adds items one at a time, raising a change event for each; lazy Select and Take
    /// sources are first enumerated inside this loop.
    /// </summary>
    private static void ReplaceItems<T>(ObservableCollection<T> target, IEnumerable<T> source)
    {
        target.Clear();
        foreach (var item in source)
        {
            target.Add(item);
        }
    }
}

/// <summary>
/// Drill-down panel: shows invoice, payment and per-customer aging rows sorted for reading, offers
/// CSV, Excel and PDF export of the invoice rows, and closes through the callback its owner
/// supplies.
/// </summary>
public sealed class ARDetailViewModel : ViewModelBase
{
    private readonly ARExportService _exportService;
    private readonly Action _close;
    private readonly string _companyName;
    private readonly DateTime _startDate;
    private readonly DateTime _endDate;
    private readonly IReadOnlyList<ARInvoiceDetailRow> _rows;

    public ARDetailViewModel(
        string companyName,
        DateTime startDate,
        DateTime endDate,
        IReadOnlyList<ARInvoiceDetailRow> rows,
        IReadOnlyList<ARPaymentHistoryRow> payments,
        IReadOnlyList<ARAgingCustomerRow> customerHistory,
        ARExportService exportService,
        Action close)
    {
        _companyName = companyName;
        _startDate = startDate;
        _endDate = endDate;
        // The unsorted invoice list is kept for export; the displayed collections below are sorted
        // copies.
        _rows = rows;
        _exportService = exportService;
        _close = close;

        // Invoices sort by remaining balance, payments by date with the newest first, and
        // customers by total balance, all in descending order.
        DetailRows = new ObservableCollection<ARInvoiceDetailRow>(rows.OrderByDescending(x => x.BalanceRemaining));
        PaymentHistory = new ObservableCollection<ARPaymentHistoryRow>(payments.OrderByDescending(x => x.PaymentDate));
        CustomerHistory = new ObservableCollection<ARAgingCustomerRow>(customerHistory.OrderByDescending(x => x.TotalBalance));

        // Closing is delegated to the owner, which removes this panel from its overlay slot.
        CloseCommand = new RelayCommand(() => _close());
        ExportCsvCommand = new AsyncRelayCommand(ExportCsvAsync);
        ExportExcelCommand = new AsyncRelayCommand(ExportExcelAsync);
        ExportPdfCommand = new AsyncRelayCommand(ExportPdfAsync);
    }

    public ObservableCollection<ARInvoiceDetailRow> DetailRows { get; }
    public ObservableCollection<ARPaymentHistoryRow> PaymentHistory { get; }
    public ObservableCollection<ARAgingCustomerRow> CustomerHistory { get; }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }
    private string _statusMessage = "Ready";

    public System.Windows.Input.ICommand CloseCommand { get; }
    public System.Windows.Input.ICommand ExportCsvCommand { get; }
    public System.Windows.Input.ICommand ExportExcelCommand { get; }
    public System.Windows.Input.ICommand ExportPdfCommand { get; }

    private async Task ExportCsvAsync()
    {
        // The service receives the rows and the base name "AR_Detail"; the path it returns is
        // shown to the user.
        var path = await _exportService.ExportCsvAsync(_rows, "AR_Detail").ConfigureAwait(true);
        StatusMessage = "CSV exported: " + path;
    }

    private async Task ExportExcelAsync()
    {
        var path = await _exportService.ExportExcelAsync(_rows, "AR_Detail").ConfigureAwait(true);
        StatusMessage = "Excel exported: " + path;
    }

    private async Task ExportPdfAsync()
    {
        // The PDF header uses the dashboard's StartDate and EndDate as they were when the panel
        // opened, not the swapped range that BuildFilter may have produced.
        var path = await _exportService.ExportPdfAsync(
            _companyName,
            _startDate,
            _endDate,
            _rows,
            "Accounts Receivable Detail",
            "AR_Detail").ConfigureAwait(true);
        StatusMessage = "PDF exported: " + path;
    }
}
