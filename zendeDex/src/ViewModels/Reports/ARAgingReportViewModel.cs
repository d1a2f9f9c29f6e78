/*
 * Drives the accounts-receivable aging report screen. It loads customer, category, store and
 * status options from ARAggregationService on construction and then runs a first report. Each
 * refresh fills the customer rows, bucket rows and chart segments, and writes the summed bucket
 * balance into StatusMessage. Filter properties only store the user's choices until
 * ApplyFiltersCommand calls RefreshAsync through BuildFilter. The last aging data is cached for
 * the detail overlay, which fetches fresh data when nothing is cached.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using zendeDex.Services.AR;
using zendeDex.Ui;
using zendeDex.ViewModels.AR;
using zendeDex.ViewModels.Expenses;
using zendeDex.ViewModels.Income;

namespace zendeDex.ViewModels.Reports;

public sealed class ARAgingReportViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly string _companyName;
    private readonly ARAggregationService _service;
    private readonly ARExportService _exportService;
    private readonly Action _backToCenter;
    /// <summary>
    /// Used to format the total outstanding amount in the status message.
    /// </summary>
    private readonly CultureInfo _culture = AppFormatCulture.Number;
    private DateTime _startDate = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateTime _endDate = DateTime.Today;
    private string _selectedCustomer = "All";
    private string _selectedCategory = "All";
    private string _selectedStore = "All";
    private string _selectedStatus = "All";
    private string _statusMessage = "Loading AR Aging report...";
    private object? _detailOverlayViewModel;
    /// <summary>
    /// Null until a refresh succeeds; OpenDetailAsync then loads aging data itself instead of
    /// skipping the overlay.
    /// </summary>
    private ARAgingData? _latestAging;

    public ARAgingReportViewModel(Guid companyId, string companyName, ARAggregationService service, ARExportService exportService, Action backToCenter, DateTime? initialStart = null, DateTime? initialEnd = null, string? initialStore = null)
    {
        _companyId = companyId;
        _companyName = companyName;
        _service = service;
        _exportService = exportService;
        _backToCenter = backToCenter;

        // Initial dates keep only their date part; a reversed range is swapped in BuildFilter.
        if (initialStart.HasValue) _startDate = initialStart.Value.Date;
        if (initialEnd.HasValue) _endDate = initialEnd.Value.Date;
        // A blank store keeps "All"; an unlisted one is replaced once the options load.
        if (!string.IsNullOrWhiteSpace(initialStore)) _selectedStore = initialStore;

        Customers = new ObservableCollection<string> { "All" };
        Categories = new ObservableCollection<string> { "All" };
        Stores = new ObservableCollection<string> { "All" };
        Statuses = new ObservableCollection<string> { "All", "Unpaid", "PartiallyPaid", "Overdue" };
        CustomerRows = new ObservableCollection<ARAgingCustomerRow>();
        BucketRows = new ObservableCollection<ARAgingBucketSummary>();
        BucketChart = new ObservableCollection<ChartSegmentItem>();

        BackCommand = new RelayCommand(_backToCenter);
        ApplyFiltersCommand = new AsyncRelayCommand(RefreshAsync);
        OpenDetailCommand = new AsyncRelayCommand<object?>(OpenDetailAsync);
        CloseDetailCommand = new RelayCommand(() => DetailOverlayViewModel = null);

        // The constructor returns before data loads; InitializeAsync reports its own failures
        // through StatusMessage.
        _ = InitializeAsync();
    }

    public ObservableCollection<string> Customers { get; }
    public ObservableCollection<string> Categories { get; }
    public ObservableCollection<string> Stores { get; }
    public ObservableCollection<string> Statuses { get; }
    public ObservableCollection<ARAgingCustomerRow> CustomerRows { get; }
    public ObservableCollection<ARAgingBucketSummary> BucketRows { get; }
    public ObservableCollection<ChartSegmentItem> BucketChart { get; }

    public DateTime StartDate { get => _startDate; set => SetProperty(ref _startDate, value); }
    public DateTime EndDate { get => _endDate; set => SetProperty(ref _endDate, value); }
    public string SelectedCustomer { get => _selectedCustomer; set => SetProperty(ref _selectedCustomer, value); }
    public string SelectedCategory { get => _selectedCategory; set => SetProperty(ref _selectedCategory, value); }
    public string SelectedStore { get => _selectedStore; set => SetProperty(ref _selectedStore, value); }
    public string SelectedStatus { get => _selectedStatus; set => SetProperty(ref _selectedStatus, value); }
    public string StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }
    public object? DetailOverlayViewModel
    {
        get => _detailOverlayViewModel;
        private set
        {
            // Raises HasDetailOverlay only when the overlay reference actually changes.
            if (!SetProperty(ref _detailOverlayViewModel, value)) return;
            OnPropertyChanged(nameof(HasDetailOverlay));
        }
    }
    public bool HasDetailOverlay => DetailOverlayViewModel is not null;

    public ICommand BackCommand { get; }
    public ICommand ApplyFiltersCommand { get; }
    public ICommand OpenDetailCommand { get; }
    public ICommand CloseDetailCommand { get; }

    private async Task InitializeAsync()
    {
        try
        {
            var options = await _service.GetFilterOptionsAsync(_companyId).ConfigureAwait(true);
            ReplaceItems(Customers, options.Customers);
            ReplaceItems(Categories, options.Categories);
            ReplaceItems(Stores, options.Stores);
            ReplaceItems(Statuses, options.Statuses);
            // A preselected store missing from the loaded list falls back to the first option, or
            // to "All" if there is none.
            if (!Stores.Contains(SelectedStore)) SelectedStore = Stores.FirstOrDefault() ?? "All";
            // Runs only after the options load; a failure there skips the first report.
            await RefreshAsync().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to generate AR Aging: " + ex.Message;
        }
    }

    private async Task RefreshAsync()
    {
        try
        {
            StatusMessage = "Generating AR Aging report...";
            var aging = await _service.GetAgingDataAsync(_companyId, BuildFilter()).ConfigureAwait(true);
            // Cached before the collections change, so the detail overlay uses the rows the screen
            // shows.
            _latestAging = aging;
            ReplaceItems(CustomerRows, aging.CustomerRows);
            ReplaceItems(BucketRows, aging.Buckets);
            ReplaceItems(BucketChart, aging.Buckets.Select(x => new ChartSegmentItem { Label = x.BucketLabel, Value = x.TotalBalance }));
            // The total is the sum of the bucket balances, so buckets of 200 and 300 give 500
            // formatted with _culture.
            var totalOutstanding = aging.Buckets.Sum(x => x.TotalBalance);
            StatusMessage = "AR Aging generated. Total outstanding: " + totalOutstanding.ToString("C2", _culture);
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to generate AR Aging: " + ex.Message;
        }
    }

    private async Task OpenDetailAsync(object? parameter)
    {
        // A null or non-string parameter widens the scope to "All".
        var scope = parameter as string ?? "All";
        var filter = BuildFilter();
        // Both fetches run in sequence without a try/catch, so their failures do not reach
        // StatusMessage.
        var details = await _service.GetDetailRowsAsync(_companyId, filter, scope).ConfigureAwait(true);
        var payments = await _service.GetPaymentHistoryAsync(_companyId, filter, scope).ConfigureAwait(true);

        // Falls back to a fresh query with the same filter when no refresh has succeeded; this
        // result is not stored in _latestAging.
        var aging = _latestAging ?? await _service.GetAgingDataAsync(_companyId, filter).ConfigureAwait(true);
        // Passes the customer rows and a callback that clears the overlay, the same effect as
        // CloseDetailCommand.
        DetailOverlayViewModel = new ARDetailViewModel(_companyName, StartDate, EndDate, details, payments, aging.CustomerRows, _exportService, () => DetailOverlayViewModel = null);
    }

    private ARFilter BuildFilter()
    {
        var startDate = StartDate.Date;
        var endDate = EndDate.Date;
        // Swaps a reversed range, so an end on the 3rd and a start on the 15th becomes the 3rd to
        // the 15th; blank selections below become "All".
        if (endDate < startDate) (startDate, endDate) = (endDate, startDate);

        return new ARFilter
        {
            StartDate = startDate,
            EndDate = endDate,
            Customer = string.IsNullOrWhiteSpace(SelectedCustomer) ? "All" : SelectedCustomer,
            Category = string.IsNullOrWhiteSpace(SelectedCategory) ? "All" : SelectedCategory,
            Store = string.IsNullOrWhiteSpace(SelectedStore) ? "All" : SelectedStore,
            Status = string.IsNullOrWhiteSpace(SelectedStatus) ? "All" : SelectedStatus
        };
    }

    /// <summary>
    /// Clears and re-adds every item, so bound views see a reset followed by individual adds.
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
