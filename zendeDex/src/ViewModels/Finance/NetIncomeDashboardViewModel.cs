/*
 * Runs a finance dashboard for one company. At construction it loads the saved simple-mode choice,
 * fills the filter option lists, then refreshes: the aggregation service returns dashboard data,
 * which is copied into bound chart collections and into KPI strings that count up from zero.
 * BuildFilter turns the current selections into one NetIncomeFilter, which both the refresh and
 * the detail overlay use. Opening the detail view sets OverlayViewModel, and the detail's close
 * callback clears it again. Simple-mode changes are saved per company, except while the saved
 * value is being applied. The command class in this file refuses to run again while its async
 * action is still running.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.ViewModels.Income;
using zendeDex.Services;
using zendeDex.Services.Finance;

namespace zendeDex.ViewModels.Finance;

public sealed class NetIncomeDashboardViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly NetIncomeAggregationService _aggregationService;
    private readonly NetIncomeExportService _exportService;
    private readonly ISettingsService _settingsService;
    /// <summary>
    /// Combined with the company id in "N" format (32 hex digits, no hyphens) to form the key
    /// "&lt;id&gt;:NetIncomeDashboard" in the per-scope settings dictionary, so each company keeps
    /// its own choice.
    /// </summary>
    private const string SimpleModeScope = "NetIncomeDashboard";

    private bool _isSimpleMode;
    /// <summary>
    /// True only while LoadSimpleModePreferenceAsync applies the stored value, so the IsSimpleMode
    /// setter does not save the value it just read.
    /// </summary>
    private bool _isApplyingPersistedSimpleMode;

    private bool _isBusy;
    private object? _overlayViewModel;
    private readonly System.Globalization.CultureInfo _culture = System.Globalization.CultureInfo.CurrentCulture;
    /// <summary>
    /// Final values for the current KPI animation, keyed "income", "expense", "bills", "net" and
    /// "margin". Each refresh overwrites them.
    /// </summary>
    private readonly Dictionary<string, decimal> _kpiTargets = new();

    /// <summary>
    /// The default range runs from 30 days before today through today, both taken at construction.
    /// </summary>
    private DateTime _startDate = DateTime.Today.AddDays(-30);
    private DateTime _endDate = DateTime.Today;
    /// <summary>
    /// "All" is the value that means no restriction. BuildFilter also puts it in place of blank
    /// selections.
    /// </summary>
    private string _selectedStore = "All";
    private string _selectedCategory = "All";
    private string _selectedVendor = "All";
    private string _selectedPaymentMethod = "All";
    private bool _isFilterExpanded = true;
    private string _statusMessage = Resources.Strings.AppResources.NetIncomeDashboard_StatusLoading;

    /// <summary>
    /// Placeholder text with a fixed dollar format. The first animation replaces it with currency
    /// text in the current culture.
    /// </summary>
    private string _totalIncomeDisplay = "$0.00";
    private string _totalExpensesDisplay = "$0.00";
    private string _totalBillsDueDisplay = "$0.00";
    private string _netIncomeDisplay = "$0.00";
    private string _netMarginDisplay = "0.00%";

    public NetIncomeDashboardViewModel(Company company)
    {
        Company = company;
        _companyId = company.Id;

        _aggregationService = new NetIncomeAggregationService(new CompanyDbContextFactory(), null);
        _exportService = new NetIncomeExportService();
        _settingsService = new SettingsService();

        // Each list starts with "All" so the selectors have a value before options load. If
        // LoadFilterOptionsAsync fails, these remain.
        Stores = new ObservableCollection<string>(new[] { "All" });
        Categories = new ObservableCollection<string>(new[] { "All" });
        Vendors = new ObservableCollection<string>(new[] { "All" });
        PaymentMethods = new ObservableCollection<string>(new[] { "All" });

        NetTrend = new ObservableCollection<LineChartPointItem>();
        IncomeVsExpenses = new ObservableCollection<ChartSegmentItem>();
        BillsTimeline = new ObservableCollection<LineChartPointItem>();
        CategoryContribution = new ObservableCollection<ChartSegmentItem>();
        FinancialSummaryRows = new ObservableCollection<NetIncomePeriodSummary>();

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        // Same method as RefreshCommand. Changing a filter property does not refresh by itself;
        // only these commands reload data.
        ApplyFiltersCommand = new AsyncRelayCommand(RefreshAsync);
        ToggleFilterCommand = new RelayCommand(() => IsFilterExpanded = !IsFilterExpanded);
        // This command reports itself not executable while the detail query runs, so repeated
        // clicks start only one load.
        OpenDetailCommand = new FinanceAsyncRelayCommand<object?>(OpenDetailAsync);
        CloseOverlayCommand = new RelayCommand(() => OverlayViewModel = null);

        // Not awaited. The load steps run in order, and each step handles its own errors.
        _ = InitializeAsync();
    }

    public Company Company { get; }

    public ObservableCollection<string> Stores { get; }
    public ObservableCollection<string> Categories { get; }
    public ObservableCollection<string> Vendors { get; }
    public ObservableCollection<string> PaymentMethods { get; }

    public ObservableCollection<LineChartPointItem> NetTrend { get; }
    public ObservableCollection<ChartSegmentItem> IncomeVsExpenses { get; }
    public ObservableCollection<LineChartPointItem> BillsTimeline { get; }
    public ObservableCollection<ChartSegmentItem> CategoryContribution { get; }
    public ObservableCollection<NetIncomePeriodSummary> FinancialSummaryRows { get; }

    public ICommand RefreshCommand { get; }
    public ICommand ApplyFiltersCommand { get; }
    public ICommand ToggleFilterCommand { get; }
    public ICommand OpenDetailCommand { get; }
    public ICommand CloseOverlayCommand { get; }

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

    public string SelectedPaymentMethod
    {
        get => _selectedPaymentMethod;
        set => SetProperty(ref _selectedPaymentMethod, value);
    }

    public bool IsFilterExpanded
    {
        get => _isFilterExpanded;
        set => SetProperty(ref _isFilterExpanded, value);
    }

    public bool IsSimpleMode
    {
        get => _isSimpleMode;
        set
        {
            // SetProperty returns false for an unchanged value, so setting the same mode again
            // neither notifies nor saves.
            if (!SetProperty(ref _isSimpleMode, value))
                return;

            if (_isApplyingPersistedSimpleMode)
                return;

            // The save is not awaited, and PersistSimpleModePreferenceAsync catches its own
            // errors, so the toggle never waits on disk.
            _ = PersistSimpleModePreferenceAsync();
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

    public string TotalBillsDueDisplay
    {
        get => _totalBillsDueDisplay;
        private set => SetProperty(ref _totalBillsDueDisplay, value);
    }

    public string NetIncomeDisplay
    {
        get => _netIncomeDisplay;
        private set => SetProperty(ref _netIncomeDisplay, value);
    }

    public string NetMarginDisplay
    {
        get => _netMarginDisplay;
        private set => SetProperty(ref _netMarginDisplay, value);
    }

    public object? OverlayViewModel
    {
        get => _overlayViewModel;
        private set
        {
            if (!SetProperty(ref _overlayViewModel, value))
                return;

            // HasOverlay is computed, so its change notice has to be raised here whenever the
            // overlay changes.
            OnPropertyChanged(nameof(HasOverlay));
        }
    }

    public bool HasOverlay => OverlayViewModel != null;

    /// <summary>
    /// The order matters. The preference loads first, and the options load before the refresh so
    /// the first query uses the selections that LoadFilterOptionsAsync sets.
    /// </summary>
    private async Task InitializeAsync()
    {
        await LoadSimpleModePreferenceAsync().ConfigureAwait(true);
        try
        {
            await LoadFilterOptionsAsync().ConfigureAwait(true);
        }
        catch
        {
            // keep the "All" defaults; the refresh below reports any failure
        }
        await RefreshAsync().ConfigureAwait(true);
    }

    private async Task LoadSimpleModePreferenceAsync()
    {
        try
        {
            var settings = await _settingsService
                .LoadAsync()
                .ConfigureAwait(true);
            var scopeKey = $"{_companyId:N}:{SimpleModeScope}";
            // The per-company value wins. If the dictionary is missing or lacks the key, the
            // global DashboardSimpleModeDefault is used.
            var simpleModeEnabled = settings.AnalyticsSimpleModeByScope is not null &&
                                    settings.AnalyticsSimpleModeByScope.TryGetValue(scopeKey, out var scoped)
                ? scoped
                : settings.DashboardSimpleModeDefault;

            _isApplyingPersistedSimpleMode = true;
            IsSimpleMode = simpleModeEnabled;
        }
        catch
        {
            // keep local defaults if settings cannot be read
        }
        finally
        {
            // Cleared in finally so a failed settings read cannot leave later user toggles
            // unsaved.
            _isApplyingPersistedSimpleMode = false;
        }
    }

    private async Task PersistSimpleModePreferenceAsync()
    {
        try
        {
            var settings = await _settingsService
                .LoadAsync()
                .ConfigureAwait(true);
            // This is a load-modify-save of the whole settings object. The dictionary is created
            // if absent, then only this company's key is written.
            settings.AnalyticsSimpleModeByScope ??= new Dictionary<string, bool>();
            settings.AnalyticsSimpleModeByScope[$"{_companyId:N}:{SimpleModeScope}"] = IsSimpleMode;
            await _settingsService
                .SaveAsync(settings)
                .ConfigureAwait(true);
        }
        catch
        {
            // non-blocking by design
        }
    }

    private async Task LoadFilterOptionsAsync()
    {
        var options = await _aggregationService
            .GetFilterOptionsAsync(_companyId)
            .ConfigureAwait(true);

        // ReplaceItems clears the "All" seed too, so each list ends up exactly as the service
        // returned it.
        ReplaceItems(Stores, options.Stores);
        ReplaceItems(Categories, options.Categories);
        ReplaceItems(Vendors, options.Vendors);
        ReplaceItems(PaymentMethods, options.PaymentMethods);

        // Each selection becomes the first option. An empty list from the service falls back to
        // "All" even though "All" is then not in the list.
        SelectedStore = Stores.FirstOrDefault() ?? "All";
        SelectedCategory = Categories.FirstOrDefault() ?? "All";
        SelectedVendor = Vendors.FirstOrDefault() ?? "All";
        SelectedPaymentMethod = PaymentMethods.FirstOrDefault() ?? "All";
    }

    private async Task RefreshAsync()
    {
        try
        {
            // Set inside try so the finally resets IsBusy on both success and failure.
            IsBusy = true;
            StatusMessage = Resources.Strings.AppResources.NetIncomeDashboard_StatusCalculating;

            var filter = BuildFilter();
            var data = await _aggregationService
                .GetDashboardAsync(_companyId, filter)
                .ConfigureAwait(true);

            // "MMM dd" gives an abbreviated month and a two-digit day in the current culture, e.g.
            // "Mar 05" under en-US.
            ReplaceItems(
                NetTrend,
                data.Trend.Select(x => new LineChartPointItem
                {
                    Label = x.Date.ToString("MMM dd", _culture),
                    Value = x.NetIncome
                }));

            ReplaceItems(
                BillsTimeline,
                data.BillsTimeline.Select(x => new LineChartPointItem
                {
                    Label = x.Date.ToString("MMM dd", _culture),
                    Value = x.Amount
                }));

            // Always exactly two segments, income then expenses, built from the summary totals.
            ReplaceItems(
                IncomeVsExpenses,
                new[]
                {
                    new ChartSegmentItem
                    {
                        Label = Resources.Strings.AppResources.NetIncomeDashboard_IncomeVsExpensesIncomeLabel,
                        Value = data.Summary.TotalIncome
                    },
                    new ChartSegmentItem
                    {
                        Label = Resources.Strings.AppResources.NetIncomeDashboard_IncomeVsExpensesExpensesLabel,
                        Value = data.Summary.TotalExpenses
                    }
                });

            ReplaceItems(
                CategoryContribution,
                data.CategoryContribution.Select(x => new ChartSegmentItem
                {
                    Label = x.Category,
                    Value = x.NetAmount
                }));

            ReplaceItems(FinancialSummaryRows, data.FinancialSummary);

            // Awaited, so the "updated" status appears only after all 22 animation frames (at
            // least about 350 ms).
            await AnimateKpisAsync(data.Summary).ConfigureAwait(true);
            StatusMessage = string.Format(
                Resources.Strings.AppResources.NetIncomeDashboard_StatusUpdatedAtFormat,
                DateTime.Now);
        }
        catch (Exception ex)
        {
            // Collections replaced before the exception keep their new contents. Only the status
            // text reports the error.
            StatusMessage = string.Format(
                Resources.Strings.AppResources.NetIncomeDashboard_StatusFailedFormat,
                ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Moves the five KPIs from zero to their targets in 22 equal steps, with a 16 ms delay after
    /// each. Example: income 1100 shows 50 at step 1 and 550 at step 11. At step 22 progress is
    /// exactly 1, so it shows 1100 with no rounding drift.
    /// </summary>
    private async Task AnimateKpisAsync(NetIncomeSummary summary)
    {
        _kpiTargets["income"] = summary.TotalIncome;
        _kpiTargets["expense"] = summary.TotalExpenses;
        _kpiTargets["bills"] = summary.TotalBillsDue;
        _kpiTargets["net"] = summary.NetIncome;
        _kpiTargets["margin"] = summary.NetMarginPercent;

        const int steps = 22;
        for (var i = 1; i <= steps; i++)
        {
            var progress = i / (decimal)steps;
            TotalIncomeDisplay = FormatCurrency(_kpiTargets["income"] * progress);
            TotalExpensesDisplay = FormatCurrency(_kpiTargets["expense"] * progress);
            TotalBillsDueDisplay = FormatCurrency(_kpiTargets["bills"] * progress);
            NetIncomeDisplay = FormatCurrency(_kpiTargets["net"] * progress);
            // Uses N2 in the current culture, e.g. a 12.5 margin gives "12.50%" under en-US.
            NetMarginDisplay = $"{(_kpiTargets["margin"] * progress):N2}%";

            await Task.Delay(16).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// The command parameter is ignored. The detail always reflects the current filters, not a
    /// clicked item.
    /// </summary>
    private async Task OpenDetailAsync(object? _)
    {
        try
        {
            var filter = BuildFilter();
            var details = await _aggregationService
                .GetDetailAsync(_companyId, filter)
                .ConfigureAwait(true);

            // The close callback clears OverlayViewModel, which also turns HasOverlay false
            // through the setter.
            OverlayViewModel = new NetIncomeDetailViewModel(
                details,
                _exportService,
                () => OverlayViewModel = null);
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(
                Resources.Strings.AppResources.NetIncomeDashboard_StatusFailedFormat,
                ex.Message);
        }
    }

    /// <summary>
    /// Drops time parts and swaps a reversed range, e.g. start 10 Mar and end 1 Mar are queried as
    /// 1 Mar to 10 Mar. The swap is not written back to StartDate and EndDate.
    /// </summary>
    private NetIncomeFilter BuildFilter()
    {
        var start = StartDate.Date;
        var end = EndDate.Date;
        if (end < start)
            (start, end) = (end, start);

        return new NetIncomeFilter
        {
            StartDate = start,
            EndDate = end,
            Store = string.IsNullOrWhiteSpace(SelectedStore) ? "All" : SelectedStore,
            Category = string.IsNullOrWhiteSpace(SelectedCategory) ? "All" : SelectedCategory,
            Vendor = string.IsNullOrWhiteSpace(SelectedVendor) ? "All" : SelectedVendor,
            PaymentMethod = string.IsNullOrWhiteSpace(SelectedPaymentMethod) ? "All" : SelectedPaymentMethod
        };
    }

    private string FormatCurrency(decimal value)
    {
        // C2 with the captured culture, e.g. 1234.5 gives "$1,234.50" under en-US.
        return string.Format(_culture, "{0:C2}", value);
    }

    private static void ReplaceItems<T>(ObservableCollection<T> target, IEnumerable<T> source)
    {
        // Clear raises one Reset notice, then each Add raises its own. A lazy Select source is
        // projected during the loop.
        target.Clear();
        foreach (var item in source)
            target.Add(item);
    }
}

/// <summary>
/// An ICommand that runs an async delegate and reports itself not executable while it runs. The
/// parameter is cast directly to T.
/// </summary>
internal sealed class FinanceAsyncRelayCommand<T>(
    Func<T, Task> execute,
    Predicate<T>? canExecute = null) : ICommand
{
    private readonly Func<T, Task> _execute = execute;
    private readonly Predicate<T>? _canExecute = canExecute;
    private bool _isExecuting;

    public bool CanExecute(object? parameter)
    {
        if (_isExecuting)
            return false;

        return _canExecute == null || _canExecute((T)parameter!);
    }

    public async void Execute(object? parameter)
    {
        if (!CanExecute(parameter))
            return;

        _isExecuting = true;
        // Makes WPF re-query CanExecute at once so bound controls disable while the action runs,
        // then re-enable in the finally.
        CommandManager.InvalidateRequerySuggested();
        try
        {
            // This method is async void, so an exception from the delegate is not returned to any
            // caller. OpenDetailAsync catches its own errors.
            await _execute((T)parameter!).ConfigureAwait(true);
        }
        finally
        {
            _isExecuting = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public event EventHandler? CanExecuteChanged
    {
        // Subscribers are attached to CommandManager.RequerySuggested, so the invalidation calls
        // above reach bound controls.
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }
}
