/*
 * Drives the cashflow statement screen. The constructor starts InitializeAsync without awaiting
 * it; that loads the store and category options, keeps the chosen store only if it is among them,
 * then runs the first refresh. A refresh builds a filter from the current properties and fetches
 * the statement and the daily timeline. It then fills the section list and both charts and
 * animates the KPI texts, and it caches the statement and filter. Changing a filter property alone
 * fetches nothing; only the apply or preset commands refresh. Opening a detail reuses the cached
 * filter and shows a CashflowDetailViewModel as an overlay, which either close path clears.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using zendeDex.Services.Reports;
using zendeDex.ViewModels.Expenses;
using zendeDex.ViewModels.Income;

namespace zendeDex.ViewModels.Reports;

public sealed class CashflowStatementViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly string _companyName;
    private readonly CashflowAggregationService _service;
    private readonly CashflowExportService _exportService;
    private readonly Action _backToCenter;
    /// <summary>
    /// Used both for the currency text and for the "MMM dd" chart labels.
    /// </summary>
    private readonly CultureInfo _culture = zendeDex.Ui.AppFormatCulture.Number;
    /// <summary>
    /// Holds the latest summary targets for the KPI animation; each refresh overwrites all five
    /// keys.
    /// </summary>
    private readonly Dictionary<string, decimal> _kpiTargets = new();
    private CashflowDatePreset _selectedDatePreset;
    /// <summary>
    /// The default range, the first of the current month through today, matches what the ThisMonth
    /// preset sets.
    /// </summary>
    private DateTime _startDate = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateTime _endDate = DateTime.Today;
    private string _selectedStore = "All";
    private string _selectedCategory = "All";
    private bool _includeUnpaidBills;
    private string _statusMessage = "Loading cashflow statement...";
    private object? _detailOverlayViewModel;

    private string _netOperatingDisplay = "$0.00";
    private string _netInvestingDisplay = "$0.00";
    private string _netFinancingDisplay = "$0.00";
    private string _totalNetCashflowDisplay = "$0.00";
    private string _endingCashBalanceDisplay = "$0.00";
    private CashflowStatementData? _latestStatement;
    private CashflowFilter? _latestFilter;

    public CashflowStatementViewModel(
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
        // .Date drops any time of day, so filters always span whole days.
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

        DatePresets = Enum.GetValues<CashflowDatePreset>();
        // The lists start with "All" only so the selection has a match before the options load.
        // ReplaceItems later clears them, so "All" stays only if the service returns it.
        Stores = new ObservableCollection<string> { "All" };
        Categories = new ObservableCollection<string> { "All" };
        Sections = new ObservableCollection<CashflowSection>();
        ActivityMix = new ObservableCollection<ChartSegmentItem>();
        BalanceTrend = new ObservableCollection<LineChartPointItem>();

        BackCommand = new RelayCommand(() => _backToCenter());
        ApplyFiltersCommand = new AsyncRelayCommand(RefreshAsync);
        DatePresetChangedCommand = new AsyncRelayCommand(ApplyDatePresetAndRefreshAsync);
        OpenDetailCommand = new AsyncRelayCommand<object?>(OpenDetailAsync);
        CloseDetailCommand = new RelayCommand(() => DetailOverlayViewModel = null);

        // The task is discarded; InitializeAsync catches its own errors and reports them through
        // StatusMessage.
        _ = InitializeAsync();
    }

    public IReadOnlyList<CashflowDatePreset> DatePresets { get; }

    public ObservableCollection<string> Stores { get; }

    public ObservableCollection<string> Categories { get; }

    public ObservableCollection<CashflowSection> Sections { get; }

    public ObservableCollection<ChartSegmentItem> ActivityMix { get; }

    public ObservableCollection<LineChartPointItem> BalanceTrend { get; }

    public CashflowDatePreset SelectedDatePreset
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

    public string SelectedCategory
    {
        get => _selectedCategory;
        set => SetProperty(ref _selectedCategory, value);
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

    public string NetOperatingDisplay
    {
        get => _netOperatingDisplay;
        private set => SetProperty(ref _netOperatingDisplay, value);
    }

    public string NetInvestingDisplay
    {
        get => _netInvestingDisplay;
        private set => SetProperty(ref _netInvestingDisplay, value);
    }

    public string NetFinancingDisplay
    {
        get => _netFinancingDisplay;
        private set => SetProperty(ref _netFinancingDisplay, value);
    }

    public string TotalNetCashflowDisplay
    {
        get => _totalNetCashflowDisplay;
        private set => SetProperty(ref _totalNetCashflowDisplay, value);
    }

    public string EndingCashBalanceDisplay
    {
        get => _endingCashBalanceDisplay;
        private set => SetProperty(ref _endingCashBalanceDisplay, value);
    }

    public object? DetailOverlayViewModel
    {
        get => _detailOverlayViewModel;
        private set
        {
            // SetProperty reports whether the value changed, so HasDetailOverlay is only
            // re-announced on a real change.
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
            var options = await _service.GetFilterOptionsAsync(_companyId);
            ReplaceItems(Stores, options.Stores);
            ReplaceItems(Categories, options.Categories);
            // If the store passed in at construction, for example "North", is not among the loaded
            // options, the first option is used instead; an empty list falls back to "All".
            if (!Stores.Contains(SelectedStore))
            {
                SelectedStore = Stores.FirstOrDefault() ?? "All";
            }

            await RefreshAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to generate cashflow statement: " + ex.Message;
        }
    }

    private async Task ApplyDatePresetAndRefreshAsync()
    {
        var today = DateTime.Today;
        switch (SelectedDatePreset)
        {
            case CashflowDatePreset.ThisMonth:
                StartDate = new DateTime(today.Year, today.Month, 1);
                EndDate = today;
                break;
            case CashflowDatePreset.ThisQuarter:
                // Integer division maps a month to the first month of its quarter: August (8)
                // gives (7/3)*3+1 = 7, July; March gives (2/3)*3+1 = 1, January.
                var quarterStartMonth = (((today.Month - 1) / 3) * 3) + 1;
                StartDate = new DateTime(today.Year, quarterStartMonth, 1);
                EndDate = today;
                break;
            case CashflowDatePreset.ThisYear:
                StartDate = new DateTime(today.Year, 1, 1);
                EndDate = today;
                break;
            // Custom keeps whatever dates the user entered but still refreshes.
            case CashflowDatePreset.Custom:
                break;
        }

        await RefreshAsync();
    }

    private async Task RefreshAsync()
    {
        try
        {
            StatusMessage = "Generating cashflow statement...";
            var filter = BuildFilter();
            var statement = await _service.GetStatementAsync(_companyId, filter);
            // The statement and the timeline are fetched one after the other with the same filter.
            var timeline = await _service.GetTimelineAsync(_companyId, filter);

            // The statement is cached with its filter so the detail overlay and the PDF export can
            // reuse it without fetching again.
            _latestStatement = statement;
            _latestFilter = filter;
            ReplaceItems(Sections, statement.Sections);
            // The pie shows the three activity nets from the summary, which can be negative.
            ReplaceItems(
                ActivityMix,
                new[]
                {
                    new ChartSegmentItem { Label = "Operating", Value = statement.Summary.NetOperatingCashflow },
                    new ChartSegmentItem { Label = "Investing", Value = statement.Summary.NetInvestingCashflow },
                    new ChartSegmentItem { Label = "Financing", Value = statement.Summary.NetFinancingCashflow }
                });
            // One point per daily period, labelled like "Mar 05" in the app culture and valued at
            // that day's running balance.
            ReplaceItems(
                BalanceTrend,
                timeline.Daily.Select(x => new LineChartPointItem
                {
                    Label = x.PeriodStart.ToString("MMM dd", _culture),
                    Value = x.RunningBalance
                }));

            // The animation is awaited, so the success message appears only after its 22 frames,
            // each at least 16 ms.
            await AnimateKpisAsync(statement.Summary);
            StatusMessage = $"Cashflow statement generated for {StartDate:yyyy-MM-dd} to {EndDate:yyyy-MM-dd}.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to generate cashflow statement: " + ex.Message;
        }
    }

    /// <summary>
    /// Each display ramps linearly from target/22 up to exactly the target at step 22. For an
    /// operating net of 1100 that is 50 at step 1, 550 at step 11 and 1100 at step 22. Targets are
    /// re-read from the shared dictionary on every step, so a refresh that starts mid-animation
    /// also steers an earlier loop still running toward the new values.
    /// </summary>
    private async Task AnimateKpisAsync(CashflowSummary summary)
    {
        _kpiTargets["operating"] = summary.NetOperatingCashflow;
        _kpiTargets["investing"] = summary.NetInvestingCashflow;
        _kpiTargets["financing"] = summary.NetFinancingCashflow;
        _kpiTargets["total"] = summary.TotalNetCashflow;
        _kpiTargets["ending"] = summary.EndingCashBalance;

        const int steps = 22;
        for (var step = 1; step <= steps; step++)
        {
            var factor = step / (decimal)steps;
            NetOperatingDisplay = FormatCurrency(_kpiTargets["operating"] * factor);
            NetInvestingDisplay = FormatCurrency(_kpiTargets["investing"] * factor);
            NetFinancingDisplay = FormatCurrency(_kpiTargets["financing"] * factor);
            TotalNetCashflowDisplay = FormatCurrency(_kpiTargets["total"] * factor);
            EndingCashBalanceDisplay = FormatCurrency(_kpiTargets["ending"] * factor);
            await Task.Delay(16);
        }
    }

    private async Task OpenDetailAsync(object? parameter)
    {
        // A non-string parameter, or none at all, becomes the "All" scope.
        var scope = parameter as string ?? "All";
        // The cached filter keeps the detail consistent with the statement on screen, even if the
        // filter controls changed since. Before any refresh has finished, a fresh filter is built
        // instead.
        var filter = _latestFilter ?? BuildFilter();
        var detailRows = await _service.GetDetailRowsAsync(_companyId, filter, scope);

        // The rows are fetched before this check, so with no cached statement they are discarded
        // and no overlay opens.
        if (_latestStatement is null)
        {
            return;
        }

        DetailOverlayViewModel = new CashflowDetailViewModel(
            _companyName,
            filter.StartDate,
            filter.EndDate,
            _latestStatement,
            detailRows,
            _exportService,
            () => DetailOverlayViewModel = null);
    }

    /// <summary>
    /// Reversed dates are swapped only in the filter: start Mar 10 and end Mar 1 give Mar 1 to Mar
    /// 10. StartDate and EndDate keep their values, so the status message still shows them
    /// unswapped.
    /// </summary>
    private CashflowFilter BuildFilter()
    {
        var start = StartDate.Date;
        var end = EndDate.Date;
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
            IncludeUnpaidBills = IncludeUnpaidBills
        };
    }

    private string FormatCurrency(decimal value)
    {
        // The currency symbol and separators come from the app culture, whereas the initial
        // "$0.00" texts are fixed literals.
        return string.Format(_culture, "{0:C2}", value);
    }

    /// <summary>
    /// The collection instance is kept so bindings stay attached. Clear raises a single Reset, then
    /// every item raises its own Add notification.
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
