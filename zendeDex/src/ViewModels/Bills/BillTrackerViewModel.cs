/*
 * Drives the bill tracker screen for one company. It holds the filter selections, the chart and
 * ledger collections and the animated KPI text, and shows at most one overlay view model at a
 * time. On construction, and whenever an overlay reports a save, it reloads the filter options and
 * then runs a dashboard query with a filter built from the current dates and selections. The query
 * result replaces every collection in place, and the KPIs count up to their new totals. Every
 * overlay it creates shares the same ledger service and gets a save callback and a close callback
 * that clears the overlay. A small generic async command ignores new invocations while its task is
 * still running.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Bills;
using zendeDex.Services.Bills;
using zendeDex.ViewModels.Income;

namespace zendeDex.ViewModels.Bills;

public sealed class BillTrackerViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    /// <summary>
    /// The company id and both services are fixed at construction, and every query and every
    /// overlay created here reuses the same ledger service instance.
    /// </summary>
    private readonly BillLedgerService _ledgerService;
    private readonly BillExportService _exportService;

    private bool _isBusy;
    private object? _overlayViewModel;
    private readonly CultureInfo _culture = CultureInfo.CurrentCulture;
    /// <summary>
    /// Holds the latest KPI totals under fixed keys; they are rewritten at the start of each
    /// animation and read again on every animation step.
    /// </summary>
    private readonly Dictionary<string, decimal> _kpiTargets = new();

    /// <summary>
    /// The default window runs from 30 days before today to two months after it. The dates are only
    /// read when a filter is built, so changing them has no effect until the next refresh.
    /// </summary>
    private DateTime _startDate = DateTime.Today.AddDays(-30);
    private DateTime _endDate = DateTime.Today.AddMonths(2);
    /// <summary>
    /// Every selection starts as "All", which the filter passes on as the no-restriction value, and
    /// each one is reset whenever the filter options load.
    /// </summary>
    private string _selectedCategory = "All";
    private string _selectedVendor = "All";
    private string _selectedStatus = "All";
    private string _selectedStore = "All";
    private bool _isFilterExpanded = true;

    private string _statusMessage = "Loading bill tracker...";
    private string _totalBillsDueDisplay = "$0.00";
    private string _overdueDisplay = "0";
    private string _dueThisWeekDisplay = "0";
    private string _largestUpcomingDisplay = "-";
    private string _outstandingDisplay = "$0.00";

    public BillTrackerViewModel(Company company)
    {
        Company = company;
        _companyId = company.Id;
        _ledgerService = new BillLedgerService(new CompanyDbContextFactory());
        _exportService = new BillExportService();

        Categories = new ObservableCollection<string> { "All" };
        Vendors = new ObservableCollection<string> { "All" };
        Statuses = new ObservableCollection<string> { "All" };
        Stores = new ObservableCollection<string> { "All" };

        CategoryChart = new ObservableCollection<ChartSegmentItem>();
        VendorChart = new ObservableCollection<ChartSegmentItem>();
        DueTimeline = new ObservableCollection<LineChartPointItem>();
        StatusChart = new ObservableCollection<ChartSegmentItem>();
        LedgerRows = new ObservableCollection<BillLedgerRow>();

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        ApplyFiltersCommand = new AsyncRelayCommand(RefreshAsync);
        ToggleFilterCommand = new RelayCommand(() => IsFilterExpanded = !IsFilterExpanded);
        OpenAddBillCommand = new RelayCommand(OpenAddBill);
        OpenRecurringCommand = new RelayCommand(OpenRecurring);
        OpenCategoryManagerCommand = new RelayCommand(OpenCategoryManager);
        OpenVendorManagerCommand = new RelayCommand(OpenVendorManager);
        OpenPayBillCommand = new AsyncRelayCommand<object?>(OpenPayBillAsync);
        OpenEditBillCommand = new AsyncRelayCommand<object?>(OpenEditBillAsync);
        OpenDrillDownCommand = new AsyncRelayCommand<object?>(async parameter =>
        {
            try
            {
                await OpenDrillDownAsync(parameter).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                StatusMessage = $"Bill detail failed: {ex.Message}";
            }
        });
        CloseOverlayCommand = new RelayCommand(() => OverlayViewModel = null);

        // Fire-and-forget so construction returns at once; filter options load before the first
        // refresh, so the first query runs with the loaded "All" selections. A failed options
        // load keeps the current lists and the refresh still runs and reports its own failure.
        _ = InitializeAsync();
    }

    public Company Company { get; }

    public ObservableCollection<string> Categories { get; }
    public ObservableCollection<string> Vendors { get; }
    public ObservableCollection<string> Statuses { get; }
    public ObservableCollection<string> Stores { get; }

    public ObservableCollection<ChartSegmentItem> CategoryChart { get; }
    public ObservableCollection<ChartSegmentItem> VendorChart { get; }
    public ObservableCollection<LineChartPointItem> DueTimeline { get; }
    public ObservableCollection<ChartSegmentItem> StatusChart { get; }
    public ObservableCollection<BillLedgerRow> LedgerRows { get; }

    public ICommand RefreshCommand { get; }
    public ICommand ApplyFiltersCommand { get; }
    public ICommand ToggleFilterCommand { get; }
    public ICommand OpenAddBillCommand { get; }
    public ICommand OpenRecurringCommand { get; }
    public ICommand OpenCategoryManagerCommand { get; }
    public ICommand OpenVendorManagerCommand { get; }
    public ICommand OpenPayBillCommand { get; }
    public ICommand OpenEditBillCommand { get; }
    public ICommand OpenDrillDownCommand { get; }
    public ICommand CloseOverlayCommand { get; }

    public DateTime StartDate { get => _startDate; set => SetProperty(ref _startDate, value); }
    public DateTime EndDate { get => _endDate; set => SetProperty(ref _endDate, value); }
    public string SelectedCategory { get => _selectedCategory; set => SetProperty(ref _selectedCategory, value); }
    public string SelectedVendor { get => _selectedVendor; set => SetProperty(ref _selectedVendor, value); }
    public string SelectedStatus { get => _selectedStatus; set => SetProperty(ref _selectedStatus, value); }
    public string SelectedStore { get => _selectedStore; set => SetProperty(ref _selectedStore, value); }
    public bool IsFilterExpanded { get => _isFilterExpanded; set => SetProperty(ref _isFilterExpanded, value); }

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

    public string TotalBillsDueDisplay
    {
        get => _totalBillsDueDisplay;
        private set => SetProperty(ref _totalBillsDueDisplay, value);
    }

    public string OverdueDisplay
    {
        get => _overdueDisplay;
        private set => SetProperty(ref _overdueDisplay, value);
    }

    public string DueThisWeekDisplay
    {
        get => _dueThisWeekDisplay;
        private set => SetProperty(ref _dueThisWeekDisplay, value);
    }

    public string LargestUpcomingDisplay
    {
        get => _largestUpcomingDisplay;
        private set => SetProperty(ref _largestUpcomingDisplay, value);
    }

    public string OutstandingDisplay
    {
        get => _outstandingDisplay;
        private set => SetProperty(ref _outstandingDisplay, value);
    }

    public object? OverlayViewModel
    {
        get => _overlayViewModel;
        private set
        {
            // HasOverlay is derived, so its change is raised only when the overlay reference
            // actually changes; setting the same instance or null twice raises nothing.
            if (!SetProperty(ref _overlayViewModel, value))
            {
                return;
            }

            OnPropertyChanged(nameof(HasOverlay));
        }
    }

    public bool HasOverlay => OverlayViewModel is not null;

    private async Task InitializeAsync()
    {
        try
        {
            await LoadFilterOptionsAsync().ConfigureAwait(true);
        }
        catch
        {
            // keep the current lists; the refresh below reports any failure
        }
        await RefreshAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Replaces each option list with the service's values and then points each selection at the
    /// first entry, or at "All" when a list comes back empty, so any choice the user made is
    /// discarded.
    /// </summary>
    private async Task LoadFilterOptionsAsync()
    {
        var options = await _ledgerService.GetFilterOptionsAsync(_companyId).ConfigureAwait(true);

        ReplaceItems(Categories, options.Categories);
        ReplaceItems(Vendors, options.Vendors);
        ReplaceItems(Statuses, options.Statuses);
        ReplaceItems(Stores, options.Stores);

        SelectedCategory = Categories.FirstOrDefault() ?? "All";
        SelectedVendor = Vendors.FirstOrDefault() ?? "All";
        SelectedStatus = Statuses.FirstOrDefault() ?? "All";
        SelectedStore = Stores.FirstOrDefault() ?? "All";
    }

    /// <summary>
    /// Queries the dashboard once and fills the ledger, the four charts and the KPIs in that order.
    /// A failure anywhere sets the status message to the error and leaves the collections already
    /// replaced in their new state, and the finally block still clears IsBusy. The success message
    /// is set only after the KPI animation finishes.
    /// </summary>
    private async Task RefreshAsync()
    {
        try
        {
            IsBusy = true;
            StatusMessage = "Refreshing bill analytics...";

            var data = await _ledgerService.GetDashboardAsync(_companyId, BuildFilter()).ConfigureAwait(true);
            ReplaceItems(LedgerRows, data.LedgerRows);

            ReplaceItems(CategoryChart, data.CategoryRows.Select(x => new ChartSegmentItem
            {
                Label = x.Category,
                Value = x.Amount
            }));

            ReplaceItems(VendorChart, data.VendorRows.Select(x => new ChartSegmentItem
            {
                Label = x.Vendor,
                Value = x.Amount
            }));

            // Timeline points are labelled with the abbreviated month and two-digit day, formatted
            // in the culture captured at construction.
            ReplaceItems(DueTimeline, data.Timeline.Select(x => new LineChartPointItem
            {
                Label = x.Date.ToString("MMM dd", _culture),
                Value = x.Amount
            }));

            ReplaceItems(StatusChart, data.StatusRows.Select(x => new ChartSegmentItem
            {
                Label = x.Status,
                Value = x.Amount
            }));

            await AnimateKpisAsync(data).ConfigureAwait(true);
            StatusMessage = $"Updated at {DateTime.Now:t}";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Bill tracker failed: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Counts the KPI displays up from zero to their targets over 22 steps with a 16 ms pause
    /// between steps, about a third of a second in all. The factor is step/22, so step 11 shows
    /// half of each target and step 22 shows the exact value; with 1,000 due, step 11 shows 500 as
    /// currency. Counts use Math.Round on a decimal, which rounds halves to even, so 5 overdue at
    /// step 11 gives 2.5 and shows as 2.
    /// </summary>
    private async Task AnimateKpisAsync(BillDashboardData data)
    {
        _kpiTargets["due"] = data.TotalBillsDue;
        _kpiTargets["outstanding"] = data.TotalOutstandingBalance;
        _kpiTargets["overdue"] = data.OverdueBills;
        _kpiTargets["thisweek"] = data.BillsDueThisWeek;
        // The largest-upcoming text already comes formatted from the service, so it is set
        // directly without animation.
        LargestUpcomingDisplay = data.LargestUpcomingBill;

        const int steps = 22;
        for (var step = 1; step <= steps; step++)
        {
            var factor = step / (decimal)steps;
            // Targets are read from the shared dictionary on every step. A refresh that starts
            // while this loop runs therefore changes the values an earlier loop is still counting
            // towards.
            TotalBillsDueDisplay = FormatCurrency(_kpiTargets["due"] * factor);
            OutstandingDisplay = FormatCurrency(_kpiTargets["outstanding"] * factor);
            OverdueDisplay = Math.Round(_kpiTargets["overdue"] * factor).ToString("N0", _culture);
            DueThisWeekDisplay = Math.Round(_kpiTargets["thisweek"] * factor).ToString("N0", _culture);
            await Task.Delay(16).ConfigureAwait(true);
        }
    }

    private void OpenAddBill()
    {
        // Each overlay gets the save callback, which reloads options and refreshes, and a close
        // callback that only clears the overlay. Opening an overlay replaces any overlay already
        // shown.
        OverlayViewModel = new AddBillViewModel(_companyId, _ledgerService, OnOverlaySaved, () => OverlayViewModel = null);
    }

    private void OpenRecurring()
    {
        OverlayViewModel = new RecurringBillViewModel(_companyId, _ledgerService, OnOverlaySaved, () => OverlayViewModel = null);
    }

    private void OpenCategoryManager()
    {
        OverlayViewModel = new BillCategoryManagerViewModel(_companyId, _ledgerService, OnOverlaySaved, () => OverlayViewModel = null);
    }

    private void OpenVendorManager()
    {
        OverlayViewModel = new BillVendorManagerViewModel(_companyId, _ledgerService, OnOverlaySaved, () => OverlayViewModel = null);
    }

    private async Task OpenPayBillAsync(object? parameter)
    {
        // An unrecognised parameter yields Guid.Empty, and then no overlay opens.
        var billId = ExtractBillId(parameter);
        if (billId == Guid.Empty)
        {
            return;
        }

        OverlayViewModel = new PayBillViewModel(_companyId, billId, _ledgerService, OnOverlaySaved, () => OverlayViewModel = null);
        await Task.CompletedTask;
    }

    private async Task OpenEditBillAsync(object? parameter)
    {
        var billId = ExtractBillId(parameter);
        if (billId == Guid.Empty)
        {
            return;
        }

        // Editing reuses the add-bill view model; the only difference from OpenAddBill is the
        // trailing bill id.
        OverlayViewModel = new AddBillViewModel(_companyId, _ledgerService, OnOverlaySaved, () => OverlayViewModel = null, billId);
        await Task.CompletedTask;
    }

    /// <summary>
    /// Loads ledger rows under the current filter, narrows them by a parameter that starts with
    /// "Category:", "Vendor:" or "Status:", then gathers payments and opens the detail overlay.
    /// Prefix and value both match case-insensitively, so "status:paid" keeps rows whose status
    /// text is Paid. A blank or unprefixed parameter keeps every row. Errors are caught by the try
    /// block in the command's lambda.
    /// </summary>
    private async Task OpenDrillDownAsync(object? parameter)
    {
        var rows = await _ledgerService.GetLedgerRowsAsync(_companyId, BuildFilter()).ConfigureAwait(true);
        var row = parameter?.ToString();
        if (!string.IsNullOrWhiteSpace(row))
        {
            if (row.StartsWith("Category:", StringComparison.OrdinalIgnoreCase))
            {
                var cat = row["Category:".Length..];
                rows = rows.Where(x => string.Equals(x.Category, cat, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            else if (row.StartsWith("Vendor:", StringComparison.OrdinalIgnoreCase))
            {
                var vendor = row["Vendor:".Length..];
                rows = rows.Where(x => string.Equals(x.Vendor, vendor, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            else if (row.StartsWith("Status:", StringComparison.OrdinalIgnoreCase))
            {
                var st = row["Status:".Length..];
                // Status is compared by its ToString text, so the parameter must spell out the
                // status name.
                rows = rows.Where(x => string.Equals(x.Status.ToString(), st, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        var payments = new List<BillPaymentEntry>();
        // Payments are fetched with one awaited call per bill and only for the first 200 rows,
        // while the overlay still receives every matching row.
        foreach (var item in rows.Take(200))
        {
            payments.AddRange(await _ledgerService.GetPaymentsAsync(_companyId, item.BillId).ConfigureAwait(true));
        }

        OverlayViewModel = new BillDetailViewModel(
            "Bill Detail",
            rows,
            payments,
            _exportService,
            () => OverlayViewModel = null);
    }

    private void OnOverlaySaved()
    {
        // The options reload finishes before the refresh starts, so the refresh uses the reset
        // selections.
        _ = InitializeAsync();
    }

    /// <summary>
    /// Strips the time from both dates and swaps them when the end comes before the start, so the
    /// filter always runs from the earlier date to the later one. Blank selections fall back to
    /// "All".
    /// </summary>
    private BillFilter BuildFilter()
    {
        var start = StartDate.Date;
        var end = EndDate.Date;
        if (end < start)
        {
            (start, end) = (end, start);
        }

        return new BillFilter
        {
            StartDate = start,
            EndDate = end,
            Category = string.IsNullOrWhiteSpace(SelectedCategory) ? "All" : SelectedCategory,
            Vendor = string.IsNullOrWhiteSpace(SelectedVendor) ? "All" : SelectedVendor,
            Status = string.IsNullOrWhiteSpace(SelectedStatus) ? "All" : SelectedStatus,
            StoreLocation = string.IsNullOrWhiteSpace(SelectedStore) ? "All" : SelectedStore
        };
    }

    /// <summary>
    /// Accepts a ledger row, a Guid or a string that parses as a Guid; null and any other type give
    /// Guid.Empty.
    /// </summary>
    private static Guid ExtractBillId(object? parameter)
    {
        if (parameter is BillLedgerRow row)
        {
            return row.BillId;
        }

        if (parameter is Guid id)
        {
            return id;
        }

        if (parameter is string asString && Guid.TryParse(asString, out var parsed))
        {
            return parsed;
        }

        return Guid.Empty;
    }

    /// <summary>
    /// Uses the culture captured at construction, so the currency symbol and separators follow the
    /// current culture as it was at that moment.
    /// </summary>
    private string FormatCurrency(decimal value) => string.Format(_culture, "{0:C2}", value);

    /// <summary>
    /// Clears and refills in place so bindings keep the same collection instance; each Clear and
    /// each Add raises its own change notification.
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
/// Async command that reports itself unavailable while its task is running, so a second invocation
/// during that time is ignored.
/// </summary>
internal sealed class AsyncRelayCommand<T> : ICommand
{
    private readonly Func<T?, Task> _execute;
    private readonly Predicate<T?>? _canExecute;
    private bool _isExecuting;

    public AsyncRelayCommand(Func<T?, Task> execute, Predicate<T?>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public bool CanExecute(object? parameter)
    {
        if (_isExecuting)
        {
            return false;
        }

        // With no predicate the command is available whenever it is idle; the parameter is cast to
        // T before the predicate sees it.
        return _canExecute?.Invoke((T?)parameter) ?? true;
    }

    public async void Execute(object? parameter)
    {
        if (!CanExecute(parameter))
        {
            return;
        }

        _isExecuting = true;
        // Asks WPF to query CanExecute again, so bound controls disable now and re-enable in the
        // finally block, even when the task throws.
        CommandManager.InvalidateRequerySuggested();
        try
        {
            await _execute((T?)parameter).ConfigureAwait(true);
        }
        finally
        {
            _isExecuting = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public event EventHandler? CanExecuteChanged
    {
        // Subscribers are passed on to CommandManager.RequerySuggested, so this command raises no
        // change event of its own.
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }
}
