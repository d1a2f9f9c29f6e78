/*
 * Loads a company's cashflow timeline and turns it into chart series, a cash-in/out summary and
 * timeline rows for a report screen, using filters for date range, store, category and vendor. The
 * constructor creates the collections and commands, then starts InitializeAsync without awaiting
 * it. InitializeAsync fills the filter lists and then calls RefreshAsync, which
 * ApplyFiltersCommand also runs. RefreshAsync saves the latest statement in _latestStatement, and
 * OpenDetailAsync needs that statement before it can open the detail overlay. Failures while
 * loading or refreshing are reported through StatusMessage instead of being thrown.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Services.Reports;
using zendeDex.ViewModels.Expenses;
using zendeDex.ViewModels.Income;

namespace zendeDex.ViewModels.Reports;

public sealed class CashflowTimelineViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly string _companyName;
    private readonly CashflowAggregationService _service;
    private readonly CashflowExportService _exportService;
    private readonly Action _backToCenter;
    /// <summary>
    /// Culture used to format the month names in the chart labels.
    /// </summary>
    private readonly global::System.Globalization.CultureInfo _culture = zendeDex.Ui.AppFormatCulture.Number;

    /// <summary>
    /// The default window runs from three months ago to today; the constructor may replace either
    /// end with only the date part of the value it is given.
    /// </summary>
    private DateTime _startDate = DateTime.Today.AddMonths(-3);
    private DateTime _endDate = DateTime.Today;
    private string _selectedStore = "All";
    private string _selectedCategory = "All";
    private string _selectedVendor = "All";
    private string _statusMessage = "Loading cashflow timeline...";
    private object? _detailOverlayViewModel;
    /// <summary>
    /// Set only after a refresh fetches both the statement and the timeline, so a failed timeline
    /// fetch keeps the previous statement; OpenDetailAsync does nothing while this is null.
    /// </summary>
    private CashflowStatementData? _latestStatement;

    public CashflowTimelineViewModel(
        Guid companyId,
        string companyName,
        CashflowAggregationService service,
        CashflowExportService exportService,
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
        if (initialStart.HasValue)
        {
            _startDate = initialStart.Value.Date;
        }
        if (initialEnd.HasValue)
        {
            _endDate = initialEnd.Value.Date;
        }
        if (!string.IsNullOrWhiteSpace(initialStore))
        {
            _selectedStore = initialStore;
        }

        // Each list starts with "All" so the default selection is present before the options
        // arrive; ReplaceItems later clears the list, so "All" stays only if the service returns
        // it.
        Stores = new ObservableCollection<string> { "All" };
        Categories = new ObservableCollection<string> { "All" };
        Vendors = new ObservableCollection<string> { "All" };
        DailyCashflow = new ObservableCollection<LineChartPointItem>();
        WeeklyCashflow = new ObservableCollection<ChartSegmentItem>();
        MonthlyCashflow = new ObservableCollection<ChartSegmentItem>();
        CashInVsOut = new ObservableCollection<ChartSegmentItem>();
        RunningBalance = new ObservableCollection<LineChartPointItem>();
        TimelineRows = new ObservableCollection<CashflowTimelinePoint>();

        BackCommand = new RelayCommand(() => _backToCenter());
        ApplyFiltersCommand = new AsyncRelayCommand(RefreshAsync);
        OpenDetailCommand = new AsyncRelayCommand<object?>(OpenDetailAsync);
        CloseDetailCommand = new RelayCommand(() => DetailOverlayViewModel = null);

        // Runs without being awaited, so the constructor returns before any data loads;
        // InitializeAsync catches its own exceptions.
        _ = InitializeAsync();
    }

    public ObservableCollection<string> Stores { get; }
    public ObservableCollection<string> Categories { get; }
    public ObservableCollection<string> Vendors { get; }
    public ObservableCollection<LineChartPointItem> DailyCashflow { get; }
    public ObservableCollection<ChartSegmentItem> WeeklyCashflow { get; }
    public ObservableCollection<ChartSegmentItem> MonthlyCashflow { get; }
    public ObservableCollection<ChartSegmentItem> CashInVsOut { get; }
    public ObservableCollection<LineChartPointItem> RunningBalance { get; }
    public ObservableCollection<CashflowTimelinePoint> TimelineRows { get; }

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

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public object? DetailOverlayViewModel
    {
        get => _detailOverlayViewModel;
        private set
        {
            // SetProperty returns false when the value is unchanged, so HasDetailOverlay, which is
            // derived from this property, is only notified on a real change.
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
    public ICommand OpenDetailCommand { get; }
    public ICommand CloseDetailCommand { get; }

    private async Task InitializeAsync()
    {
        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the bound collections below
            // are changed on the same context that started the load.
            var options = await _service.GetFilterOptionsAsync(_companyId).ConfigureAwait(true);
            ReplaceItems(Stores, options.Stores);
            ReplaceItems(Categories, options.Categories);
            ReplaceItems(Vendors, options.Vendors);

            // A store passed to the constructor that the service does not list is replaced by the
            // first listed store, or by "All" when the list is empty.
            if (!Stores.Contains(SelectedStore))
            {
                SelectedStore = Stores.FirstOrDefault() ?? "All";
            }

            await RefreshAsync().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to generate cashflow timeline: {ex.Message}";
        }
    }

    private async Task RefreshAsync()
    {
        try
        {
            StatusMessage = "Generating cashflow timeline...";
            var filter = BuildFilter();
            // The statement and the timeline are fetched one after the other with the same filter.
            var statement = await _service.GetStatementAsync(_companyId, filter).ConfigureAwait(true);
            var timeline = await _service.GetTimelineAsync(_companyId, filter).ConfigureAwait(true);
            _latestStatement = statement;

            ReplaceItems(DailyCashflow, timeline.Daily.Select(x => new LineChartPointItem
            {
                Label = x.PeriodStart.ToString("MMM dd", _culture),
                Value = x.NetCash
            }));

            ReplaceItems(WeeklyCashflow, timeline.Weekly.Select(x => new ChartSegmentItem
            {
                Label = x.PeriodLabel,
                Value = x.NetCash
            }));

            ReplaceItems(MonthlyCashflow, timeline.Monthly.Select(x => new ChartSegmentItem
            {
                Label = x.PeriodStart.ToString("MMM yyyy", _culture),
                Value = x.NetCash
            }));

            // Uses the same daily points as DailyCashflow, in the order the service returns them,
            // while TimelineRows below is explicitly sorted by PeriodStart.
            ReplaceItems(RunningBalance, timeline.Daily.Select(x => new LineChartPointItem
            {
                Label = x.PeriodStart.ToString("MMM dd", _culture),
                Value = x.RunningBalance
            }));

            // Bills paid count as cash out: a day with 500 in, 200 out and 100 in bills gives In
            // 500, Out 300 and Net 200.
            var cashIn = timeline.Daily.Sum(x => x.CashIn);
            var cashOut = timeline.Daily.Sum(x => x.CashOut + x.BillsPaid);
            ReplaceItems(CashInVsOut,
            [
                new ChartSegmentItem { Label = "Cash In", Value = cashIn },
                new ChartSegmentItem { Label = "Cash Out", Value = cashOut },
                new ChartSegmentItem { Label = "Net", Value = cashIn - cashOut }
            ]);

            ReplaceItems(TimelineRows, timeline.Daily.OrderBy(x => x.PeriodStart));
            // The message shows StartDate and EndDate as entered, not the swapped range that
            // BuildFilter may have used.
            StatusMessage = $"Cashflow timeline generated for {StartDate:yyyy-MM-dd} to {EndDate:yyyy-MM-dd}.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to generate cashflow timeline: {ex.Message}";
        }
    }

    private async Task OpenDetailAsync(object? parameter)
    {
        // A parameter that is not a string requests the "All" scope.
        var scope = parameter as string ?? "All";
        if (_latestStatement is null)
        {
            return;
        }

        var rows = await _service.GetDetailRowsAsync(_companyId, BuildFilter(), scope).ConfigureAwait(true);
        // The overlay's close callback clears the property in the same way CloseDetailCommand
        // does.
        DetailOverlayViewModel = new CashflowDetailViewModel(_companyName, StartDate, EndDate, _latestStatement, rows, _exportService, () => DetailOverlayViewModel = null);
    }

    private CashflowFilter BuildFilter()
    {
        var start = StartDate.Date;
        var end = EndDate.Date;
        // A reversed range is swapped only inside the filter, so start Mar 10 and end Mar 1 query
        // Mar 1 to Mar 10, while StartDate and EndDate keep their values.
        if (end < start)
        {
            (start, end) = (end, start);
        }

        return new CashflowFilter
        {
            StartDate = start,
            EndDate = end,
            Store = string.IsNullOrWhiteSpace(SelectedStore) ? "All" : SelectedStore,
            Category = string.IsNullOrWhiteSpace(SelectedCategory) ? "All" : SelectedCategory,
            Vendor = string.IsNullOrWhiteSpace(SelectedVendor) ? "All" : SelectedVendor
        };
    }

    private static void ReplaceItems<T>(ObservableCollection<T> target, IEnumerable<T> source)
    {
        // Clearing and then adding items one at a time raises one reset notification and then one
        // add notification for each item.
        target.Clear();
        foreach (var item in source)
        {
            target.Add(item);
        }
    }
}
