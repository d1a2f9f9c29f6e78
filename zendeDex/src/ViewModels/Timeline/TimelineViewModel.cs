/*
 * Shows a paged, filtered list of a company's timeline events from ITimelineService and passes the
 * chosen event to a TimelineEventDetailViewModel built from the snapshot and rollback services.
 * Each filter property and ZoomLevel starts a new load as soon as it changes, without awaiting it,
 * and a version counter lets only the newest load write into Events. RefreshAsync turns the
 * current filter state into a TimelineQuery, where the zoom level decides the page size and the
 * date filters are widened to whole days. Page moves only through the next and previous commands,
 * which change it and then reload.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models.Timeline;
using zendeDex.Services.Timeline;
using zendeDex.Services.Versioning;

namespace zendeDex.ViewModels.Timeline;

public sealed class TimelineViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly ITimelineService _timelineService;
    private readonly Action _close;

    private TimelineEvent? _selectedEvent;
    private TimelineEventType? _selectedEventType;
    private DateTime? _fromDate;
    private DateTime? _toDate;
    private TimelineZoomLevel _zoomLevel = TimelineZoomLevel.Month;
    private string _statusMessage = string.Empty;
    private string _searchKeyword = string.Empty;
    /// <summary>
    /// Text form of the event type filter; its setter translates it into SelectedEventType, which
    /// is what the query actually uses.
    /// </summary>
    private string _selectedEventTypeFilterText = "All";
    private string _entityTypeFilter = "All";
    private string _userFilter = string.Empty;
    private string _deviceFilter = string.Empty;
    private string _storeFilter = string.Empty;
    /// <summary>
    /// Starts at 1; PreviousPageAsync and its CanExecute keep it from going below 1.
    /// </summary>
    private int _page = 1;
    /// <summary>
    /// Incremented by each RefreshAsync; a load whose number no longer matches when its result
    /// arrives is discarded.
    /// </summary>
    private int _refreshVersion;

    public TimelineViewModel(Guid companyId, ITimelineService timelineService, ISnapshotService snapshotService, IRollbackService rollbackService, Action close)
    {
        _companyId = companyId;
        _timelineService = timelineService;
        _close = close;

        Events = [];
        ZoomLevels = new ObservableCollection<TimelineZoomLevel>(Enum.GetValues<TimelineZoomLevel>());
        // "All" followed by every TimelineEventType name, so each other entry parses back in
        // SelectedEventTypeFilterText.
        EventTypeFilters = new ObservableCollection<string>(new[] { "All" }.Concat(Enum.GetNames<TimelineEventType>()));
        // Any entry other than "All" is sent unchanged as the query's EntityName.
        EntityTypeFilters = new ObservableCollection<string> { "All", "Employee", "Company", "PayrollBatch", "BenefitPlan", "GarnishmentOrder", "Settings", "Submission", "Backup", "Recovery", "Sync" };
        // Created once and reused; the SelectedEvent setter pushes each new selection into it.
        DetailViewModel = new TimelineEventDetailViewModel(companyId, snapshotService, rollbackService, () => { });

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        NextPageCommand = new AsyncRelayCommand(NextPageAsync);
        // The Page setter invalidates commands so this button updates when the first page is
        // reached.
        PreviousPageCommand = new AsyncRelayCommand(PreviousPageAsync, _ => Page > 1);
        CloseCommand = new RelayCommand(_close);

        _ = RefreshAsync();
    }

    public ObservableCollection<TimelineEvent> Events { get; }

    public ObservableCollection<TimelineZoomLevel> ZoomLevels { get; }

    public ObservableCollection<string> EventTypeFilters { get; }

    public ObservableCollection<string> EntityTypeFilters { get; }

    public TimelineEventDetailViewModel DetailViewModel { get; }

    public TimelineEvent? SelectedEvent
    {
        get => _selectedEvent;
        set
        {
            // The detail view is updated only when the selection actually changes.
            if (SetProperty(ref _selectedEvent, value))
                DetailViewModel.SelectedEvent = value;
        }
    }

    public TimelineZoomLevel ZoomLevel
    {
        get => _zoomLevel;
        // The zoom level sets the page size, so a change reloads.
        set { if (SetProperty(ref _zoomLevel, value)) _ = RefreshAsync(); }
    }

    public string SearchKeyword
    {
        get => _searchKeyword;
        set { if (SetProperty(ref _searchKeyword, value)) _ = RefreshAsync(); }
    }

    public TimelineEventType? SelectedEventType
    {
        get => _selectedEventType;
        set { if (SetProperty(ref _selectedEventType, value)) _ = RefreshAsync(); }
    }

    public string SelectedEventTypeFilterText
    {
        get => _selectedEventTypeFilterText;
        set
        {
            if (!SetProperty(ref _selectedEventTypeFilterText, value)) return;
            // "All" in any letter case clears the event type filter.
            if (string.Equals(value, "All", StringComparison.OrdinalIgnoreCase))
            {
                SelectedEventType = null;
                return;
            }

            // Parsing ignores case; text that does not parse also gives null, so it filters like
            // "All" while the box keeps that text.
            SelectedEventType = Enum.TryParse<TimelineEventType>(value, true, out var t) ? t : null;
        }
    }

    public string EntityTypeFilter
    {
        get => _entityTypeFilter;
        set { if (SetProperty(ref _entityTypeFilter, value)) _ = RefreshAsync(); }
    }

    public string UserFilter
    {
        get => _userFilter;
        set { if (SetProperty(ref _userFilter, value)) _ = RefreshAsync(); }
    }

    public string DeviceFilter
    {
        get => _deviceFilter;
        set { if (SetProperty(ref _deviceFilter, value)) _ = RefreshAsync(); }
    }

    public string StoreFilter
    {
        get => _storeFilter;
        set { if (SetProperty(ref _storeFilter, value)) _ = RefreshAsync(); }
    }

    public DateTime? FromDate
    {
        get => _fromDate;
        set { if (SetProperty(ref _fromDate, value)) _ = RefreshAsync(); }
    }

    public DateTime? ToDate
    {
        get => _toDate;
        set { if (SetProperty(ref _toDate, value)) _ = RefreshAsync(); }
    }

    public int Page
    {
        get => _page;
        private set
        {
            if (SetProperty(ref _page, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public ICommand RefreshCommand { get; }
    public ICommand NextPageCommand { get; }
    public ICommand PreviousPageCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task RefreshAsync()
    {
        // The query mirrors the current properties: Quarter zoom asks for 500 events per page and
        // an unknown level falls back to 300; FromDate is cut to midnight, and ToDate becomes the
        // last tick of its day so that day's later events are included; blank text filters become
        // null and the rest are trimmed.
        var query = new TimelineQuery
        {
            Page = Page,
            PageSize = ZoomLevel switch
            {
                TimelineZoomLevel.Day => 100,
                TimelineZoomLevel.Week => 200,
                TimelineZoomLevel.Month => 300,
                TimelineZoomLevel.Quarter => 500,
                TimelineZoomLevel.Year => 800,
                _ => 300
            },
            FromUtc = FromDate?.Date,
            ToUtc = ToDate?.Date.AddDays(1).AddTicks(-1),
            EventType = SelectedEventType,
            EntityName = string.Equals(EntityTypeFilter, "All", StringComparison.OrdinalIgnoreCase) ? null : EntityTypeFilter,
            UserId = string.IsNullOrWhiteSpace(UserFilter) ? null : UserFilter.Trim(),
            DeviceId = string.IsNullOrWhiteSpace(DeviceFilter) ? null : DeviceFilter.Trim(),
            Store = string.IsNullOrWhiteSpace(StoreFilter) ? null : StoreFilter.Trim(),
            Keyword = string.IsNullOrWhiteSpace(SearchKeyword) ? null : SearchKeyword.Trim()
        };

        // Each filter setter starts a refresh without awaiting it, so several loads can overlap;
        // only the most recently started one fills the list.
        var version = ++_refreshVersion;
        var list = await _timelineService.GetTimelineAsync(_companyId, query);
        if (version != _refreshVersion)
            return;
        Events.Clear();
        foreach (var item in list)
            Events.Add(item);

        // This also updates DetailViewModel through the setter; it becomes null when the page is
        // empty.
        SelectedEvent = Events.FirstOrDefault();
        StatusMessage = $"Loaded {Events.Count} timeline event(s). Page {Page}.";
    }

    private async Task NextPageAsync()
    {
        // Page changes first so RefreshAsync reads the new value into the query.
        Page++;
        await RefreshAsync();
    }

    private async Task PreviousPageAsync()
    {
        // This repeats the CanExecute check so a direct call on page 1 does nothing.
        if (Page <= 1)
            return;

        Page--;
        await RefreshAsync();
    }
}
