/*
 * Drives the audit trail screen for one company. Construction seeds every filter list with "All"
 * and starts a background load. That load fills the filter lists from the service, then runs the
 * same refresh that ApplyFiltersCommand triggers. A refresh builds a filter from the current
 * selections, replaces Entries and counts the KPI tiles up to their new totals. Opening an entry
 * fetches that record's history and sets DetailOverlayViewModel; HasDetailOverlay follows it, and
 * both the overlay's own close callback and CloseDetailCommand reset it to null.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Services.Audit;

namespace zendeDex.ViewModels.Audit;

public sealed class AuditTrailViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly string _companyName;
    private readonly AuditTrailService _service;
    private readonly AuditTrailExportService _exportService;
    private readonly Action _backToCenter;
    /// <summary>
    /// Captured once at construction, so the KPI number formatting ignores later culture changes on
    /// the thread.
    /// </summary>
    private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

    /// <summary>
    /// The default range runs from one month before today up to today, both at midnight.
    /// </summary>
    private DateTime _startDate = DateTime.Today.AddMonths(-1);
    private DateTime _endDate = DateTime.Today;
    private string _selectedUser = "All";
    private string _selectedModule = "All";
    private string _selectedAction = "All";
    private string _selectedStore = "All";
    private string _selectedRisk = "All";
    private string _selectedDevice = "All";
    private string _statusMessage = "Loading audit trail...";
    private string _totalChangesDisplay = "0";
    private string _highRiskDisplay = "0";
    private string _topUserDisplay = "-";
    private string _topModuleDisplay = "-";
    private string _flagsDisplay = "0";
    /// <summary>
    /// Holds the most recent successful load; a failed refresh leaves it and Entries unchanged.
    /// </summary>
    private AuditTrailData _latest = new();
    private AuditEntry? _selectedEntry;
    private object? _detailOverlayViewModel;

    /// <summary>
    /// Keyed "total", "risk" and "flags"; each refresh overwrites the targets before the count-up
    /// reads them.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, decimal> _kpiTargets = new();

    public AuditTrailViewModel(
        Guid companyId,
        string companyName,
        AuditTrailService service,
        AuditTrailExportService exportService,
        Action backToCenter,
        DateTime? initialStart = null,
        DateTime? initialEnd = null)
    {
        _companyId = companyId;
        _companyName = companyName;
        _service = service;
        _exportService = exportService;
        _backToCenter = backToCenter;

        // Date strips any time of day, so the caller's values match the default midnight-based
        // range.
        if (initialStart.HasValue)
        {
            _startDate = initialStart.Value.Date;
        }

        if (initialEnd.HasValue)
        {
            _endDate = initialEnd.Value.Date;
        }

        Users = new ObservableCollection<string> { "All" };
        Modules = new ObservableCollection<string> { "All" };
        Actions = new ObservableCollection<string> { "All" };
        Stores = new ObservableCollection<string> { "All" };
        RiskLevels = new ObservableCollection<string> { "All" };
        Devices = new ObservableCollection<string> { "All" };
        Entries = new ObservableCollection<AuditEntry>();

        BackCommand = new RelayCommand(() => _backToCenter());
        ApplyFiltersCommand = new AsyncRelayCommand(RefreshAsync);
        // Takes an object parameter so a row can pass its own entry; OpenDetailAsync falls back to
        // SelectedEntry when the parameter is not an AuditEntry.
        OpenDetailCommand = new AsyncRelayCommand<object?>(OpenDetailAsync);
        CloseDetailCommand = new RelayCommand(() => DetailOverlayViewModel = null);

        // Fire-and-forget: the constructor cannot await. A failed filter-option load keeps the
        // "All" lists and RefreshAsync still runs and reports failures in the status line.
        _ = InitializeAsync();
    }

    public ObservableCollection<string> Users { get; }
    public ObservableCollection<string> Modules { get; }
    public ObservableCollection<string> Actions { get; }
    public ObservableCollection<string> Stores { get; }
    public ObservableCollection<string> RiskLevels { get; }
    public ObservableCollection<string> Devices { get; }
    public ObservableCollection<AuditEntry> Entries { get; }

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

    public string SelectedUser
    {
        get => _selectedUser;
        set => SetProperty(ref _selectedUser, value);
    }

    public string SelectedModule
    {
        get => _selectedModule;
        set => SetProperty(ref _selectedModule, value);
    }

    public string SelectedAction
    {
        get => _selectedAction;
        set => SetProperty(ref _selectedAction, value);
    }

    public string SelectedStore
    {
        get => _selectedStore;
        set => SetProperty(ref _selectedStore, value);
    }

    public string SelectedRisk
    {
        get => _selectedRisk;
        set => SetProperty(ref _selectedRisk, value);
    }

    public string SelectedDevice
    {
        get => _selectedDevice;
        set => SetProperty(ref _selectedDevice, value);
    }

    public AuditEntry? SelectedEntry
    {
        get => _selectedEntry;
        set => SetProperty(ref _selectedEntry, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public string TotalChangesDisplay
    {
        get => _totalChangesDisplay;
        private set => SetProperty(ref _totalChangesDisplay, value);
    }

    public string HighRiskDisplay
    {
        get => _highRiskDisplay;
        private set => SetProperty(ref _highRiskDisplay, value);
    }

    public string TopUserDisplay
    {
        get => _topUserDisplay;
        private set => SetProperty(ref _topUserDisplay, value);
    }

    public string TopModuleDisplay
    {
        get => _topModuleDisplay;
        private set => SetProperty(ref _topModuleDisplay, value);
    }

    public string FlagsDisplay
    {
        get => _flagsDisplay;
        private set => SetProperty(ref _flagsDisplay, value);
    }

    public object? DetailOverlayViewModel
    {
        get => _detailOverlayViewModel;
        private set
        {
            // HasDetailOverlay is raised only when the value really changed, keeping the overlay
            // binding in step with the field.
            if (!SetProperty(ref _detailOverlayViewModel, value))
            {
                return;
            }

            OnPropertyChanged(nameof(HasDetailOverlay));
        }
    }

    public bool HasDetailOverlay => DetailOverlayViewModel != null;

    public ICommand BackCommand { get; }
    public ICommand ApplyFiltersCommand { get; }
    public ICommand OpenDetailCommand { get; }
    public ICommand CloseDetailCommand { get; }

    /// <summary>
    /// The filter lists must be filled before the first refresh, so the refresh is awaited after
    /// the options load rather than run beside it.
    /// </summary>
    private async Task InitializeAsync()
    {
        try
        {
            var options = await _service.GetFilterOptionsAsync(_companyId).ConfigureAwait(true);
            ReplaceItems(Users, options.Users);
            ReplaceItems(Modules, options.Modules);
            ReplaceItems(Actions, options.Actions);
            ReplaceItems(Stores, options.Stores);
            ReplaceItems(RiskLevels, options.RiskLevels);
            // The Devices list is filled from DevicesOrIps, matching the DeviceOrIp filter field.
            ReplaceItems(Devices, options.DevicesOrIps);
        }
        catch
        {
            // keep the "All" defaults; the refresh below reports any failure
        }

        await RefreshAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Any exception from fetching or animating is shown in the status line. Entries is replaced
    /// before the animation, so the list can already show new rows when the status reports a
    /// failure.
    /// </summary>
    private async Task RefreshAsync()
    {
        try
        {
            StatusMessage = "Loading audit entries...";
            var data = await _service.GetAuditDataAsync(_companyId, BuildFilter()).ConfigureAwait(true);
            _latest = data;

            ReplaceItems(Entries, _latest.Entries);
            await AnimateKpisAsync(_latest.Summary).ConfigureAwait(true);

            // The count uses N0, so 12345 entries reads as "12,345" under an English culture.
            StatusMessage = $"Loaded {Entries.Count:N0} audit entries.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to load audit trail: {ex.Message}";
        }
    }

    private async Task OpenDetailAsync(object? parameter)
    {
        // A parameter that is not an AuditEntry, including null, falls back to the grid's current
        // selection.
        var entry = parameter as AuditEntry ?? SelectedEntry;
        if (entry == null)
        {
            StatusMessage = "Select an audit entry first.";
            return;
        }

        try
        {
            // History is looked up by the entry's EntityType and EntityId, so the overlay shows
            // every change to that record, not just the filtered rows.
            var timeline = await _service.GetTimelineForRecordAsync(_companyId, entry.EntityType, entry.EntityId).ConfigureAwait(true);
            DetailOverlayViewModel = new AuditTrailDetailViewModel(
                _companyName,
                entry,
                timeline,
                _exportService,
                () => DetailOverlayViewModel = null);
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to load record history: {ex.Message}";
        }
    }

    /// <summary>
    /// Top user and module are set at once, while the three counts climb over 20 steps of 16 ms,
    /// roughly a third of a second. Each step shows target × i/20 rounded with decimal banker's
    /// rounding. For a total of 5, step 10 gives 2.5, which shows as 2, and step 20 lands exactly
    /// on 5, so the final display always equals the target.
    /// </summary>
    private async Task AnimateKpisAsync(AuditSummary summary)
    {
        _kpiTargets["total"] = summary.TotalChanges;
        _kpiTargets["risk"] = summary.HighRiskChanges;
        _kpiTargets["flags"] = summary.UnusualActivityFlags;
        TopUserDisplay = summary.UserWithMostChanges;
        TopModuleDisplay = summary.ModuleWithMostActivity;

        for (var i = 1; i <= 20; i++)
        {
            var t = i / 20m;
            TotalChangesDisplay = Math.Round(_kpiTargets["total"] * t, 0).ToString("N0", _culture);
            HighRiskDisplay = Math.Round(_kpiTargets["risk"] * t, 0).ToString("N0", _culture);
            FlagsDisplay = Math.Round(_kpiTargets["flags"] * t, 0).ToString("N0", _culture);
            await Task.Delay(16).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Both dates lose their time of day and are swapped if reversed; for example, a start of 10
    /// March with an end of 1 March becomes 1 March to 10 March. The selections, including "All",
    /// are passed through unchanged for the service to interpret.
    /// </summary>
    private AuditFilter BuildFilter()
    {
        var start = StartDate.Date;
        var end = EndDate.Date;
        if (end < start)
        {
            (start, end) = (end, start);
        }

        return new AuditFilter
        {
            StartDate = start,
            EndDate = end,
            User = SelectedUser,
            Module = SelectedModule,
            ActionType = SelectedAction,
            Store = SelectedStore,
            RiskLevel = SelectedRisk,
            DeviceOrIp = SelectedDevice
        };
    }

    /// <summary>
    /// Clears the target, then adds the items one at a time, so bound views see a reset followed by
    /// one add notification per item.
    /// </summary>
    private static void ReplaceItems<T>(ObservableCollection<T> target, System.Collections.Generic.IEnumerable<T> source)
    {
        target.Clear();
        foreach (var item in source)
        {
            target.Add(item);
        }
    }
}
