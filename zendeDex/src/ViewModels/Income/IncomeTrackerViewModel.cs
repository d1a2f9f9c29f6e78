/*
 * Drives an income dashboard for one company: it loads saved preferences and filter choices, turns
 * a date preset into a date range, and then fills KPI text, charts and tables from one aggregated
 * income query. The same date, store and payment filter also drives an expense query; the two give
 * net profit, margin, a health badge and a monthly profit trend. Every reload goes through
 * RefreshAsync, which the refresh and apply commands, the preset command, startup and saves in the
 * overlay panels all reach. Drill-down requests arrive as "Prefix:value" scope strings. The
 * results open as overlay view models that close themselves by clearing OverlayPanelViewModel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using zendeDex.Resources.Strings;
using zendeDex.ViewModels.Expenses;

namespace zendeDex.ViewModels.Income
{
    /// <summary>
    /// ViewModel for Income Tracker dashboard.
    /// </summary>
    public sealed class IncomeTrackerViewModel : ViewModelBase
    {
        /// <summary>
        /// Captured once from the company passed to the constructor and used for every service
        /// call, so a view model never switches companies.
        /// </summary>
        private readonly Guid _companyId;
        private readonly zendeDex.Services.Income.IncomeAggregationService _aggregationService;
        private readonly Services.Expenses.ExpenseLedgerService _expenseLedgerService;
        private readonly Services.Income.IncomeExportService _exportService;
        private readonly Services.ISettingsService _settingsService;
        /// <summary>
        /// Current culture captured at construction; chart labels and every FormatCurrency result
        /// use it, even if the thread culture changes later.
        /// </summary>
        private readonly System.Globalization.CultureInfo _culture;
        /// <summary>
        /// Holds the final values for the animated KPIs under the keys "total", "avg", "proj" and
        /// "growth"; AnimateKpisAsync overwrites all four on each refresh.
        /// </summary>
        private readonly Dictionary<string, decimal> _kpiTargets;

        /// <summary>
        /// Raw user or preset dates; BuildFilter drops the time part and swaps them if they are
        /// reversed, so these fields may hold an end before the start.
        /// </summary>
        private DateTime _startDate;
        private DateTime _endDate;
        /// <summary>
        /// Only the Custom preset leaves StartDate and EndDate untouched when
        /// ApplyDatePresetAndRefreshAsync runs; every other value recomputes them from today.
        /// </summary>
        private Services.Income.IncomeDateRangePreset _selectedDatePreset;
        private string _selectedStore;
        private string _selectedCategory;
        private string _selectedPaymentMethod;
        private string _statusMessage;


        private bool _isFilterPanelExpanded;

        private bool _isSimpleMode;
        /// <summary>
        /// True only while a loaded setting is being assigned, so the IsSimpleMode setter does not
        /// write the value straight back to settings.
        /// </summary>
        private bool _isApplyingPersistedSimpleMode;

        private bool _disableIncomePaycheckFallback;
        /// <summary>
        /// Same guard as _isApplyingPersistedSimpleMode, for the per-company paycheck fallback
        /// setting.
        /// </summary>
        private bool _isApplyingPersistedPaycheckFallback;
        private bool _isBusy;
        /// <summary>
        /// Holds whichever panel view model is open, if any: detail, add income or income type
        /// manager; null means no overlay.
        /// </summary>
        private object? _overlayPanelViewModel;
        private string _totalIncomeDisplay;
        private string _averageDailyIncomeDisplay;
        private string _highestRevenueDayDisplay;
        private string _incomeGrowthDisplay;
        private string _projectedMonthEndDisplay;

        private string _netIncomeTotalDisplay;
        private string _netExpenseTotalDisplay;
        private string _netProfitDisplay;
        private string _netMarginDisplay;
        private string _netHealthBadgeText;
        private string _netHealthBadgeBackground;
        private string _netHealthBadgeForeground;

        private string _priorPeriodIncomeDisplay;
        private string _incomeComparisonSummary;
        private bool _isIncomeGrowthPositive;
        /// <summary>
        /// Day of the highest revenue from the last successful refresh, already cut to midnight;
        /// the "Card:Peak" drill-down filters transactions against it.
        /// </summary>
        private DateTime _lastHighestRevenueDay;

        public IReadOnlyList<zendeDex.Services.Income.IncomeDateRangePreset> DatePresets { get; }
        public System.Collections.ObjectModel.ObservableCollection<string> Stores { get; }
        public System.Collections.ObjectModel.ObservableCollection<string> Categories { get; }
        public System.Collections.ObjectModel.ObservableCollection<string> PaymentMethods { get; }
        public System.Collections.ObjectModel.ObservableCollection<LineChartPointItem> IncomeTrend { get; }
        public System.Collections.ObjectModel.ObservableCollection<LineChartPointItem> NetProfitTrend { get; }
        public System.Collections.ObjectModel.ObservableCollection<ChartSegmentItem> CategoryChart { get; }
        public System.Collections.ObjectModel.ObservableCollection<ChartSegmentItem> StoreChart { get; }
        public System.Collections.ObjectModel.ObservableCollection<ChartSegmentItem> PaymentChart { get; }
        public System.Collections.ObjectModel.ObservableCollection<IncomeDailyRow> DailyRows { get; }
        public System.Collections.ObjectModel.ObservableCollection<IncomeBreakdownRow> CategoryRows { get; }
        public System.Collections.ObjectModel.ObservableCollection<IncomeBreakdownRow> StoreRows { get; }
        public System.Collections.ObjectModel.ObservableCollection<IncomeBreakdownRow> PaymentRows { get; }

        public System.Windows.Input.ICommand RefreshCommand { get; }
        public System.Windows.Input.ICommand ApplyFiltersCommand { get; }
        public System.Windows.Input.ICommand ToggleFilterPanelCommand { get; }
        public System.Windows.Input.ICommand DatePresetChangedCommand { get; }
        public System.Windows.Input.ICommand ChartDrillDownCommand { get; }
        public System.Windows.Input.ICommand CardDrillDownCommand { get; }
        public System.Windows.Input.ICommand OpenAddIncomeCommand { get; }
        public System.Windows.Input.ICommand OpenIncomeTypeManagerCommand { get; }
        public System.Windows.Input.ICommand CloseOverlayCommand { get; }
        public zendeDex.Models.Company Company { get; }
        /// <summary>
        /// Setting this does not reload data; the new range takes effect on the next RefreshAsync.
        /// </summary>
        public DateTime StartDate
        {
            get => this._startDate;
            set => this.SetProperty(ref this._startDate, value, nameof(StartDate));
        }

        public DateTime EndDate
        {
            get => this._endDate;
            set => this.SetProperty(ref this._endDate, value, nameof(EndDate));
        }

        public zendeDex.Services.Income.IncomeDateRangePreset SelectedDatePreset
        {
            get => this._selectedDatePreset;
            set => this.SetProperty(ref this._selectedDatePreset, value, nameof(SelectedDatePreset));
        }

        public string SelectedStore
        {
            get => this._selectedStore;
            set => this.SetProperty(ref this._selectedStore, value, nameof(SelectedStore));
        }

        public string SelectedCategory
        {
            get => this._selectedCategory;
            set => this.SetProperty(ref this._selectedCategory, value, nameof(SelectedCategory));
        }

        public string SelectedPaymentMethod
        {
            get => this._selectedPaymentMethod;
            set => this.SetProperty(ref this._selectedPaymentMethod, value, nameof(SelectedPaymentMethod));
        }

        /// <summary>
        /// The KPI and net-summary display strings below have private setters and change only
        /// during a refresh; the constructor seeds them with fixed literal placeholders that do not
        /// depend on the culture.
        /// </summary>
        public string TotalIncomeDisplay
        {
            get => this._totalIncomeDisplay;
            private set => this.SetProperty(ref this._totalIncomeDisplay, value, nameof(TotalIncomeDisplay));
        }

        public string AverageDailyIncomeDisplay
        {
            get => this._averageDailyIncomeDisplay;
            private set => this.SetProperty(ref this._averageDailyIncomeDisplay, value, nameof(AverageDailyIncomeDisplay));
        }

        public string HighestRevenueDayDisplay
        {
            get => this._highestRevenueDayDisplay;
            private set => this.SetProperty(ref this._highestRevenueDayDisplay, value, nameof(HighestRevenueDayDisplay));
        }

        public string IncomeGrowthDisplay
        {
            get => this._incomeGrowthDisplay;
            private set => this.SetProperty(ref this._incomeGrowthDisplay, value, nameof(IncomeGrowthDisplay));
        }

        public string ProjectedMonthEndDisplay
        {
            get => this._projectedMonthEndDisplay;
            private set => this.SetProperty(ref this._projectedMonthEndDisplay, value, nameof(ProjectedMonthEndDisplay));
        }

        public string NetIncomeTotalDisplay
        {
            get => this._netIncomeTotalDisplay;
            private set => this.SetProperty(ref this._netIncomeTotalDisplay, value, nameof(NetIncomeTotalDisplay));
        }

        public string NetExpenseTotalDisplay
        {
            get => this._netExpenseTotalDisplay;
            private set => this.SetProperty(ref this._netExpenseTotalDisplay, value, nameof(NetExpenseTotalDisplay));
        }

        public string NetProfitDisplay
        {
            get => this._netProfitDisplay;
            private set => this.SetProperty(ref this._netProfitDisplay, value, nameof(NetProfitDisplay));
        }

        public string NetMarginDisplay
        {
            get => this._netMarginDisplay;
            private set => this.SetProperty(ref this._netMarginDisplay, value, nameof(NetMarginDisplay));
        }

        public string NetHealthBadgeText
        {
            get => this._netHealthBadgeText;
            private set => this.SetProperty(ref this._netHealthBadgeText, value, nameof(NetHealthBadgeText));
        }

        public string NetHealthBadgeBackground
        {
            get => this._netHealthBadgeBackground;
            private set => this.SetProperty(ref this._netHealthBadgeBackground, value, nameof(NetHealthBadgeBackground));
        }

        public string NetHealthBadgeForeground
        {
            get => this._netHealthBadgeForeground;
            private set => this.SetProperty(ref this._netHealthBadgeForeground, value, nameof(NetHealthBadgeForeground));
        }

        public string PriorPeriodIncomeDisplay
        {
            get => this._priorPeriodIncomeDisplay;
            private set => this.SetProperty(ref this._priorPeriodIncomeDisplay, value, nameof(PriorPeriodIncomeDisplay));
        }

        public string IncomeComparisonSummary
        {
            get => this._incomeComparisonSummary;
            private set => this.SetProperty(ref this._incomeComparisonSummary, value, nameof(IncomeComparisonSummary));
        }

        public bool IsIncomeGrowthPositive
        {
            get => this._isIncomeGrowthPositive;
            private set => this.SetProperty(ref this._isIncomeGrowthPositive, value, nameof(IsIncomeGrowthPositive));
        }

        public bool IsFilterPanelExpanded
        {
            get => this._isFilterPanelExpanded;
            set => this.SetProperty(ref this._isFilterPanelExpanded, value, nameof(IsFilterPanelExpanded));
        }

        public bool IsSimpleMode
        {
            get => this._isSimpleMode;
            set
            {
                // SetProperty returning false means the value did not change, so nothing is
                // persisted.
                if (!this.SetProperty(ref this._isSimpleMode, value, nameof(IsSimpleMode)))
                {
                    return;
                }

                // Values loaded from settings are applied without saving them again.
                if (this._isApplyingPersistedSimpleMode)
                {
                    return;
                }

                // Fire-and-forget: the setter cannot await, and PersistSimpleModePreferenceAsync
                // swallows its own errors, so the discarded task does not fault.
                _ = PersistSimpleModePreferenceAsync();
            }
        }

        public bool DisableIncomePaycheckFallback
        {
            get => this._disableIncomePaycheckFallback;
            set
            {
                if (!this.SetProperty(ref this._disableIncomePaycheckFallback, value, nameof(DisableIncomePaycheckFallback)))
                {
                    return;
                }

                // Skips saving while LoadPaycheckFallbackPreferenceAsync is applying the stored
                // value.
                if (this._isApplyingPersistedPaycheckFallback)
                {
                    return;
                }

                // Fire-and-forget save of the per-company flag; errors are swallowed inside the
                // called method.
                _ = PersistPaycheckFallbackPreferenceAsync();
            }
        }

        public bool IsBusy
        {
            get => this._isBusy;
            private set => this.SetProperty(ref this._isBusy, value, nameof(IsBusy));
        }

        public string StatusMessage
        {
            get => this._statusMessage;
            private set => this.SetProperty(ref this._statusMessage, value, nameof(StatusMessage));
        }

        public object? OverlayPanelViewModel
        {
            get => this._overlayPanelViewModel;
            private set
            {
                if (!this.SetProperty(ref this._overlayPanelViewModel, value, nameof(OverlayPanelViewModel)))
                {
                    return;
                }

                // HasOverlayPanel is computed from this property, so its change must be raised by
                // hand whenever the overlay actually changes.
                OnPropertyChanged(nameof(HasOverlayPanel));
            }
        }

        public bool HasOverlayPanel => this.OverlayPanelViewModel is not null;

        /// <summary>
        /// Initializes a new instance of the <see cref="IncomeTrackerViewModel"/> class.
        /// </summary>
        /// <param name="company">The company.</param>
        public IncomeTrackerViewModel(zendeDex.Models.Company company)
        {
            // The culture is read before any formatting so the placeholders and later values share
            // it.
            _culture = System.Globalization.CultureInfo.CurrentCulture;
            _kpiTargets = new Dictionary<string, decimal>();
            // A rolling 30-day range (today minus 29 days through today); because the default
            // preset is ThisMonth, InitializeAsync replaces it with the first of the month through
            // today.
            _startDate = System.DateTime.Today.AddDays(-29);
            _endDate = System.DateTime.Today;
            _selectedDatePreset = Services.Income.IncomeDateRangePreset.ThisMonth;
            _selectedStore = "All";
            _selectedCategory = "All";
            _selectedPaymentMethod = "All";
            // Stays at the loading text until InitializeAsync finishes a refresh or reports a
            // failure.
            _statusMessage = AppResources.IncomeTracker_StatusLoading;
            _isFilterPanelExpanded = true;
            _totalIncomeDisplay = "$0.00";
            _averageDailyIncomeDisplay = "$0.00";
            _highestRevenueDayDisplay = "-";
            _incomeGrowthDisplay = "0%";
            _projectedMonthEndDisplay = "$0.00";
            _netIncomeTotalDisplay = "$0.00";
            _netExpenseTotalDisplay = "$0.00";
            _netProfitDisplay = "$0.00";
            _netMarginDisplay = "0.00%";
            _netHealthBadgeText = AppResources.IncomeTracker_NetHealthWatch;
            _netHealthBadgeBackground = "#FEF3C7";
            _netHealthBadgeForeground = "#92400E";
            _priorPeriodIncomeDisplay = "$0.00";
            _incomeComparisonSummary = System.String.Empty;
            _isIncomeGrowthPositive = true;
            _lastHighestRevenueDay = System.DateTime.Today;
            this.Company = company;
            _companyId = company.Id;
            // One context factory and one settings service are shared by the aggregation and
            // expense services created here, so this view model owns its service instances rather
            // than receiving them.
            var contextFactory = new zendeDex.Database.CompanyDbContextFactory();
            _settingsService = new Services.SettingsService();
            _aggregationService = new Services.Income.IncomeAggregationService(contextFactory, _settingsService);
            _expenseLedgerService = new Services.Expenses.ExpenseLedgerService(contextFactory, _settingsService);
            _exportService = new Services.Income.IncomeExportService();
            // Each filter list starts with only "All" so a selection exists before
            // LoadFilterOptionsAsync replaces the contents.
            Stores = new System.Collections.ObjectModel.ObservableCollection<string>
            {
                 "All"
            };
            Categories = new System.Collections.ObjectModel.ObservableCollection<string>
            {
                "All"
            };
            PaymentMethods = new System.Collections.ObjectModel.ObservableCollection<string>
            {
                "All"
            };
            // Every value of the preset enum is offered, in declaration order.
            DatePresets = System.Enum.GetValues<zendeDex.Services.Income.IncomeDateRangePreset>();
            IncomeTrend = new System.Collections.ObjectModel.ObservableCollection<LineChartPointItem>();
            NetProfitTrend = new System.Collections.ObjectModel.ObservableCollection<LineChartPointItem>();
            CategoryChart = new System.Collections.ObjectModel.ObservableCollection<ChartSegmentItem>();
            StoreChart = new System.Collections.ObjectModel.ObservableCollection<ChartSegmentItem>();
            PaymentChart = new System.Collections.ObjectModel.ObservableCollection<ChartSegmentItem>();
            DailyRows = new System.Collections.ObjectModel.ObservableCollection<IncomeDailyRow>();
            CategoryRows = new System.Collections.ObjectModel.ObservableCollection<IncomeBreakdownRow>();
            StoreRows = new System.Collections.ObjectModel.ObservableCollection<IncomeBreakdownRow>();
            PaymentRows = new System.Collections.ObjectModel.ObservableCollection<IncomeBreakdownRow>();
            RefreshCommand = new AsyncRelayCommand(RefreshAsync);
            // Applying filters uses the current StartDate and EndDate as they are; it does not
            // reapply the selected preset, unlike DatePresetChangedCommand.
            ApplyFiltersCommand = new AsyncRelayCommand(RefreshAsync);
            ToggleFilterPanelCommand = new RelayCommand(() => IsFilterPanelExpanded = !IsFilterPanelExpanded);
            DatePresetChangedCommand = new AsyncRelayCommand(ApplyDatePresetAndRefreshAsync);
            // Charts and KPI cards share one drill-down path; only the scope string they pass
            // differs.
            ChartDrillDownCommand = new AsyncRelayCommand<object>(OpenDrillDownAsync);
            CardDrillDownCommand = new AsyncRelayCommand<object>(OpenDrillDownAsync);
            OpenAddIncomeCommand = new RelayCommand(OpenAddIncome);
            OpenIncomeTypeManagerCommand = new RelayCommand(OpenIncomeTypeManager);
            // Closing just drops the reference; the overlay view models get the same close action
            // as a callback.
            CloseOverlayCommand = new RelayCommand(() => OverlayPanelViewModel = null);
            // Startup work cannot be awaited in a constructor, so it runs in the background;
            // InitializeAsync catches its own failures and shows them in StatusMessage.
            _ = InitializeAsync();
        }

        private async Task InitializeAsync()
        {
            try
            {
                // Order matters: preferences come first, filter options then reset the selections
                // to "All", and only then does the preset set the dates and trigger the first
                // refresh that reads them.
                await LoadSimpleModePreferenceAsync().ConfigureAwait(true);
                await LoadPaycheckFallbackPreferenceAsync().ConfigureAwait(true);
                await LoadFilterOptionsAsync().ConfigureAwait(true);
                await ApplyDatePresetAndRefreshAsync().ConfigureAwait(true);
            }
            catch (System.Exception ex)
            {
                // Reached mainly when LoadFilterOptionsAsync throws, because the preference
                // loaders and RefreshAsync catch their own exceptions.
                StatusMessage = System.String.Format(AppResources.IncomeTracker_StatusFailedFormat, ex.Message);
            }
        }

        private async Task LoadSimpleModePreferenceAsync()
        {
            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the property setters
                // below run there.
                var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
                // The flag is set only after the load succeeds; the finally block clears it in
                // every case.
                _isApplyingPersistedSimpleMode = true;
                IsSimpleMode = settings.IncomeTrackerSimpleMode;
            }
            catch
            {
                // Prefer fail-open UX: if settings can't be loaded, keep default in-memory state.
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
                // Loads the whole settings object, changes one value and saves it all back, so
                // other stored settings are kept.
                var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
                settings.IncomeTrackerSimpleMode = IsSimpleMode;
                await _settingsService.SaveAsync(settings).ConfigureAwait(true);
            }
            catch
            {
                // Silently ignore persistence errors; the value remains in memory.
            }
        }

        private async Task LoadPaycheckFallbackPreferenceAsync()
        {
            try
            {
                var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
                _isApplyingPersistedPaycheckFallback = true;
                // The key is the company id in "N" format (32 hex digits, no hyphens); a missing
                // key means the fallback stays enabled (false).
                DisableIncomePaycheckFallback = settings.IncomeDisablePaycheckFallbackByCompany.TryGetValue(_companyId.ToString("N"), out var disabled) && disabled;
            }
            catch
            {
                // Prefer fail-open behavior; keep in-memory state if settings are temporarily unavailable.
            }
            finally
            {
                _isApplyingPersistedPaycheckFallback = false;
            }
        }

        private async Task PersistPaycheckFallbackPreferenceAsync()
        {
            try
            {
                var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
                // Adds the company key if it is absent, otherwise overwrites it.
                settings.IncomeDisablePaycheckFallbackByCompany[_companyId.ToString("N")] = DisableIncomePaycheckFallback;
                await _settingsService.SaveAsync(settings).ConfigureAwait(true);
            }
            catch
            {
                // Silently ignore persistence errors. The user can retry and still see current UI state.
            }
        }

        /// <summary>
        /// Can throw; its callers either catch the exception (InitializeAsync) or still refresh in
        /// a finally block (ReloadAfterOverlaySavedAsync).
        /// </summary>
        private async Task LoadFilterOptionsAsync()
        {
            var filterOptions = await _aggregationService.GetFilterOptionsAsync(_companyId).ConfigureAwait(true);
            // ReplaceItems clears the seeded "All", so the lists hold exactly what the service
            // returns.
            ReplaceItems(Stores, filterOptions.Stores);
            ReplaceItems(Categories, filterOptions.Categories);
            ReplaceItems(PaymentMethods, filterOptions.PaymentMethods);
            // Each selection resets to "All" when the service list has it, otherwise to the first
            // entry, and to "All" when the list is empty. The user's earlier choices are therefore
            // dropped on every reload.
            SelectedStore = Stores.Contains("All") ? "All" : Stores.FirstOrDefault() ?? "All";
            SelectedCategory = Categories.Contains("All") ? "All" : Categories.FirstOrDefault() ?? "All";
            SelectedPaymentMethod = PaymentMethods.Contains("All") ? "All" : PaymentMethods.FirstOrDefault() ?? "All";
        }

        private async Task ApplyDatePresetAndRefreshAsync()
        {
            // Read once so every branch uses the same day.
            var today = System.DateTime.Today;
            switch (SelectedDatePreset)
            {
                case Services.Income.IncomeDateRangePreset.Today:
                    StartDate = today;
                    EndDate = today;
                    break;
                case Services.Income.IncomeDateRangePreset.ThisWeek:
                    // ISO week starts Monday
                    var daysFromWeekStart = ((int)today.DayOfWeek + 6) % 7;
                    // Example: on a Wednesday, ((3 + 6) % 7) = 2, so the range starts two days
                    // back on Monday; on a Sunday, ((0 + 6) % 7) = 6 goes back to the previous
                    // Monday.
                    StartDate = today.AddDays(-daysFromWeekStart);
                    EndDate = today;
                    break;
                case Services.Income.IncomeDateRangePreset.ThisMonth:
                    StartDate = new System.DateTime(today.Year, today.Month, 1);
                    EndDate = today;
                    break;
                // Custom keeps whatever dates the user entered.
                case Services.Income.IncomeDateRangePreset.Custom:
                    break;
                // Any other preset value falls back to the month-to-date range.
                default:
                    StartDate = new System.DateTime(today.Year, today.Month, 1);
                    EndDate = today;
                    break;
            }

            // The refresh always runs, even for Custom, so choosing a preset reloads the data at
            // once.
            await RefreshAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Single reload path: it builds the filter, gets the dashboard, computes the net summary,
        /// fills the comparison fields, charts and tables, and then animates the KPIs. Any
        /// exception stops the remaining steps and is shown in StatusMessage.
        /// </summary>
        private async Task RefreshAsync()
        {
            try
            {
                // IsBusy is cleared in the finally block, so a failed refresh never leaves the
                // view busy.
                IsBusy = true;
                StatusMessage = AppResources.IncomeTracker_StatusCalculating;
                // Built once and shared by the income query and the expense query, so both cover
                // the same range.
                var filter = BuildFilter();
                var dashboard = await _aggregationService.GetDashboardAsync(_companyId, filter).ConfigureAwait(true);
                // Runs before the KPI animation, so the net figures appear first while the KPI
                // values count up.
                await RefreshNetSummaryAsync(filter, dashboard).ConfigureAwait(true);
                // Stored so a later "Card:Peak" drill-down can filter to that day without another
                // query.
                _lastHighestRevenueDay = dashboard.Summary.HighestRevenueDay.Date;
                PriorPeriodIncomeDisplay = FormatCurrency(dashboard.Summary.PreviousPeriodTotalIncome);
                // Zero growth counts as positive.
                IsIncomeGrowthPositive = dashboard.Summary.GrowthPercent >= 0;
                // The sign argument adds "+" only for zero or positive growth; a negative value
                // already carries its minus from the number. Example: 12.5 gives "+" and 12.5,
                // while -4 gives an empty string and -4.
                IncomeComparisonSummary = System.String.Format(
                    AppResources.IncomeTracker_IncomeCompareLineFormat,
                    FormatCurrency(dashboard.Summary.TotalIncome),
                    FormatCurrency(dashboard.Summary.PreviousPeriodTotalIncome),
                    dashboard.Summary.GrowthPercent >= 0 ? "+" : System.String.Empty,
                    dashboard.Summary.GrowthPercent);
                PopulateCharts(dashboard);
                PopulateTables(dashboard);
                // Awaited, so the status message below changes only after the animation ends.
                await AnimateKpisAsync(dashboard.Summary).ConfigureAwait(true);
                StatusMessage = System.String.Format(AppResources.IncomeTracker_StatusUpdatedAtFormat, System.DateTime.Now);
            }
            catch (System.Exception ex)
            {
                StatusMessage = System.String.Format(AppResources.IncomeTracker_StatusFailedFormat, ex.Message);
            }
            finally
            {
                // Cleared whether the refresh succeeded or failed.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Chart collections are rebuilt from the dashboard lists in the same order; the trend
        /// labels use the captured culture's short month name and day.
        /// </summary>
        private void PopulateCharts(Services.Income.IncomeDashboardData dashboard)
        {
            // OccurredOn keeps the full date next to the formatted label.
            ReplaceItems(IncomeTrend, dashboard.Trend.Select(x => new LineChartPointItem
            {
                Label = x.Date.ToString("MMM dd", _culture),
                Value = x.Amount,
                OccurredOn = x.Date
            }));
            ReplaceItems(CategoryChart, dashboard.CategoryRows.Select(x => new ChartSegmentItem
            {
                Label = x.Category,
                Value = x.Amount
            }));
            ReplaceItems(StoreChart, dashboard.StoreRows.Select(x => new ChartSegmentItem
            {
                Label = x.Store,
                Value = x.Amount
            }));
            ReplaceItems(PaymentChart, dashboard.PaymentRows.Select(x => new ChartSegmentItem
            {
                Label = x.PaymentMethod,
                Value = x.Amount
            }));
        }

        /// <summary>
        /// Derives the net figures. Income comes from the dashboard already loaded, and expenses
        /// come from a fresh ledger query over the same dates, payment method and store.
        /// </summary>
        private async Task RefreshNetSummaryAsync(Services.Income.IncomeFilter incomeFilter, Services.Income.IncomeDashboardData incomeDashboard)
        {
            // The income category filter is not carried over: expense Category and Vendor are
            // always "All", so every expense in the range counts for the selected store and
            // payment method.
            var expenseFilter = new Services.Expenses.ExpenseFilter
            {
                StartDate = incomeFilter.StartDate,
                EndDate = incomeFilter.EndDate,
                Category = "All",
                Vendor = "All",
                PaymentMethod = incomeFilter.PaymentMethod,
                StoreLocation = incomeFilter.Store
            };

            var expenses = await _expenseLedgerService.GetEntriesAsync(_companyId, expenseFilter).ConfigureAwait(true);

            var totalIncome = incomeDashboard.Summary.TotalIncome;
            // An empty expense list sums to 0, which makes net profit equal total income.
            var totalExpense = expenses.Sum(x => x.Amount);
            var netProfit = totalIncome - totalExpense;
            // The margin is zero when income is zero or negative, which avoids dividing by zero.
            // Example: income 1000 and expenses 850 give profit 150 and margin 15.00%.
            var netMargin = totalIncome <= 0m ? 0m : (netProfit / totalIncome) * 100m;

            NetIncomeTotalDisplay = FormatCurrency(totalIncome);
            NetExpenseTotalDisplay = FormatCurrency(totalExpense);
            NetProfitDisplay = FormatCurrency(netProfit);
            NetMarginDisplay = $"{netMargin:N2}%";
            // The badge is chosen from the same margin that is shown as text.
            ApplyHealthBadge(netMargin);

            // The monthly trend is bucketed by the first day of each month so income and expenses
            // share one key per month.
            var incomeByMonth = incomeDashboard.MonthlyTrend
                .GroupBy(x => new System.DateTime(x.Date.Year, x.Date.Month, 1))
                .ToDictionary(g => g.Key, g => g.Sum(x => x.Amount));

            var expenseByMonth = expenses
                .GroupBy(x => new System.DateTime(x.ExpenseDate.Year, x.ExpenseDate.Month, 1))
                .ToDictionary(g => g.Key, g => g.Sum(x => x.Amount));

            // Takes the union of months from both sides in date order. Example: income in January
            // and February plus expenses in February and March give three points, and March shows
            // 0 minus that month's expenses.
            var allMonths = incomeByMonth.Keys.Concat(expenseByMonth.Keys)
                .Distinct()
                .OrderBy(x => x)
                .ToList();

            // A month missing from one side counts as 0 for that side.
            ReplaceItems(NetProfitTrend, allMonths.Select(month => new LineChartPointItem
            {
                Label = month.ToString("MMM yy", _culture),
                Value = (incomeByMonth.TryGetValue(month, out var inc) ? inc : 0m)
                        - (expenseByMonth.TryGetValue(month, out var exp) ? exp : 0m)
            }));
        }

        /// <summary>
        /// Picks the badge text and colors from the margin percentage, checking thresholds from
        /// high to low so the first match wins.
        /// </summary>
        private void ApplyHealthBadge(decimal netMargin)
        {
            // Example: a margin of exactly 20 is the top tier, while 19.99 falls to the next
            // check.
            if (netMargin >= 20m)
            {
                NetHealthBadgeText = AppResources.IncomeTracker_NetHealthHealthy;
                NetHealthBadgeBackground = "#EAF7EE";
                NetHealthBadgeForeground = "#1D7A3A";
                return;
            }

            // Covers margins from 8 up to, but not including, 20; for example 15 lands here.
            if (netMargin >= 8m)
            {
                NetHealthBadgeText = AppResources.IncomeTracker_NetHealthWatch;
                NetHealthBadgeBackground = "#FEF3C7";
                NetHealthBadgeForeground = "#92400E";
                return;
            }

            // Anything below 8, including the zero margin used when income is zero or negative,
            // gets the last tier.
            NetHealthBadgeText = AppResources.IncomeTracker_NetHealthRisk;
            NetHealthBadgeBackground = "#FDECEC";
            NetHealthBadgeForeground = "#A12622";
        }

        /// <summary>
        /// The table collections mirror the chart sources, one row per dashboard entry in the same
        /// order.
        /// </summary>
        private void PopulateTables(Services.Income.IncomeDashboardData dashboard)
        {
            ReplaceItems(DailyRows, dashboard.DailyRows.Select(x => new IncomeDailyRow
            {
                Date = x.Date,
                Amount = x.Amount
            }));
            ReplaceItems(CategoryRows, dashboard.CategoryRows.Select(x => new IncomeBreakdownRow
            {
                Name = x.Category,
                Amount = x.Amount
            }));
            ReplaceItems(StoreRows, dashboard.StoreRows.Select(x => new IncomeBreakdownRow
            {
                Name = x.Store,
                Amount = x.Amount
            }));
            ReplaceItems(PaymentRows, dashboard.PaymentRows.Select(x => new IncomeBreakdownRow
            {
                Name = x.PaymentMethod,
                Amount = x.Amount
            }));
        }

        /// <summary>
        /// Counts the four KPIs up from zero to their targets in 24 steps of about 16 ms each, so
        /// the animation takes at least roughly 384 ms.
        /// </summary>
        private async Task AnimateKpisAsync(Services.Income.IncomeSummary summary)
        {
            // The targets are written before the loop, so each step reads the values from this
            // refresh.
            _kpiTargets["total"] = summary.TotalIncome;
            _kpiTargets["avg"] = summary.AverageDailyIncome;
            _kpiTargets["proj"] = summary.ProjectedMonthEndIncome;
            _kpiTargets["growth"] = summary.GrowthPercent;
            // The peak day text is set once and not animated.
            HighestRevenueDayDisplay = $"{summary.HighestRevenueDay:MMM dd} ({summary.HighestRevenueAmount:N2})";
            for (var step = 1; step <= 24; step++)
            {
                // Step 24 gives a factor of exactly 1, so the final text equals the target.
                // Example: a total of 1200 shows 50 at step 1, 600 at step 12 and 1200 at step 24.
                var factor = step / 24m;
                TotalIncomeDisplay = FormatCurrency(_kpiTargets["total"] * factor);
                AverageDailyIncomeDisplay = FormatCurrency(_kpiTargets["avg"] * factor);
                ProjectedMonthEndDisplay = FormatCurrency(_kpiTargets["proj"] * factor);
                // Growth is animated as well; for example 10% shows 0.42% at the first step.
                IncomeGrowthDisplay = $"{(_kpiTargets["growth"] * factor):N2}%";
                // Resumes on the captured context so each set of display updates runs there.
                await System.Threading.Tasks.Task.Delay(16).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Opens the income drill.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public System.Threading.Tasks.Task OpenIncomeDrillAsync(object? parameter) => OpenDrillDownAsync(parameter);

        /// <summary>
        /// Loads every transaction that matches the current filter, then narrows the list and picks
        /// a title from the scope string ("Prefix:value"). The result opens as a detail overlay
        /// that closes itself through the callback.
        /// </summary>
        private async Task OpenDrillDownAsync(object? parameter)
        {
            // A null parameter gives a null scope, which keeps every item and uses the all-lines
            // title.
            var scope = parameter?.ToString();
            var filter = BuildFilter();
            var items = await _aggregationService.GetTransactionsAsync(_companyId, filter).ConfigureAwait(true);
            // Gets the default title first; the branches below may replace it.
            var title = ResolveIncomeDrillTitle(scope);
            if (!System.String.IsNullOrWhiteSpace(scope) && !System.String.Equals(scope, "All", System.StringComparison.OrdinalIgnoreCase))
            {
                if (scope.StartsWith("Date:", System.StringComparison.OrdinalIgnoreCase))
                {
                    // The text after "Date:" is trimmed and parsed with the invariant culture; if
                    // parsing fails, the items stay unfiltered and the default title is kept.
                    if (System.DateTime.TryParse(scope["Date:".Length..].Trim(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var day))
                    {
                        items = items.Where(x => x.TransactionDate.Date == day.Date).ToList();
                        title = System.String.Format(AppResources.IncomeTracker_DrillTitleDay, day.Date);
                    }
                }
                else if (scope.StartsWith("Category:", System.StringComparison.OrdinalIgnoreCase) || scope.StartsWith(AppResources.IncomeTracker_SegmentPrefixCategory + ":", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Takes the text after the first colon, so either the literal prefix or the
                    // localized one works. The value is compared as it stands, ignoring case; for
                    // example "Category:Sales" keeps the items whose category equals "Sales".
                    var value = scope[(scope.IndexOf(':') + 1)..];
                    items = items.Where(x => System.String.Equals(x.Category, value, System.StringComparison.OrdinalIgnoreCase)).ToList();
                }
                else if (scope.StartsWith("Store:", System.StringComparison.OrdinalIgnoreCase) || scope.StartsWith(AppResources.IncomeTracker_SegmentPrefixStore + ":", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Works like the category branch, matching the transaction store.
                    var value = scope[(scope.IndexOf(':') + 1)..];
                    items = items.Where(x => System.String.Equals(x.Store, value, System.StringComparison.OrdinalIgnoreCase)).ToList();
                }
                else if (scope.StartsWith("Payment:", System.StringComparison.OrdinalIgnoreCase) || scope.StartsWith(AppResources.IncomeTracker_SegmentPrefixPayment + ":", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Works like the category branch, matching the transaction payment method.
                    var value = scope[(scope.IndexOf(':') + 1)..];
                    items = items.Where(x => System.String.Equals(x.PaymentMethod, value, System.StringComparison.OrdinalIgnoreCase)).ToList();
                }
                else if (scope.StartsWith("Trend:", System.StringComparison.OrdinalIgnoreCase))
                {
                    // A trend point keeps every filtered item and changes only the title.
                    title = AppResources.IncomeTracker_DrillTitleTrendPoint;
                }
                else if (System.String.Equals(scope, "Card:Peak", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Compares against the peak day from the last refresh; if no refresh has
                    // succeeded, this is the construction day.
                    items = items.Where(x => x.TransactionDate.Date == _lastHighestRevenueDay).ToList();
                    title = System.String.Format(AppResources.IncomeTracker_DrillTitleDay, _lastHighestRevenueDay);
                }
            }

            // The detail panel receives the filter and export service along with the narrowed
            // items, and gets a close callback that clears the overlay.
            OverlayPanelViewModel = new IncomeDetailViewModel(
                title,
                items,
                filter,
                _exportService,
                () => OverlayPanelViewModel = null);
        }

        /// <summary>
        /// Maps a scope to a title. Blank or "All" gives the all-lines title, the five card keys
        /// get their own titles, and anything else gets the generic drill-down title.
        /// </summary>
        private static string ResolveIncomeDrillTitle(string? scope)
        {
            if (System.String.IsNullOrWhiteSpace(scope) ||
                System.String.Equals(scope, "All", System.StringComparison.OrdinalIgnoreCase))
            {
                return AppResources.IncomeTracker_DrillTitleAllLines;
            }
            // The switch needs exact, case-sensitive matches; for example "card:total" falls
            // through to the generic title.
            return scope switch
            {
                "Card:Total" => AppResources.IncomeTracker_DrillTitleCardTotal,
                "Card:Avg" => AppResources.IncomeTracker_DrillTitleCardAverage,
                "Card:Peak" => AppResources.IncomeTracker_DrillTitleCardPeak,
                "Card:Growth" => AppResources.IncomeTracker_DrillTitleCardGrowth,
                "Card:Proj" => AppResources.IncomeTracker_DrillTitleCardProjected,
                _ => AppResources.IncomeTracker_DrillDownTitle
            };
        }

        /// <summary>
        /// Both editing overlays receive OnOverlaySaved, so a save reloads the filter lists and the
        /// dashboard.
        /// </summary>
        private void OpenAddIncome()
        {
            OverlayPanelViewModel = new AddIncomeViewModel(
                _companyId,
                _aggregationService,
                OnOverlaySaved,
                () => OverlayPanelViewModel = null);
        }

        private void OpenIncomeTypeManager()
        {
            OverlayPanelViewModel = new IncomeTypeManagerViewModel(
                _companyId,
                _aggregationService,
                OnOverlaySaved,
                () => OverlayPanelViewModel = null);
        }

        private void OnOverlaySaved()
        {
            // The reload is started without waiting. The refresh runs after the filter options
            // finish loading, so it reads the current selections.
            _ = ReloadAfterOverlaySavedAsync();
        }

        /// <summary>
        /// The finally block makes the refresh run even when loading the filter options throws;
        /// RefreshAsync then reports its own outcome in StatusMessage.
        /// </summary>
        private async Task ReloadAfterOverlaySavedAsync()
        {
            try
            {
                await LoadFilterOptionsAsync().ConfigureAwait(true);
            }
            finally
            {
                await RefreshAsync().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Turns the current selections into a query filter; both the dashboard and the drill-down
        /// use it, so they cover the same data.
        /// </summary>
        private Services.Income.IncomeFilter BuildFilter()
        {
            var start = StartDate.Date;
            var end = EndDate.Date;
            // Reversed dates are swapped rather than rejected; for example a start on the 10th and
            // an end on the 1st become the 1st through the 10th.
            if (end < start)
            {
                (start, end) = (end, start);
            }

            // A blank or null selection becomes "All", so the services always receive a value.
            return new Services.Income.IncomeFilter
            {
                StartDate = start,
                EndDate = end,
                Store = string.IsNullOrWhiteSpace(SelectedStore) ? "All" : SelectedStore,
                Category = string.IsNullOrWhiteSpace(SelectedCategory) ? "All" : SelectedCategory,
                PaymentMethod = string.IsNullOrWhiteSpace(SelectedPaymentMethod) ? "All" : SelectedPaymentMethod
            };
        }

        private string FormatCurrency(decimal value)
        {
            // "C2" uses the captured culture's currency symbol and two decimals.
            return string.Format(_culture, "{0:C2}", value);
        }

        /// <summary>
        /// Updates the collection in place, so the getter-only properties keep the same instance;
        /// each Clear and Add raises its own change notification.
        /// </summary>
        private static void ReplaceItems<T>(System.Collections.ObjectModel.ObservableCollection<T> target, System.Collections.Generic.IEnumerable<T> source)
        {
            target.Clear();
            foreach (var item in source)
            {
                target.Add(item);
            }
        }
    }
}
