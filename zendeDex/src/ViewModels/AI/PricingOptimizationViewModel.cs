/*
 * Drives a pricing optimization screen. At construction it starts loading filter options from the
 * service and then pricing data for the current filter, which fills the recommendation, insight
 * and chart collections and animates the summary figures. Changing a filter does nothing until
 * ApplyFiltersCommand runs RefreshAsync again. Choosing a recommendation seeds the what-if price,
 * and RunWhatIfCommand gets a simulation from the service on the spot. The apply-price and detail
 * screens are shown by setting OverlayViewModel, and each overlay gets a callback that clears it;
 * applying a price also refreshes the data.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Services.AI;
using zendeDex.ViewModels.Income;

namespace zendeDex.ViewModels.AI;

public sealed class PricingOptimizationViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly string _companyName;
    private readonly PricingOptimizationService _service;
    private readonly PricingOptimizationExportService _exportService;
    private readonly Action _backToCenter;
    /// <summary>
    /// Captured once at construction and used for month labels and the N2/N0 price and score
    /// formatting.
    /// </summary>
    private readonly System.Globalization.CultureInfo _culture = System.Globalization.CultureInfo.CurrentCulture;

    /// <summary>
    /// Holds an ApplyPriceViewModel, a PricingDetailViewModel or null; HasOverlay tracks it.
    /// </summary>
    private object? _overlayViewModel;

    private PricingOptimizationData? _latestData;
    /// <summary>
    /// The default range is the three months ending today, fixed when the instance is created.
    /// </summary>
    private DateTime _startDate = DateTime.Today.AddMonths(-3);
    private DateTime _endDate = DateTime.Today;
    private string _selectedStore = "All";
    private string _selectedCategory = "All";
    private string _selectedCostLayerMode = "Average";
    private PricingRecommendation? _selectedRecommendation;
    private string _currentPriceDisplay = "0.00";
    private string _recommendedPriceDisplay = "0.00";
    private string _expectedMarginDisplay = "0.00%";
    private string _revenueImpactDisplay = "0.00%";
    private string _demandScoreDisplay = "0";
    private string _elasticityDisplay = "0";
    /// <summary>
    /// Shown until InitializeAsync or RefreshAsync replaces it with a count or an error.
    /// </summary>
    private string _statusMessage = "Loading AI pricing optimization...";
    private decimal _whatIfPrice;
    private int _whatIfHorizonMonths = 3;
    private string _whatIfRevenueDeltaDisplay = "0.00%";
    private string _whatIfMarginDisplay = "0.00%";
    private string _whatIfStockRiskDisplay = "0.00%";
    private string _whatIfScenarioNote = "Select a recommendation and run what-if.";

    public PricingOptimizationViewModel(
        Guid companyId,
        string companyName,
        PricingOptimizationService service,
        PricingOptimizationExportService exportService,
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

        // Optional starting values are cut to whole dates, and their order is not checked here
        // because BuildFilter swaps a reversed range.
        if (initialStart.HasValue)
        {
            _startDate = initialStart.Value.Date;
        }

        if (initialEnd.HasValue)
        {
            _endDate = initialEnd.Value.Date;
        }

        // A blank or whitespace store keeps "All"; InitializeAsync later falls back if the store
        // is not among the loaded options.
        if (!string.IsNullOrWhiteSpace(initialStore))
        {
            _selectedStore = initialStore;
        }

        // Placeholder lists give bound pickers values before the service answers, and
        // InitializeAsync replaces them wholesale.
        Stores = new ObservableCollection<string> { "All" };
        Categories = new ObservableCollection<string> { "All" };
        CostLayerModes = new ObservableCollection<string> { "Average", "Last", "FIFO" };

        Recommendations = new ObservableCollection<PricingRecommendation>();
        CategoryInsights = new ObservableCollection<PricingCategoryInsight>();
        StoreInsights = new ObservableCollection<PricingStoreInsight>();

        RevenueForecast = new ObservableCollection<LineChartPointItem>();
        RevenueComparison = new ObservableCollection<ChartSegmentItem>();
        MarginComparison = new ObservableCollection<ChartSegmentItem>();
        DemandCurve = new ObservableCollection<LineChartPointItem>();
        SeasonalityCurve = new ObservableCollection<LineChartPointItem>();

        BackCommand = new RelayCommand(() => _backToCenter());
        ApplyFiltersCommand = new AsyncRelayCommand(RefreshAsync);
        // These two take the clicked recommendation as the command parameter and ignore any other
        // parameter type.
        OpenApplyPriceCommand = new PricingAsyncRelayCommand<object>(OpenApplyPriceAsync);
        OpenDetailCommand = new PricingAsyncRelayCommand<object>(OpenDetailAsync);
        RunWhatIfCommand = new AsyncRelayCommand(RunWhatIfAsync);
        CloseOverlayCommand = new RelayCommand(() => OverlayViewModel = null);

        // Fire-and-forget: the constructor returns before any data arrives, and InitializeAsync
        // catches its own errors into StatusMessage.
        _ = InitializeAsync();
    }

    public ObservableCollection<string> Stores { get; }

    public ObservableCollection<string> Categories { get; }

    public ObservableCollection<string> CostLayerModes { get; }

    public ObservableCollection<PricingRecommendation> Recommendations { get; }

    public ObservableCollection<PricingCategoryInsight> CategoryInsights { get; }

    public ObservableCollection<PricingStoreInsight> StoreInsights { get; }

    public ObservableCollection<LineChartPointItem> RevenueForecast { get; }

    public ObservableCollection<ChartSegmentItem> RevenueComparison { get; }

    public ObservableCollection<ChartSegmentItem> MarginComparison { get; }

    public ObservableCollection<LineChartPointItem> DemandCurve { get; }

    public ObservableCollection<LineChartPointItem> SeasonalityCurve { get; }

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

    public string SelectedCostLayerMode
    {
        get => _selectedCostLayerMode;
        set => SetProperty(ref _selectedCostLayerMode, value);
    }

    public PricingRecommendation? SelectedRecommendation
    {
        get => _selectedRecommendation;
        set
        {
            // The side effects below run only when the selection actually changes.
            if (!SetProperty(ref _selectedRecommendation, value))
            {
                return;
            }

            // A new selection resets the what-if price to its recommended price, or to 0 when
            // cleared, but leaves earlier what-if results on screen.
            WhatIfPrice = value?.RecommendedPrice ?? 0m;
            // Both computed displays read SelectedRecommendation, so they need explicit change
            // notifications.
            OnPropertyChanged(nameof(SelectedRecommendationCostDisplay));
            OnPropertyChanged(nameof(SelectedRecommendationStockConstraintDisplay));
        }
    }

    public decimal WhatIfPrice
    {
        get => _whatIfPrice;
        set => SetProperty(ref _whatIfPrice, value);
    }

    public int WhatIfHorizonMonths
    {
        get => _whatIfHorizonMonths;
        set => SetProperty(ref _whatIfHorizonMonths, value);
    }

    public string WhatIfRevenueDeltaDisplay
    {
        get => _whatIfRevenueDeltaDisplay;
        private set => SetProperty(ref _whatIfRevenueDeltaDisplay, value);
    }

    public string WhatIfMarginDisplay
    {
        get => _whatIfMarginDisplay;
        private set => SetProperty(ref _whatIfMarginDisplay, value);
    }

    public string WhatIfStockRiskDisplay
    {
        get => _whatIfStockRiskDisplay;
        private set => SetProperty(ref _whatIfStockRiskDisplay, value);
    }

    public string WhatIfScenarioNote
    {
        get => _whatIfScenarioNote;
        private set => SetProperty(ref _whatIfScenarioNote, value);
    }

    /// <summary>
    /// Yields, for example, "Average cost 12.50 (3.20% delta)" for the selected row.
    /// </summary>
    public string SelectedRecommendationCostDisplay => SelectedRecommendation is null
        ? "-"
        : $"{SelectedRecommendation.CostLayerMode} cost {SelectedRecommendation.EffectiveUnitCost:N2} ({SelectedRecommendation.CostDeltaPercent:N2}% delta)";

    public string SelectedRecommendationStockConstraintDisplay => SelectedRecommendation is null
        ? "-"
        : $"Stock constraint adjustment {SelectedRecommendation.StockConstraintPercent:N2}%";

    public string CurrentPriceDisplay
    {
        get => _currentPriceDisplay;
        private set => SetProperty(ref _currentPriceDisplay, value);
    }

    public string RecommendedPriceDisplay
    {
        get => _recommendedPriceDisplay;
        private set => SetProperty(ref _recommendedPriceDisplay, value);
    }

    public string ExpectedMarginDisplay
    {
        get => _expectedMarginDisplay;
        private set => SetProperty(ref _expectedMarginDisplay, value);
    }

    public string RevenueImpactDisplay
    {
        get => _revenueImpactDisplay;
        private set => SetProperty(ref _revenueImpactDisplay, value);
    }

    public string DemandScoreDisplay
    {
        get => _demandScoreDisplay;
        private set => SetProperty(ref _demandScoreDisplay, value);
    }

    public string ElasticityDisplay
    {
        get => _elasticityDisplay;
        private set => SetProperty(ref _elasticityDisplay, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public object? OverlayViewModel
    {
        get => _overlayViewModel;
        private set
        {
            if (!SetProperty(ref _overlayViewModel, value))
            {
                return;
            }

            // HasOverlay is derived from this value, so it is notified here.
            OnPropertyChanged(nameof(HasOverlay));
        }
    }

    public bool HasOverlay => OverlayViewModel is not null;

    public ICommand BackCommand { get; }

    public ICommand ApplyFiltersCommand { get; }

    public ICommand OpenApplyPriceCommand { get; }

    public ICommand OpenDetailCommand { get; }

    public ICommand RunWhatIfCommand { get; }

    public ICommand CloseOverlayCommand { get; }

    private async Task InitializeAsync()
    {
        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the bound collections below
            // are updated from the same context that created them.
            var options = await _service.GetFilterOptionsAsync(_companyId).ConfigureAwait(true);
            ReplaceItems(Stores, options.Stores);
            ReplaceItems(Categories, options.Categories);
            ReplaceItems(CostLayerModes, options.CostLayerModes);

            // Only the store is checked against the loaded options; an unknown one becomes the
            // first option, or "All" if the list is empty. Category and cost mode are not checked.
            if (!Stores.Contains(SelectedStore))
            {
                SelectedStore = Stores.FirstOrDefault() ?? "All";
            }

            // RefreshAsync catches its own errors, so this catch only sees failures from loading
            // options.
            await RefreshAsync().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to load pricing optimization: {ex.Message}";
        }
    }

    private async Task RefreshAsync()
    {
        try
        {
            StatusMessage = "Analyzing demand, margin, seasonality, and inventory...";
            // The filter is rebuilt from the current properties on every refresh.
            var data = await _service.GetPricingDataAsync(_companyId, BuildFilter()).ConfigureAwait(true);

            _latestData = data;
            ReplaceItems(Recommendations, data.Recommendations);
            // Selecting the first row also resets WhatIfPrice; an empty result sets the selection
            // to null and the price to 0.
            SelectedRecommendation = Recommendations.FirstOrDefault();
            ReplaceItems(CategoryInsights, data.CategoryInsights);
            ReplaceItems(StoreInsights, data.StoreInsights);

            BuildCharts(data);
            // The animation is awaited, so the final status appears only after all 18 frames, at
            // least about 290 ms.
            await AnimateSummaryAsync(data.Summary).ConfigureAwait(true);

            StatusMessage = $"Updated {Recommendations.Count:N0} pricing recommendations.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to load pricing optimization: {ex.Message}";
        }
    }

    private Task OpenApplyPriceAsync(object? parameter)
    {
        if (parameter is not PricingRecommendation recommendation)
        {
            return Task.CompletedTask;
        }

        // The overlay gets the real store names, leaving out "All" in any letter case. Its apply
        // callback closes the overlay and reloads the data, and its cancel callback only closes
        // it.
        OverlayViewModel = new ApplyPriceViewModel(
            _companyId,
            _companyName,
            recommendation,
            Stores.Where(x => !string.Equals(x, "All", StringComparison.OrdinalIgnoreCase)).ToList(),
            _service,
            async () =>
            {
                OverlayViewModel = null;
                await RefreshAsync().ConfigureAwait(true);
            },
            () => OverlayViewModel = null);

        // Runs synchronously and returns a finished task to fit the async command signature.
        return Task.CompletedTask;
    }

    private async Task OpenDetailAsync(object? parameter)
    {
        if (parameter is not PricingRecommendation row)
        {
            return;
        }

        try
        {
            // History is fetched before the overlay opens. On failure any current overlay stays
            // and only the status changes.
            var history = await _service.GetDetailHistoryAsync(_companyId, row).ConfigureAwait(true);
            OverlayViewModel = new PricingDetailViewModel(
                _companyName,
                row,
                history,
                _exportService,
                () => OverlayViewModel = null);
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to load pricing detail: {ex.Message}";
        }
    }

    private void BuildCharts(PricingOptimizationData data)
    {
        // Labels are month abbreviations in the captured culture, so periods a year apart get the
        // same label.
        ReplaceItems(RevenueForecast, data.Forecast.Select(x => new LineChartPointItem
        {
            Label = x.Period.ToString("MMM", _culture),
            Value = x.RevenueAfter
        }));

        // Totals over every forecast period; an empty forecast gives 0 for both bars.
        ReplaceItems(RevenueComparison,
        [
            new ChartSegmentItem { Label = "Before", Value = data.Forecast.Sum(x => x.RevenueBefore) },
            new ChartSegmentItem { Label = "After", Value = data.Forecast.Sum(x => x.RevenueAfter) }
        ]);

        ReplaceItems(MarginComparison,
        [
            new ChartSegmentItem { Label = "Before", Value = data.Forecast.Count == 0 ? 0m : data.Forecast.Average(x => x.MarginBeforePercent) },
            new ChartSegmentItem { Label = "After", Value = data.Forecast.Count == 0 ? 0m : data.Forecast.Average(x => x.MarginAfterPercent) }
        ]);

        ReplaceItems(DemandCurve, data.Forecast.Select(x => new LineChartPointItem
        {
            Label = x.Period.ToString("MMM", _culture),
            Value = x.DemandCurveValue
        }));

        ReplaceItems(SeasonalityCurve, data.Forecast.Select(x => new LineChartPointItem
        {
            Label = x.Period.ToString("MMM", _culture),
            Value = x.SeasonalityCurveValue
        }));
    }

    private async Task AnimateSummaryAsync(PricingSummary summary)
    {
        // Counts each figure up from 1/18 to the full value over 18 frames. For a current price of
        // 36.00, frame 9 shows 18.00 and frame 18 shows exactly 36.00.
        for (var frame = 1; frame <= 18; frame++)
        {
            var progress = frame / 18m;
            CurrentPriceDisplay = (summary.CurrentPrice * progress).ToString("N2", _culture);
            RecommendedPriceDisplay = (summary.RecommendedPrice * progress).ToString("N2", _culture);
            ExpectedMarginDisplay = $"{(summary.ExpectedMarginPercent * progress):N2}%";
            RevenueImpactDisplay = $"{(summary.ExpectedRevenueImpactPercent * progress):N2}%";
            // Scores are rounded to whole numbers with Math.Round's default to-even rule at each
            // frame, so 2.5 shows as 2.
            DemandScoreDisplay = Math.Round(summary.DemandScore * progress, 0).ToString("N0", _culture);
            ElasticityDisplay = Math.Round(summary.ElasticityScore * progress, 0).ToString("N0", _culture);
            // A delay of about 16 ms per frame paces the count-up at roughly screen refresh rate
            // and resumes on the captured context.
            await Task.Delay(16).ConfigureAwait(true);
        }
    }

    private PricingFilter BuildFilter()
    {
        var start = StartDate.Date;
        var end = EndDate.Date;
        // A reversed range is swapped rather than rejected. For example, a start after the end
        // sends the later date as EndDate.
        if (end < start)
        {
            (start, end) = (end, start);
        }

        // Blank selections fall back to the same defaults the fields start with.
        return new PricingFilter
        {
            StartDate = start,
            EndDate = end,
            Store = string.IsNullOrWhiteSpace(SelectedStore) ? "All" : SelectedStore,
            Category = string.IsNullOrWhiteSpace(SelectedCategory) ? "All" : SelectedCategory,
            CostLayerMode = string.IsNullOrWhiteSpace(SelectedCostLayerMode) ? "Average" : SelectedCostLayerMode
        };
    }

    /// <summary>
    /// Despite its name, this runs synchronously; it returns a Task only to match
    /// AsyncRelayCommand.
    /// </summary>
    private Task RunWhatIfAsync()
    {
        if (SelectedRecommendation is null)
        {
            WhatIfScenarioNote = "Select a recommendation first.";
            return Task.CompletedTask;
        }

        var result = _service.SimulateWhatIf(
            SelectedRecommendation,
            WhatIfPrice,
            WhatIfHorizonMonths);

        WhatIfRevenueDeltaDisplay = $"{result.RevenueDeltaPercent:N2}%";
        WhatIfMarginDisplay = $"{result.MarginPercent:N2}%";
        WhatIfStockRiskDisplay = $"{result.StockoutRiskPercent:N2}%";
        // For example, a 3-month horizon appends "Expected revenue (3m): " and the value formatted
        // N2 to the service's note.
        WhatIfScenarioNote = $"{result.ScenarioNote} Expected revenue ({WhatIfHorizonMonths}m): {result.ExpectedMonthlyRevenue:N2}";

        return Task.CompletedTask;
    }

    /// <summary>
    /// Clearing and then adding one item at a time raises a reset and then one add notification per
    /// item, so bound lists redraw progressively.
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
/// An ICommand that passes its parameter to an async handler and reports itself unavailable while a
/// previous run is still in progress.
/// </summary>
internal sealed class PricingAsyncRelayCommand<T> : ICommand
{
    private readonly Func<T?, Task> _execute;
    private readonly Predicate<T?>? _canExecute;
    /// <summary>
    /// True only during a run; it makes CanExecute return false so a second click cannot start an
    /// overlapping run.
    /// </summary>
    private bool _isExecuting;

    public PricingAsyncRelayCommand(Func<T?, Task> execute, Predicate<T?>? canExecute = null)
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

        // With no predicate, as in both uses above, only the running flag decides.
        return _canExecute?.Invoke((T?)parameter) ?? true;
    }

    /// <summary>
    /// ICommand.Execute must return void, so this is async void. The finally block clears the flag
    /// even when the handler throws, and the exception then surfaces on the captured context.
    /// </summary>
    public async void Execute(object? parameter)
    {
        if (!CanExecute(parameter))
        {
            return;
        }

        _isExecuting = true;
        // Asks WPF to re-query CanExecute so bound controls disable while the handler runs and
        // re-enable after it.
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

    /// <summary>
    /// Subscribers are forwarded to CommandManager.RequerySuggested, which WPF raises on input
    /// changes and after InvalidateRequerySuggested.
    /// </summary>
    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }
}
