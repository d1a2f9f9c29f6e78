using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Sync;
using zendeDex.Models.TimeTracking;
using zendeDex.Services;
using zendeDex.Services.Sync;
using zendeDex.Services.TimeTracking;
using zendeDex.Services.Ui;
using zendeDex.Services.Ui.Compat;

namespace zendeDex.ViewModels.TimeTracking;

/// <summary>
/// ViewModel for the timesheet editor, providing weekly timesheet loading,
/// time entry approval, and record locking.
/// </summary>
public sealed class TimesheetViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly IEmployeeService _employeeService;
    private readonly ITimesheetService _timesheetService;
    private readonly ITimeTrackingService _timeTrackingService;

    private Employee? _selectedEmployee;
    private DateTime _weekStart;
    private TimesheetSummary? _currentSummary;
    private TimeEntry? _selectedEntry;
    private RecordLock? _activeLock;
    private string? _ownedLockEntityId;
    private string _statusMessage = string.Empty;
    private bool _isReadOnlyLockMode;
    private string _lockBannerMessage = string.Empty;

    /// <summary>
    /// Initializes a new instance of <see cref="TimesheetViewModel"/>.
    /// </summary>
    public TimesheetViewModel(
        Guid companyId,
        IEmployeeService employeeService,
        ITimesheetService timesheetService,
        ITimeTrackingService timeTrackingService)
    {
        _companyId = companyId;
        _employeeService = employeeService;
        _timesheetService = timesheetService;
        _timeTrackingService = timeTrackingService;

        Employees = [];
        Entries = [];

        var today = DateTime.Today;
        // Steps back to the most recent Sunday, since DayOfWeek counts Sunday as 0; on a Sunday
        // the offset is zero and today is the week start. For example, Wednesday is 3, so three
        // days are subtracted.
        WeekStart = today.AddDays(-(int)today.DayOfWeek);

        // Loading needs an employee, because the lock key and the timesheet query are both built
        // from the selected employee's id.
        LoadWeekCommand = new AsyncRelayCommand(LoadWeekAsync, _ => SelectedEmployee is not null);
        // Approval stays disabled while the record is locked elsewhere; IsReadOnlyLockMode
        // re-raises CanExecute through InvalidateRequerySuggested so this predicate is checked
        // again.
        ApproveSelectedCommand = new AsyncRelayCommand(ApproveSelectedAsync,
            _ => SelectedEntry is not null && IsEditEnabled);
        RequestLockCommand = new AsyncRelayCommand(RequestLockAsync);

        // The lock service may be absent; the view model then never enters read-only mode, because
        // AcquireRecordLockAsync also returns early without it.
        if (App.LockService is not null)
        {
            App.LockService.LockChanged += OnLockChanged;
        }

        // Fire-and-forget load; a failure is caught inside it and shown in StatusMessage.
        _ = LoadEmployeesAsync();
    }

    // ── Observable collections ──

    /// <summary>Gets the available employees for selection.</summary>
    public ObservableCollection<Employee> Employees { get; }

    /// <summary>Gets the daily time entries for the selected week.</summary>
    public ObservableCollection<TimeEntry> Entries { get; }

    // ── Selection ──

    /// <summary>Gets or sets the currently selected employee.</summary>
    public Employee? SelectedEmployee
    {
        get => _selectedEmployee;
        set
        {
            if (SetProperty(ref _selectedEmployee, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    /// <summary>Gets or sets the week start date (Sunday).</summary>
    public DateTime WeekStart
    {
        get => _weekStart;
        // Only the date part is kept, so the lock key and the week query never carry a time of
        // day.
        set => SetProperty(ref _weekStart, value.Date);
    }

    /// <summary>Gets or sets the currently selected time entry.</summary>
    public TimeEntry? SelectedEntry
    {
        get => _selectedEntry;
        set
        {
            if (SetProperty(ref _selectedEntry, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    /// <summary>Gets the summary for the currently loaded week.</summary>
    public TimesheetSummary? CurrentSummary
    {
        get => _currentSummary;
        private set
        {
            // The hour totals are computed from CurrentSummary, so they are re-raised only when
            // the summary reference actually changes.
            if (SetProperty(ref _currentSummary, value))
            {
                OnPropertyChanged(nameof(TotalRegularHours));
                OnPropertyChanged(nameof(TotalOvertimeHours));
                OnPropertyChanged(nameof(PtoHours));
                OnPropertyChanged(nameof(SickHours));
                OnPropertyChanged(nameof(HolidayHours));
            }
        }
    }

    // ── Derived properties from CurrentSummary ──

    /// <summary>Gets the total regular hours for the displayed week.</summary>
    public decimal TotalRegularHours => CurrentSummary?.TotalRegularHours ?? 0m;

    /// <summary>Gets the total overtime hours for the displayed week.</summary>
    public decimal TotalOvertimeHours => CurrentSummary?.TotalOvertimeHours ?? 0m;

    /// <summary>Gets the total PTO hours for the displayed week.</summary>
    public decimal PtoHours => CurrentSummary?.PTOHours ?? 0m;

    /// <summary>Gets the total sick leave hours for the displayed week.</summary>
    public decimal SickHours => CurrentSummary?.SickHours ?? 0m;

    /// <summary>Gets the total holiday hours for the displayed week.</summary>
    public decimal HolidayHours => CurrentSummary?.HolidayHours ?? 0m;

    // ── Status ──

    /// <summary>Gets or sets a status message displayed in the UI.</summary>
    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>Gets a value indicating whether the timesheet is locked by another user (read-only mode).</summary>
    public bool IsReadOnlyLockMode
    {
        get => _isReadOnlyLockMode;
        private set
        {
            if (SetProperty(ref _isReadOnlyLockMode, value))
            {
                OnPropertyChanged(nameof(IsEditEnabled));
                OnPropertyChanged(nameof(LockIndicatorText));
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    /// <summary>Gets whether editing is enabled (not read-only).</summary>
    public bool IsEditEnabled => !IsReadOnlyLockMode;

    /// <summary>Gets the lock banner message shown when the timesheet is locked by another user.</summary>
    public string LockBannerMessage
    {
        get => _lockBannerMessage;
        private set => SetProperty(ref _lockBannerMessage, value);
    }

    /// <summary>Gets the lock indicator text.</summary>
    public string LockIndicatorText => IsReadOnlyLockMode ? "LOCKED" : "FREE";

    // ── Commands ──

    /// <summary>Gets the command to load the timesheet for the current week.</summary>
    public System.Windows.Input.ICommand LoadWeekCommand { get; }

    /// <summary>Gets the command to approve the selected time entry.</summary>
    public System.Windows.Input.ICommand ApproveSelectedCommand { get; }

    /// <summary>Gets the command to manually request a record lock.</summary>
    public System.Windows.Input.ICommand RequestLockCommand { get; }

    // ── Methods ──

    private async Task LoadEmployeesAsync()
    {
        try
        {
            var employees = await _employeeService.GetAllAsync(_companyId);
            Employees.Clear();
            // Only active employees are listed; the first of them is selected automatically, and if
            // none are active the list stays empty and no week is loaded.
            foreach (var employee in employees.Where(x => x.IsActive))
            {
                Employees.Add(employee);
            }

            SelectedEmployee = Employees.FirstOrDefault();
            if (SelectedEmployee is not null)
            {
                await LoadWeekAsync();
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Load failed: {ex.Message}";
        }
    }

    private async Task LoadWeekAsync()
    {
        if (SelectedEmployee is null)
        {
            return;
        }

        // The lock is taken before the data is read, so read-only mode is already set when the
        // entries are shown.
        await AcquireRecordLockAsync();

        var summary = await _timesheetService.GetWeeklyTimesheet(_companyId, SelectedEmployee.Id, WeekStart);
        CurrentSummary = summary;

        Entries.Clear();
        // Entries are shown in clock-in order, whatever order the service returns them in.
        foreach (var entry in summary.DailyEntries.OrderBy(x => x.ClockIn))
        {
            Entries.Add(entry);
        }

        StatusMessage = $"Loaded {summary.DailyEntries.Count} entry(s).";
    }

    private async Task ApproveSelectedAsync()
    {
        if (!IsEditEnabled)
        {
            StatusMessage = "Timesheet is locked by another user/device.";
            return;
        }

        if (SelectedEntry is null)
        {
            return;
        }

        // Approval is recorded under the operating-system user name, not the lock service's user
        // id.
        await _timeTrackingService.ApproveAsync(_companyId, SelectedEntry.EntryId, Environment.UserName);
        // The week is reloaded after approval so the entries and totals show the new state; this
        // also requests the lock again before the explicit release and reacquire that follows.
        await LoadWeekAsync();
        await ReleaseAndReacquireLockAsync();
    }

    private async Task RequestLockAsync()
    {
        // Only a manual request asks to override an expired lock; automatic acquisition on load
        // never does.
        await AcquireRecordLockAsync(requestOverrideIfExpired: true);
    }

    private async Task AcquireRecordLockAsync(bool requestOverrideIfExpired = false)
    {
        if (SelectedEmployee == null || App.LockService == null)
            return;

        // The lock key is the employee id as 32 hex digits without dashes, then "-", then the week
        // start as yyyyMMdd. OnLockChanged builds the same string, so both formats must stay
        // identical.
        string entityId = $"{SelectedEmployee!.Id:N}-{WeekStart:yyyyMMdd}";
        if (_activeLock is not null && _ownedLockEntityId is not null
            && !string.Equals(_ownedLockEntityId, entityId, StringComparison.OrdinalIgnoreCase))
        {
            await App.LockService.ReleaseLockAsync(_companyId, _activeLock.LockId);
            _ownedLockEntityId = null;
        }

        var result = await App.LockService.AcquireLockAsync(
            _companyId, "Timesheet", entityId,
            RecordLockType.Record, requestOverrideIfExpired: requestOverrideIfExpired);
        // The caller owns the lock only when both the device id and the user id match, ignoring
        // case. A granted result whose lock belongs to someone else still puts the screen in
        // read-only mode.
        var isLockOwner = result.Lock is not null
                          && string.Equals(result.Lock.LockedByDeviceId, App.LockService.DeviceId, StringComparison.OrdinalIgnoreCase)
                          && string.Equals(result.Lock.LockedByUserId, App.LockService.CurrentUserId, StringComparison.OrdinalIgnoreCase);
        _activeLock = result.Granted && isLockOwner ? result.Lock : null;
        _ownedLockEntityId = result.Granted && isLockOwner ? entityId : null;
        IsReadOnlyLockMode = !result.Granted || !isLockOwner;
        // The banner appears only when read-only mode comes with a known holder; a refusal with no
        // lock returned leaves read-only mode on but the banner empty.
        LockBannerMessage = IsReadOnlyLockMode && result.Lock is not null
            ? $"This record is currently being edited by {result.Lock.LockedByUserId} on {result.Lock.LockedByDeviceId}."
            : string.Empty;
    }

    private async Task ReleaseAndReacquireLockAsync()
    {
        // Releasing needs the lock id from a previous acquisition; without one this returns and no
        // new lock is requested.
        if (_activeLock is null || App.LockService is null || SelectedEmployee is null)
        {
            return;
        }

        await App.LockService.ReleaseLockAsync(_companyId, _activeLock.LockId);
        await AcquireRecordLockAsync();
    }

    private void OnLockChanged(object? sender, RecordLockChangedEventArgs e)
    {
        if (SelectedEmployee is null)
        {
            return;
        }

        // Events are filtered to this company, entity name and the current employee/week key;
        // notifications for other records are ignored.
        string entityId = $"{SelectedEmployee.Id:N}-{WeekStart:yyyyMMdd}";
        if (e.CompanyId != _companyId
            || !string.Equals(e.EntityName, "Timesheet", StringComparison.OrdinalIgnoreCase)
            || !string.Equals(e.EntityId, entityId, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // The event may be raised off the UI thread, so property changes are marshalled to the
        // dispatcher.
        WpfApplication.Current.Dispatcher.InvokeAsync(() =>
        {
            // A change that carries no lock, such as a release, leaves the current read-only state
            // as it is.
            if (e.Lock is null || App.LockService is null)
            {
                return;
            }

            var isLocallyOwned = string.Equals(e.Lock.LockedByDeviceId, App.LockService.DeviceId, StringComparison.OrdinalIgnoreCase)
                                 && string.Equals(e.Lock.LockedByUserId, App.LockService.CurrentUserId, StringComparison.OrdinalIgnoreCase);
            _activeLock = isLocallyOwned ? e.Lock : null;
            _ownedLockEntityId = isLocallyOwned ? entityId : null;
            IsReadOnlyLockMode = !isLocallyOwned;
            LockBannerMessage = IsReadOnlyLockMode
                ? $"This record is currently being edited by {e.Lock.LockedByUserId} on {e.Lock.LockedByDeviceId}."
                : string.Empty;
        });
    }
}
