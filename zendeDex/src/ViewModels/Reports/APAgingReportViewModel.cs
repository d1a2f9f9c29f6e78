/*
 * Drives the accounts-payable aging report screen. On construction it loads the filter option
 * lists from APAgingService and then runs a first report. Each refresh fills the bound vendor
 * rows, bucket summaries and chart segments, then counts the KPI texts up to their totals. Filter
 * properties only store the user's choices; nothing reloads until ApplyFiltersCommand or
 * DatePresetChangedCommand runs RefreshAsync, which reads them through BuildFilter. The last
 * report is kept in _latestReport so OpenDetailAsync can hand it to a detail overlay, which closes
 * by clearing DetailOverlayViewModel. Awaits use ConfigureAwait(true), so collection and property
 * updates resume on the captured context.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using zendeDex.Services.Reports;
using zendeDex.Ui;
using zendeDex.ViewModels.Expenses;
using zendeDex.ViewModels.Income;

namespace zendeDex.ViewModels.Reports;

public sealed class APAgingReportViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly string _companyName;
    private readonly APAgingService _service;
    private readonly APAgingExportService _exportService;
    private readonly Action _backToCenter;
    /// <summary>
    /// Used only by FormatCurrency; AvgDaysDisplay is formatted with ToString("N2") without it, so
    /// that value follows the thread's current culture.
    /// </summary>
    private readonly CultureInfo _culture = AppFormatCulture.Number;
    /// <summary>
    /// Final values for the four counted KPIs, keyed "outstanding", "overdue", "over90" and
    /// "avgdays", overwritten on every refresh.
    /// </summary>
    private readonly Dictionary<string, decimal> _kpiTargets = new();

    /// <summary>
    /// The constructor never sets this, so it starts at the enum's default value and the range
    /// comes from _startDate and _endDate until a preset is applied.
    /// </summary>
    private APAgingDatePreset _selectedDatePreset;
    /// <summary>
    /// The default range runs from the 1st of the current month to today; on the 17th that is the
    /// 1st through the 17th.
    /// </summary>
    private DateTime _startDate = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateTime _endDate = DateTime.Today;
    private string _selectedVendor = "All";
    private string _selectedCategory = "All";
    private string _selectedStore = "All";
    private string _selectedStatus = "All";
    private string _statusMessage = "Loading AP Aging report...";
    private string _totalOutstandingDisplay = "$0.00";
    private string _totalOverdueDisplay = "$0.00";
    private string _largestVendorDisplay = "-";
    private string _billsOver90Display = "$0.00";
    private string _avgDaysDisplay = "0.00";
    private object? _detailOverlayViewModel;
    /// <summary>
    /// Stays null until the first refresh succeeds; OpenDetailAsync shows no overlay while it is
    /// null.
    /// </summary>
    private APAgingReportData? _latestReport;

    public APAgingReportViewModel(
        Guid companyId,
        string companyName,
        APAgingService service,
        APAgingExportService exportService,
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

        // Initial dates keep only their date part; an end earlier than the start is accepted here
        // and swapped later in BuildFilter.
        if (initialStart.HasValue) _startDate = initialStart.Value.Date;
        if (initialEnd.HasValue) _endDate = initialEnd.Value.Date;
        // A blank or whitespace store keeps "All"; a store missing from the loaded list is
        // replaced in InitializeAsync.
        if (!string.IsNullOrWhiteSpace(initialStore)) _selectedStore = initialStore;

        DatePresets = Enum.GetValues<APAgingDatePreset>();
        Vendors = new ObservableCollection<string> { "All" };
        Categories = new ObservableCollection<string> { "All" };
        Stores = new ObservableCollection<string> { "All" };
        Statuses = new ObservableCollection<string> { "All", "Unpaid", "PartiallyPaid", "Overdue" };
        VendorRows = new ObservableCollection<APAgingVendorRow>();
        BucketSummaries = new ObservableCollection<APAgingBucketSummary>();
        BucketChart = new ObservableCollection<ChartSegmentItem>();

        BackCommand = new RelayCommand(_backToCenter);
        ApplyFiltersCommand = new AsyncRelayCommand(RefreshAsync);
        DatePresetChangedCommand = new AsyncRelayCommand(ApplyDatePresetAndRefreshAsync);
        OpenDetailCommand = new AsyncRelayCommand<object?>(OpenDetailAsync);
        CloseDetailCommand = new RelayCommand(() => DetailOverlayViewModel = null);

        // The task is discarded, so the constructor returns before any data arrives;
        // InitializeAsync catches its own exceptions and reports them through StatusMessage.
        _ = InitializeAsync();
    }

    public IReadOnlyList<APAgingDatePreset> DatePresets { get; }
    public ObservableCollection<string> Vendors { get; }
    public ObservableCollection<string> Categories { get; }
    public ObservableCollection<string> Stores { get; }
    public ObservableCollection<string> Statuses { get; }
    public ObservableCollection<APAgingVendorRow> VendorRows { get; }
    public ObservableCollection<APAgingBucketSummary> BucketSummaries { get; }
    public ObservableCollection<ChartSegmentItem> BucketChart { get; }

    public APAgingDatePreset SelectedDatePreset
    {
        get => _selectedDatePreset;
        set => SetProperty(ref _selectedDatePreset, value);
    }

    public DateTime StartDate { get => _startDate; set => SetProperty(ref _startDate, value); }
    public DateTime EndDate { get => _endDate; set => SetProperty(ref _endDate, value); }
    public string SelectedVendor { get => _selectedVendor; set => SetProperty(ref _selectedVendor, value); }
    public string SelectedCategory { get => _selectedCategory; set => SetProperty(ref _selectedCategory, value); }
    public string SelectedStore { get => _selectedStore; set => SetProperty(ref _selectedStore, value); }
    public string SelectedStatus { get => _selectedStatus; set => SetProperty(ref _selectedStatus, value); }
    public string StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }
    public string TotalOutstandingDisplay { get => _totalOutstandingDisplay; private set => SetProperty(ref _totalOutstandingDisplay, value); }
    public string TotalOverdueDisplay { get => _totalOverdueDisplay; private set => SetProperty(ref _totalOverdueDisplay, value); }
    public string LargestVendorDisplay { get => _largestVendorDisplay; private set => SetProperty(ref _largestVendorDisplay, value); }
    public string BillsOver90Display { get => _billsOver90Display; private set => SetProperty(ref _billsOver90Display, value); }
    public string AvgDaysDisplay { get => _avgDaysDisplay; private set => SetProperty(ref _avgDaysDisplay, value); }

    public object? DetailOverlayViewModel
    {
        get => _detailOverlayViewModel;
        private set
        {
            // SetProperty returns false when the value is unchanged, so HasDetailOverlay is raised
            // only on a real change.
            if (!SetProperty(ref _detailOverlayViewModel, value)) return;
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
            ReplaceItems(Vendors, options.Vendors);
            ReplaceItems(Categories, options.Categories);
            ReplaceItems(Stores, options.Stores);
            ReplaceItems(Statuses, options.Statuses);
            // A preselected store that the service did not list falls back to the first option, or
            // to "All" when the list is empty.
            if (!Stores.Contains(SelectedStore)) SelectedStore = Stores.FirstOrDefault() ?? "All";
            // The first report runs only after the options load; if loading them throws, no report
            // is requested and the catch sets the error text.
            await RefreshAsync().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to generate AP Aging: " + ex.Message;
        }
    }

    private async Task ApplyDatePresetAndRefreshAsync()
    {
        var today = DateTime.Today;
        // Any preset other than these three leaves StartDate and EndDate unchanged, so the refresh
        // uses the range already set.
        switch (SelectedDatePreset)
        {
            case APAgingDatePreset.ThisMonth:
                StartDate = new DateTime(today.Year, today.Month, 1); EndDate = today; break;
            case APAgingDatePreset.ThisQuarter:
                // Integer division gives the first month of the quarter: month 8 gives (7/3)*3+1 =
                // 7, and month 12 gives (11/3)*3+1 = 10.
                var quarterStartMonth = (((today.Month - 1) / 3) * 3) + 1;
                StartDate = new DateTime(today.Year, quarterStartMonth, 1); EndDate = today; break;
            case APAgingDatePreset.ThisYear:
                StartDate = new DateTime(today.Year, 1, 1); EndDate = today; break;
        }
        await RefreshAsync().ConfigureAwait(true);
    }

    private async Task RefreshAsync()
    {
        try
        {
            StatusMessage = "Generating AP Aging report...";
            var report = await _service.GetReportAsync(_companyId, BuildFilter()).ConfigureAwait(true);
            // Stored before the collections are filled, so the detail overlay receives the same
            // report the screen shows.
            _latestReport = report;
            ReplaceItems(VendorRows, report.VendorRows);
            ReplaceItems(BucketSummaries, report.BucketSummaries);
            // Chart segments mirror the bucket summaries one to one, using each bucket's label and
            // total balance.
            ReplaceItems(BucketChart, report.BucketSummaries.Select(x => new ChartSegmentItem { Label = x.BucketLabel, Value = x.TotalBalance }));
            // If the service call throws, this line is never reached and the collections and KPIs
            // keep the previous report's values.
            await AnimateKpisAsync(report.Summary).ConfigureAwait(true);
            // The message shows StartDate and EndDate as entered, not in the order BuildFilter may
            // have swapped them into.
            StatusMessage = $"AP Aging generated for {StartDate:yyyy-MM-dd} to {EndDate:yyyy-MM-dd}.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to generate AP Aging: " + ex.Message;
        }
    }

    /// <summary>
    /// Counts each KPI up over 22 frames of 16 ms each, about 350 ms plus render time. A 1,000
    /// outstanding total shows 500 at frame 11 and exactly 1,000 at frame 22, because 22/22 is 1.
    /// Frames read _kpiTargets rather than the summary, so a refresh started mid-count also changes
    /// what an earlier loop still writes.
    /// </summary>
    private async Task AnimateKpisAsync(APAgingSummary summary)
    {
        _kpiTargets["outstanding"] = summary.TotalOutstandingAp;
        _kpiTargets["overdue"] = summary.TotalOverdue;
        _kpiTargets["over90"] = summary.BillsOver90Days;
        _kpiTargets["avgdays"] = summary.AverageDaysOutstanding;
        // The largest-vendor text is set once, not counted up.
        LargestVendorDisplay = summary.LargestVendorBalance;

        for (var frame = 1; frame <= 22; frame++)
        {
            var progress = (decimal)frame / 22m;
            TotalOutstandingDisplay = FormatCurrency(_kpiTargets["outstanding"] * progress);
            TotalOverdueDisplay = FormatCurrency(_kpiTargets["overdue"] * progress);
            BillsOver90Display = FormatCurrency(_kpiTargets["over90"] * progress);
            AvgDaysDisplay = (_kpiTargets["avgdays"] * progress).ToString("N2");
            await Task.Delay(16).ConfigureAwait(true);
        }
    }

    private async Task OpenDetailAsync(object? parameter)
    {
        // A null or non-string command parameter widens the scope to "All".
        var scope = parameter as string ?? "All";
        var filter = BuildFilter();
        // Details and payments are fetched one after the other with the same filter and scope;
        // there is no try/catch here, so failures do not reach StatusMessage.
        var details = await _service.GetDetailRowsAsync(_companyId, filter, scope).ConfigureAwait(true);
        var payments = await _service.GetPaymentHistoryAsync(_companyId, filter, scope).ConfigureAwait(true);
        // Checked after both fetches, so they run even when no report exists yet.
        if (_latestReport is null) return;
        // The close callback clears the same property as CloseDetailCommand, so either path hides
        // the overlay.
        DetailOverlayViewModel = new APAgingDetailViewModel(_companyName, StartDate, EndDate, _latestReport, details, payments, _exportService, () => DetailOverlayViewModel = null);
    }

    /// <summary>
    /// Drops time parts and orders the range, so a start on the 15th and an end on the 3rd becomes
    /// the 3rd to the 15th. A blank selection becomes "All".
    /// </summary>
    private APAgingFilter BuildFilter()
    {
        var startDate = StartDate.Date;
        var endDate = EndDate.Date;
        if (endDate < startDate) (startDate, endDate) = (endDate, startDate);
        return new APAgingFilter
        {
            StartDate = startDate,
            EndDate = endDate,
            Vendor = string.IsNullOrWhiteSpace(SelectedVendor) ? "All" : SelectedVendor,
            Category = string.IsNullOrWhiteSpace(SelectedCategory) ? "All" : SelectedCategory,
            Store = string.IsNullOrWhiteSpace(SelectedStore) ? "All" : SelectedStore,
            Status = string.IsNullOrWhiteSpace(SelectedStatus) ? "All" : SelectedStatus
        };
    }

    /// <summary>
    /// Formats with two decimals and the currency symbol and group separators of _culture.
    /// </summary>
    private string FormatCurrency(decimal value) => string.Format(_culture, "{0:C2}", value);

    /// <summary>
    /// Clears and re-adds every item instead of diffing, so bound views see a reset followed by one
    /// add per item.
    /// </summary>
    private static void ReplaceItems<T>(ObservableCollection<T> target, IEnumerable<T> source)
    {
        target.Clear();
        foreach (var item in source) target.Add(item);
    }
}
