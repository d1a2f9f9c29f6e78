/*
 * Backs a manager screen for pending time entries. It loads them from ITimeTrackingService and
 * copies the selected entry into editable clock-in/out text, break and lunch fields. From there it
 * approves, rejects, corrects or adds entries, reloading the list after each action. Editing is
 * guarded by one record lock per company on this screen, held through App.LockService: it is
 * requested on every load, updated from LockChanged events and released on close. While another
 * user or device holds the lock, the screen is read-only and the action methods refuse with a
 * status message.
 */
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using System.Windows.Input;
using zendeDex.Models.TimeTracking;
using zendeDex.Models.Sync;
using zendeDex.Services;
using zendeDex.Services.TimeTracking;
using zendeDex.Services.Sync;
using zendeDex.Services.Ui.Compat;

namespace zendeDex.ViewModels.TimeTracking;

public sealed class TimesheetApprovalViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly ITimeTrackingService _timeTrackingService;
    private readonly IEmployeeService _employeeService;
    private readonly Action _close;
    private TimeEntry? _selectedEntry;
    private string _managerName = Environment.UserName;
    private string _approvalNote = string.Empty;
    /// <summary>
    /// These defaults show before any entry is selected: an eight-hour span ending now and a
    /// 30-minute lunch.
    /// </summary>
    private DateTime _editClockIn = DateTime.Now.AddHours(-8);
    private DateTime _editClockOut = DateTime.Now;
    private string _editClockInText = string.Empty;
    private string _editClockOutText = string.Empty;
    private int _editBreakMinutes = 0;
    private int _editLunchMinutes = 30;
    private string _statusMessage = string.Empty;
    private RecordLock? _activeLock;
    private bool _isReadOnlyLockMode;
    private string _lockBannerMessage = string.Empty;

    public TimesheetApprovalViewModel(Guid companyId, ITimeTrackingService timeTrackingService, IEmployeeService employeeService, Action close)
    {
        _companyId = companyId;
        _timeTrackingService = timeTrackingService;
        _employeeService = employeeService;
        _close = close;
        PendingEntries = new ObservableCollection<TimeEntry>();
        RefreshCommand = new AsyncRelayCommand(LoadPendingAsync);
        ApproveCommand = new AsyncRelayCommand(ApproveAsync, _ => SelectedEntry is not null);
        RejectCommand = new AsyncRelayCommand(RejectAsync, _ => SelectedEntry is not null);
        SaveCorrectionCommand = new AsyncRelayCommand(SaveCorrectionAsync, _ => SelectedEntry is not null);
        AddManualEntryCommand = new AsyncRelayCommand(AddManualAsync);
        // Closing releases this view's lock first; the task is started without awaiting so the
        // command returns at once.
        CloseCommand = new RelayCommand(() => _ = ReleaseAndCloseAsync());
        RequestLockCommand = new AsyncRelayCommand(RequestLockAsync);

        // Without a lock service no lock events arrive and AcquireRecordLockAsync returns at once,
        // so read-only mode stays off.
        if (App.LockService is not null)
        {
            App.LockService.LockChanged += OnLockChanged;
        }

        _ = LoadPendingAsync();
    }

    public ObservableCollection<TimeEntry> PendingEntries { get; }

    public TimeEntry? SelectedEntry
    {
        get => _selectedEntry;
        set
        {
            if (SetProperty(ref _selectedEntry, value))
            {
                if (value is not null)
                {
                    // Stored times are converted to local time for editing, and an entry with no
                    // clock-out uses the current time. The text fields are also set explicitly
                    // because the DateTime setters only rewrite text on a value change; otherwise
                    // text typed earlier would remain when the new entry has the same times.
                    EditClockIn = value.ClockIn.ToLocalTime();
                    EditClockOut = (value.ClockOut ?? DateTime.UtcNow).ToLocalTime();
                    EditClockInText = EditClockIn.ToString("yyyy-MM-dd HH:mm");
                    EditClockOutText = EditClockOut.ToString("yyyy-MM-dd HH:mm");
                    EditBreakMinutes = value.BreakMinutes;
                    EditLunchMinutes = value.LunchMinutes;
                }

                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string ManagerName { get => _managerName; set => SetProperty(ref _managerName, value); }
    public string ApprovalNote { get => _approvalNote; set => SetProperty(ref _approvalNote, value); }
    public DateTime EditClockIn
    {
        get => _editClockIn;
        set
        {
            // Keeps the text field, which the actions parse, in step with the DateTime value; the
            // format drops seconds.
            if (SetProperty(ref _editClockIn, value))
            {
                EditClockInText = value.ToString("yyyy-MM-dd HH:mm");
            }
        }
    }

    public DateTime EditClockOut
    {
        get => _editClockOut;
        set
        {
            if (SetProperty(ref _editClockOut, value))
            {
                EditClockOutText = value.ToString("yyyy-MM-dd HH:mm");
            }
        }
    }

    public string EditClockInText { get => _editClockInText; set => SetProperty(ref _editClockInText, value); }
    public string EditClockOutText { get => _editClockOutText; set => SetProperty(ref _editClockOutText, value); }
    public int EditBreakMinutes { get => _editBreakMinutes; set => SetProperty(ref _editBreakMinutes, value); }
    public int EditLunchMinutes { get => _editLunchMinutes; set => SetProperty(ref _editLunchMinutes, value); }
    public string StatusMessage { get => _statusMessage; set => SetProperty(ref _statusMessage, value); }
    /// <summary>
    /// Both edit enablement and the indicator text derive from this flag, so they are announced and
    /// commands re-queried on each change.
    /// </summary>
    public bool IsReadOnlyLockMode { get => _isReadOnlyLockMode; private set { if (SetProperty(ref _isReadOnlyLockMode, value)) { OnPropertyChanged(nameof(IsEditEnabled)); OnPropertyChanged(nameof(LockIndicatorText)); CommandManager.InvalidateRequerySuggested(); } } }
    public bool IsEditEnabled => !IsReadOnlyLockMode;
    public string LockBannerMessage { get => _lockBannerMessage; private set => SetProperty(ref _lockBannerMessage, value); }
    public string LockIndicatorText => IsReadOnlyLockMode ? "LOCKED" : "FREE";

    public ICommand RefreshCommand { get; }
    public ICommand ApproveCommand { get; }
    public ICommand RejectCommand { get; }
    public ICommand SaveCorrectionCommand { get; }
    public ICommand AddManualEntryCommand { get; }
    public ICommand CloseCommand { get; }
    public ICommand RequestLockCommand { get; }

    private async Task LoadPendingAsync()
    {
        try
        {
            // The lock is re-requested on every load, so each refresh and each reload after an
            // action also refreshes read-only mode. A lock failure lands in the same catch and
            // leaves the list unchanged.
            await AcquireRecordLockAsync();

            var items = await _timeTrackingService.GetPendingApprovalsAsync(_companyId);
            PendingEntries.Clear();
            foreach (var e in items) PendingEntries.Add(e);
            // Selecting the first entry refills the edit fields; an empty list selects null and
            // leaves the previous values in them.
            SelectedEntry = PendingEntries.FirstOrDefault();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Load failed: {ex.Message}";
        }
    }
    private async Task ApproveAsync()
    {
        // The commands' CanExecute only checks for a selected entry, so the lock state is enforced
        // here.
        if (!IsEditEnabled)
        {
            StatusMessage = "Timesheet approval is locked by another user/device.";
            return;
        }

        if (SelectedEntry is null) return;
        await _timeTrackingService.ApproveAsync(_companyId, SelectedEntry.EntryId, ManagerName);
        StatusMessage = "Entry approved.";
        await LoadPendingAsync();
    }

    private async Task RejectAsync()
    {
        if (!IsEditEnabled)
        {
            StatusMessage = "Timesheet approval is locked by another user/device.";
            return;
        }

        if (SelectedEntry is null) return;
        // Unlike approval, rejection passes the note to the service.
        await _timeTrackingService.RejectAsync(_companyId, SelectedEntry.EntryId, ManagerName, ApprovalNote);
        StatusMessage = "Entry rejected.";
        await LoadPendingAsync();
    }

    private async Task SaveCorrectionAsync()
    {
        if (!IsEditEnabled)
        {
            StatusMessage = "Timesheet approval is locked by another user/device.";
            return;
        }

        if (SelectedEntry is null) return;
        // Text fields are parsed first so typed times override the DateTime values; text that
        // fails to parse keeps the previous value.
        ParseEditDateTimes();

        // The correction is a new object that carries over the original EntryId, employee, store
        // and entry type, with status reset to Pending. Negative minutes become 0, so -15 becomes
        // 0. A non-empty note is appended as "Correction: ..." and trimmed, so an empty original
        // note leaves no leading space.
        var corrected = new TimeEntry
        {
            EntryId = SelectedEntry.EntryId,
            EmployeeId = SelectedEntry.EmployeeId,
            StoreId = SelectedEntry.StoreId,
            ClockIn = EditClockIn.ToUniversalTime(),
            ClockOut = EditClockOut.ToUniversalTime(),
            BreakMinutes = Math.Max(0, EditBreakMinutes),
            LunchMinutes = Math.Max(0, EditLunchMinutes),
            Notes = string.IsNullOrWhiteSpace(ApprovalNote) ? SelectedEntry.Notes : $"{SelectedEntry.Notes} Correction: {ApprovalNote}".Trim(),
            EntryType = SelectedEntry.EntryType,
            Status = TimeEntryStatus.Pending
        };

        // The manager name is passed as author, and the note, or "Manager correction" when blank,
        // as reason.
        await _timeTrackingService.AddOrUpdateEntryAsync(_companyId, corrected, ManagerName, string.IsNullOrWhiteSpace(ApprovalNote) ? "Manager correction" : ApprovalNote);
        StatusMessage = "Correction saved.";
        await LoadPendingAsync();
    }

    private async Task AddManualAsync()
    {
        if (!IsEditEnabled)
        {
            StatusMessage = "Timesheet approval is locked by another user/device.";
            return;
        }

        // The selected row serves as a template for employee, store and entry type; this code sets
        // no EntryId or Status on the new entry.
        if (SelectedEntry is null)
        {
            StatusMessage = "Select an existing row to use as template, or create entries from Clock In/Out.";
            return;
        }

        ParseEditDateTimes();
        // Trim removes the trailing space when the note is empty, leaving just "Manual manager
        // entry.".
        var entry = new TimeEntry
        {
            EmployeeId = SelectedEntry.EmployeeId,
            StoreId = SelectedEntry.StoreId,
            ClockIn = EditClockIn.ToUniversalTime(),
            ClockOut = EditClockOut.ToUniversalTime(),
            BreakMinutes = Math.Max(0, EditBreakMinutes),
            LunchMinutes = Math.Max(0, EditLunchMinutes),
            Notes = $"Manual manager entry. {ApprovalNote}".Trim(),
            EntryType = SelectedEntry.EntryType
        };
        await _timeTrackingService.AddOrUpdateEntryAsync(_companyId, entry, ManagerName, "Manager added missing entry");
        StatusMessage = "Manual entry added.";
        await LoadPendingAsync();
    }

    /// <summary>
    /// DateTime.TryParse uses the current culture. Text without an offset yields Unspecified kind,
    /// which ToUniversalTime later treats as local time.
    /// </summary>
    private void ParseEditDateTimes()
    {
        if (DateTime.TryParse(EditClockInText, out var clockIn))
        {
            EditClockIn = clockIn;
        }

        if (DateTime.TryParse(EditClockOutText, out var clockOut))
        {
            EditClockOut = clockOut;
        }
    }

    private async Task RequestLockAsync()
    {
        // Same acquisition as on load, but with the override-if-expired flag set.
        await AcquireRecordLockAsync(requestOverrideIfExpired: true);
    }

    private async Task AcquireRecordLockAsync(bool requestOverrideIfExpired = false)
    {
        if (App.LockService is null)
        {
            return;
        }

        // One entity per company covers the whole approval screen: the company Guid as 32 hex
        // digits without hyphens, plus "-approval". OnLockChanged matches events against the same
        // string, so the two must stay identical.
        var entityId = _companyId.ToString("N") + "-approval";
        var result = await App.LockService.AcquireLockAsync(_companyId, "TimesheetApproval", entityId, zendeDex.Models.Sync.RecordLockType.Record, null, requestOverrideIfExpired);

        // The lock counts as ours only when both device and user IDs match, ignoring case. A
        // granted result naming another holder still gives read-only mode, and the banner names
        // the holder only when lock details came back.
        var isSelf = result.Lock is not null
            && string.Equals(result.Lock.LockedByDeviceId, App.LockService.DeviceId, StringComparison.OrdinalIgnoreCase)
            && string.Equals(result.Lock.LockedByUserId, App.LockService.CurrentUserId, StringComparison.OrdinalIgnoreCase);
        _activeLock = result.Granted && isSelf ? result.Lock : null;

        IsReadOnlyLockMode = !result.Granted || !isSelf;
        LockBannerMessage = IsReadOnlyLockMode && result.Lock is not null
            ? $"This record is currently being edited by {result.Lock.LockedByUserId} on {result.Lock.LockedByDeviceId}."
            : string.Empty;
    }

    private async Task ReleaseAndCloseAsync()
    {
        if (_activeLock is not null && App.LockService is not null)
        {
            // Only a lock this view holds is released; the window closes either way.
            await App.LockService.ReleaseLockAsync(_companyId, _activeLock.LockId);
        }

        _close();
    }

    private void OnLockChanged(object? sender, RecordLockChangedEventArgs e)
    {
        // Ignores events for other companies, entity names or entity IDs.
        if (e.CompanyId != _companyId || !string.Equals(e.EntityName, "TimesheetApproval", StringComparison.OrdinalIgnoreCase) || !string.Equals(e.EntityId, $"{_companyId:N}-approval", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // Properties are set on the UI dispatcher so bindings and CommandManager see the changes
        // on the UI thread.
        WpfApplication.Current.Dispatcher.InvokeAsync(() =>
        {
            // Events without lock details change nothing.
            if (e.Lock is null || App.LockService is null)
            {
                return;
            }

            var selfLock = string.Equals(e.Lock.LockedByDeviceId, App.LockService.DeviceId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(e.Lock.LockedByUserId, App.LockService.CurrentUserId, StringComparison.OrdinalIgnoreCase);
            _activeLock = selfLock ? e.Lock : null;
            // The screen is read-only unless the lock is ours or the event reports it released or
            // expired; in those cases the banner is cleared and a foreign lock is no longer kept
            // in _activeLock.
            IsReadOnlyLockMode = !selfLock && e.EventType is not ("released" or "expired");
            LockBannerMessage = IsReadOnlyLockMode
                ? $"This record is currently being edited by {e.Lock.LockedByUserId} on {e.Lock.LockedByDeviceId}."
                : string.Empty;
        });
    }
}
