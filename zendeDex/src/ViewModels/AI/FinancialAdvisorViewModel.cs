/*
 * Drives a screen that shows AI financial advisor results for one company over a date range and a
 * set of filters. On construction it seeds every filter list with "All" and starts loading, which
 * fetches the filter options, replaces the lists with them, then runs the first analysis. Each
 * refresh builds a filter from the current selections, asks FinancialAdvisorService for data,
 * keeps that result and redraws every bound collection from it. Opening a detail reuses the last
 * kept result, optionally narrowed to one alert severity, and shows it in an overlay that closes
 * by clearing DetailOverlayViewModel.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using zendeDex.Services.AI;
using zendeDex.ViewModels.Income;

namespace zendeDex.ViewModels.AI;

public sealed class FinancialAdvisorViewModel : ViewModelBase
{
    /// <summary>
    /// Passed to both service calls, so filter options and analysis results come from the same
    /// company.
    /// </summary>
    private readonly Guid _companyId;
    /// <summary>
    /// Only passed on to the detail overlay.
    /// </summary>
    private readonly string _companyName;
    private readonly FinancialAdvisorService _service;
    private readonly FinancialAdvisorExportService _exportService;
    private readonly Action _backToCenter;
    /// <summary>
    /// Read once at construction and used to format the month labels of the net income chart.
    /// </summary>
    private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

    /// <summary>
    /// The default range runs from the first day of the current month through today.
    /// </summary>
    private DateTime _startDate = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateTime _endDate = DateTime.Today;
    /// <summary>
    /// "All" means no narrowing; it matches the entry seeded into each list and the value
    /// BuildFilter falls back to for blank selections.
    /// </summary>
    private string _selectedStore = "All";
    private string _selectedCategory = "All";
    private string _selectedVendor = "All";
    private string _selectedCustomer = "All";
    private string _selectedStatus = "All";
    private string _summaryNarrative = "Generating advisor insights...";
    private string _statusMessage = "Loading AI advisor...";
    /// <summary>
    /// Holds the detail view model while the overlay is open and null otherwise.
    /// </summary>
    private object? _detailOverlayViewModel;
    /// <summary>
    /// The result of the last successful refresh; a failed refresh leaves the previous result here,
    /// and OpenDetailAsync does nothing until it is set.
    /// </summary>
    private FinancialAdvisorData? _latestData;

    public FinancialAdvisorViewModel(
        Guid companyId,
        string companyName,
        FinancialAdvisorService service,
        FinancialAdvisorExportService exportService,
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
        // Supplied dates are cut to midnight so the filter compares whole days.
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

        // Each filter list holds only "All" until InitializeAsync replaces it with the service's
        // options.
        Stores = new ObservableCollection<string> { "All" };
        Categories = new ObservableCollection<string> { "All" };
        Vendors = new ObservableCollection<string> { "All" };
        Customers = new ObservableCollection<string> { "All" };
        Statuses = new ObservableCollection<string> { "All" };
        AlertCards = new ObservableCollection<FinancialAdvisorAlertCardItem>();
        Recommendations = new ObservableCollection<FinancialAdvisorRecommendation>();
        Predictions = new ObservableCollection<FinancialAdvisorPrediction>();
        PredictionSeries = new ObservableCollection<ChartSegmentItem>();
        StoreInsights = new ObservableCollection<FinancialAdvisorStoreInsight>();
        NetIncomeTrend = new ObservableCollection<LineChartPointItem>();

        BackCommand = new RelayCommand(() => _backToCenter());
        ApplyFiltersCommand = new AsyncRelayCommand(RefreshAsync);
        OpenDetailCommand = new FinancialAdvisorAsyncRelayCommand<object>(OpenDetailAsync);
        // Closing sets the overlay to null, which also makes HasDetailOverlay report false.
        CloseDetailCommand = new RelayCommand(() => DetailOverlayViewModel = null);

        // The returned task is not awaited, so loading continues after the constructor returns and
        // reports its outcome only through StatusMessage.
        InitializeAsync();
    }

    public ObservableCollection<string> Stores { get; }
    public ObservableCollection<string> Categories { get; }
    public ObservableCollection<string> Vendors { get; }
    public ObservableCollection<string> Customers { get; }
    public ObservableCollection<string> Statuses { get; }
    public ObservableCollection<FinancialAdvisorAlertCardItem> AlertCards { get; }
    public ObservableCollection<FinancialAdvisorRecommendation> Recommendations { get; }
    public ObservableCollection<FinancialAdvisorPrediction> Predictions { get; }
    public ObservableCollection<ChartSegmentItem> PredictionSeries { get; }
    public ObservableCollection<FinancialAdvisorStoreInsight> StoreInsights { get; }
    public ObservableCollection<LineChartPointItem> NetIncomeTrend { get; }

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

    public string SummaryNarrative
    {
        get => _summaryNarrative;
        private set => SetProperty(ref _summaryNarrative, value);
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
            // SetProperty returns false when the value is unchanged, so HasDetailOverlay is
            // announced only on a real open or close.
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

    /// <summary>
    /// Loads the filter options first and runs the first analysis only after they arrive; if the
    /// options call throws, the method returns with an error status and no analysis runs.
    /// </summary>
    private async Task InitializeAsync()
    {
        FinancialAdvisorFilterOptions options;
        try
        {
            // Resuming on the captured context keeps the collection updates below on the thread
            // that started the load.
            options = await _service
                .GetFilterOptionsAsync(_companyId)
                .ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to load advisor filters: " + ex.Message;
            return;
        }

        // The seeded "All" entries are cleared here, so each list ends up holding exactly what the
        // service returned.
        ReplaceItems(Stores, options.Stores);
        ReplaceItems(Categories, options.Categories);
        ReplaceItems(Vendors, options.Vendors);
        ReplaceItems(Customers, options.Customers);
        ReplaceItems(Statuses, options.Statuses);
        // If a store passed to the constructor is not among the loaded stores, the selection falls
        // back to the first store, or to "All" when the list is empty.
        if (!Stores.Contains(SelectedStore))
        {
            SelectedStore = Stores.FirstOrDefault() ?? "All";
        }

        await RefreshAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Runs on the first load and on every apply; any exception leaves the collections as the last
    /// success left them and shows the message in the status.
    /// </summary>
    private async Task RefreshAsync()
    {
        try
        {
            StatusMessage = "Running advisor analysis...";
            FinancialAdvisorData data = await _service
                .GetAdvisorDataAsync(_companyId, BuildFilter())
                .ConfigureAwait(true);

            // Kept before the collections are rebuilt so OpenDetailAsync sees the same result the
            // screen shows.
            _latestData = data;
            SummaryNarrative = data.Summary.Narrative;

            ReplaceItems(AlertCards, data.Alerts.Select(x => new FinancialAdvisorAlertCardItem(x)));
            ReplaceItems(Recommendations, data.Recommendations);
            ReplaceItems(Predictions, data.Predictions);
            // The same predictions feed a second collection as chart segments, labelled by metric
            // with the predicted value.
            ReplaceItems(PredictionSeries, data.Predictions.Select(x => new ChartSegmentItem
            {
                Label = x.Metric,
                Value = x.PredictedValue
            }));
            ReplaceItems(StoreInsights, data.StoreInsights);
            // Each trend point is labelled by the day and short month name in the current culture.
            ReplaceItems(NetIncomeTrend, data.NetIncomeTrend.Select(x => new LineChartPointItem
            {
                Label = x.Month.ToString("MMM dd", _culture),
                Value = x.NetIncome
            }));

            StatusMessage = $"Advisor updated for {StartDate:yyyy-MM-dd} to {EndDate:yyyy-MM-dd}.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to generate advisor insights: " + ex.Message;
        }
    }

    /// <summary>
    /// Synchronous work wrapped in a Task so it fits the async command; the parameter chooses which
    /// alerts the overlay shows.
    /// </summary>
    private Task OpenDetailAsync(object? parameter)
    {
        if (_latestData is null)
        {
            return Task.CompletedTask;
        }

        // A null parameter becomes "All"; "High", "Medium" and "Low" match in any letter case, and
        // any other key keeps every alert.
        string key = parameter?.ToString() ?? "All";
        IReadOnlyList<FinancialAdvisorAlert> filteredAlerts = _latestData.Alerts;
        if (key.Equals("High", StringComparison.OrdinalIgnoreCase))
        {
            filteredAlerts = _latestData.Alerts
                .Where(x => x.Severity == FinancialAdvisorSeverity.High)
                .ToList();
        }
        else if (key.Equals("Medium", StringComparison.OrdinalIgnoreCase))
        {
            filteredAlerts = _latestData.Alerts
                .Where(x => x.Severity == FinancialAdvisorSeverity.Medium)
                .ToList();
        }
        else if (key.Equals("Low", StringComparison.OrdinalIgnoreCase))
        {
            filteredAlerts = _latestData.Alerts
                .Where(x => x.Severity == FinancialAdvisorSeverity.Low)
                .ToList();
        }

        // Only the alerts are narrowed; summary, recommendations, predictions, store insights and
        // trend go to the overlay unfiltered, and the overlay closes itself through the callback
        // that clears the property.
        DetailOverlayViewModel = new FinancialAdvisorDetailViewModel(
            _companyName,
            _latestData.Summary,
            filteredAlerts,
            _latestData.Recommendations,
            _latestData.Predictions,
            _latestData.StoreInsights,
            _latestData.NetIncomeTrend,
            _exportService,
            () => DetailOverlayViewModel = null);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Dates entered in reverse are swapped, so a start on the 20th and an end on the 5th give a
    /// filter from the 5th to the 20th; blank or whitespace selections become "All".
    /// </summary>
    private FinancialAdvisorFilter BuildFilter()
    {
        DateTime start = StartDate.Date;
        DateTime end = EndDate.Date;
        if (end < start)
        {
            (start, end) = (end, start);
        }

        return new FinancialAdvisorFilter
        {
            StartDate = start,
            EndDate = end,
            Store = string.IsNullOrWhiteSpace(SelectedStore) ? "All" : SelectedStore,
            Category = string.IsNullOrWhiteSpace(SelectedCategory) ? "All" : SelectedCategory,
            Vendor = string.IsNullOrWhiteSpace(SelectedVendor) ? "All" : SelectedVendor,
            Customer = string.IsNullOrWhiteSpace(SelectedCustomer) ? "All" : SelectedCustomer,
            Status = string.IsNullOrWhiteSpace(SelectedStatus) ? "All" : SelectedStatus
        };
    }

    /// <summary>
    /// Clears then adds items one at a time, so the target keeps its identity for bindings and
    /// raises a change for each step.
    /// </summary>
    private static void ReplaceItems<T>(ObservableCollection<T> target, IEnumerable<T> source)
    {
        target.Clear();
        foreach (T item in source)
        {
            target.Add(item);
        }
    }
}

/// <summary>
/// Copies the display fields of an alert and adds a label and brush for its severity.
/// </summary>
public sealed class FinancialAdvisorAlertCardItem
{
    public FinancialAdvisorAlertCardItem(FinancialAdvisorAlert alert)
    {
        Severity = alert.Severity;
        Icon = alert.Icon;
        Title = alert.Title;
        Description = alert.Description;
        SuggestedAction = alert.SuggestedAction;
    }

    public FinancialAdvisorSeverity Severity { get; }
    public string Icon { get; }
    public string Title { get; }
    public string Description { get; }
    public string SuggestedAction { get; }
    /// <summary>
    /// Gives "HIGH", "MEDIUM" or "LOW" for the three named severities.
    /// </summary>
    public string SeverityLabel => Severity.ToString().ToUpperInvariant();
    /// <summary>
    /// Only High and Medium have their own colour; every other severity uses the last colour.
    /// </summary>
    public string SeverityBrush => Severity switch
    {
        FinancialAdvisorSeverity.High => "#C24040",
        FinancialAdvisorSeverity.Medium => "#D9911A",
        _ => "#2D6A4F"
    };
}

/// <summary>
/// Command that passes its parameter, cast to T, to an async delegate and refuses to run again
/// while a run is in progress.
/// </summary>
internal sealed class FinancialAdvisorAsyncRelayCommand<T> : ICommand
{
    private readonly Func<T, Task> _execute;
    private readonly Predicate<T>? _canExecute;
    private bool _isExecuting;

    public FinancialAdvisorAsyncRelayCommand(Func<T, Task> execute, Predicate<T>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    /// <summary>
    /// Handlers attach to the WPF CommandManager, so controls re-check CanExecute whenever it
    /// raises a requery.
    /// </summary>
    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object? parameter)
    {
        // A running execution blocks any new one regardless of the predicate.
        if (_isExecuting)
        {
            return false;
        }

        return _canExecute?.Invoke((T)parameter!) ?? true;
    }

    public async void Execute(object? parameter)
    {
        if (!CanExecute(parameter))
        {
            return;
        }

        // The flag is set before the requery so bound controls disable for the duration of the
        // run.
        _isExecuting = true;
        CommandManager.InvalidateRequerySuggested();
        try
        {
            await _execute((T)parameter!).ConfigureAwait(true);
        }
        finally
        {
            // Runs in finally so the command becomes usable again even when the delegate throws.
            _isExecuting = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
