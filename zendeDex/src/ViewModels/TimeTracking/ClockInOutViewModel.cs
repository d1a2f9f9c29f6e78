/*
 * Drives a clock-in/clock-out screen. It loads the company's active employees and tracks the
 * selected employee's open shift through ITimeTrackingService. Choosing an employee fetches that
 * employee's open shift, and the shift decides whether the break and lunch commands are enabled.
 * Clock-in and clock-out first check a PIN against the tail of the employee's stored SSN, then
 * call the service and refresh the shift and status text. A one-second DispatcherTimer
 * re-announces the shift duration so the bound display keeps ticking.
 */
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using System.Windows.Input;
using System.Windows.Threading;
using zendeDex.Models;
using zendeDex.Models.TimeTracking;
using zendeDex.Services;
using zendeDex.Services.TimeTracking;

namespace zendeDex.ViewModels.TimeTracking;

public sealed class ClockInOutViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly IEmployeeService _employeeService;
    private readonly ITimeTrackingService _timeTrackingService;
    private readonly Action _close;
    private readonly DispatcherTimer _timer;

    private Employee? _selectedEmployee;
    private TimeEntry? _openShift;
    private string _pin = string.Empty;
    private string _storeId = "Main";
    private TimeEntryType _selectedEntryType = TimeEntryType.Work;
    private bool _offlineMode;
    private string _statusMessage = "Ready.";

    public ClockInOutViewModel(Guid companyId, IEmployeeService employeeService, ITimeTrackingService timeTrackingService, Action close)
    {
        _companyId = companyId;
        _employeeService = employeeService;
        _timeTrackingService = timeTrackingService;
        _close = close;

        Employees = new();
        EntryTypes = new(Enum.GetValues<TimeEntryType>());

        // Clock in/out only need an employee to be enabled; the PIN is checked inside the
        // handlers, which return early and set StatusMessage on a mismatch.
        ClockInCommand = new AsyncRelayCommand(ClockInAsync, _ => SelectedEmployee is not null);
        ClockOutCommand = new AsyncRelayCommand(ClockOutAsync, _ => SelectedEmployee is not null);
        // Break and lunch handlers call the service directly and set no status; the null-forgiving
        // access relies on CanTrackBreakLunch, which is only true when a shift is open.
        StartBreakCommand = new AsyncRelayCommand(() => _timeTrackingService.StartBreakAsync(_companyId, SelectedEmployee!.Id), _ => CanTrackBreakLunch);
        EndBreakCommand = new AsyncRelayCommand(() => _timeTrackingService.EndBreakAsync(_companyId, SelectedEmployee!.Id), _ => CanTrackBreakLunch);
        StartLunchCommand = new AsyncRelayCommand(() => _timeTrackingService.StartLunchAsync(_companyId, SelectedEmployee!.Id), _ => CanTrackBreakLunch);
        EndLunchCommand = new AsyncRelayCommand(() => _timeTrackingService.EndLunchAsync(_companyId, SelectedEmployee!.Id), _ => CanTrackBreakLunch);
        SyncOfflineCommand = new AsyncRelayCommand(SyncOfflineAsync);
        CloseCommand = new RelayCommand(_close);

        _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        // Raising the change each second makes bindings re-read CurrentShiftDuration, which
        // recomputes elapsed time on every read.
        _timer.Tick += (_, _) => OnPropertyChanged(nameof(CurrentShiftDuration));
        _timer.Start();

        // Started without awaiting; load errors are caught inside LoadAsync and shown in
        // StatusMessage.
        _ = LoadAsync();
    }

    public ObservableCollection<Employee> Employees { get; }
    public ObservableCollection<TimeEntryType> EntryTypes { get; }

    public Employee? SelectedEmployee
    {
        get => _selectedEmployee;
        set
        {
            // Only on an actual change is the new employee's open shift fetched in the background
            // and command enablement re-queried.
            if (SetProperty(ref _selectedEmployee, value))
            {
                _ = LoadOpenShiftAsync();
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string Pin
    {
        get => _pin;
        set => SetProperty(ref _pin, value);
    }

    public string StoreId
    {
        get => _storeId;
        set => SetProperty(ref _storeId, value);
    }

    public TimeEntryType SelectedEntryType
    {
        get => _selectedEntryType;
        set => SetProperty(ref _selectedEntryType, value);
    }

    public bool OfflineMode
    {
        get => _offlineMode;
        set => SetProperty(ref _offlineMode, value);
    }

    public TimeEntry? OpenShift
    {
        get => _openShift;
        private set
        {
            if (SetProperty(ref _openShift, value))
            {
                OnPropertyChanged(nameof(CurrentShiftDuration));
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string CurrentShiftDuration
    {
        get
        {
            if (OpenShift is null)
            {
                return "No active shift";
            }

            // ClockIn is subtracted from UtcNow, so it is treated as UTC. Hours are the total, not
            // wrapped at 24: 27 h 5 min 9 s gives "27:05:09".
            var elapsed = DateTime.UtcNow - OpenShift.ClockIn;
            return $"{(int)elapsed.TotalHours:00}:{elapsed.Minutes:00}:{elapsed.Seconds:00}";
        }
    }

    /// <summary>
    /// Break and lunch tracking is only offered for Work entries with a shift open.
    /// </summary>
    public bool CanTrackBreakLunch => OpenShift is not null && SelectedEntryType == TimeEntryType.Work;

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public ICommand ClockInCommand { get; }
    public ICommand ClockOutCommand { get; }
    public ICommand StartBreakCommand { get; }
    public ICommand EndBreakCommand { get; }
    public ICommand StartLunchCommand { get; }
    public ICommand EndLunchCommand { get; }
    public ICommand SyncOfflineCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task LoadAsync()
    {
        try
        {
            var all = await _employeeService.GetAllAsync(_companyId);
            Employees.Clear();
            foreach (var employee in all.Where(x => x.IsActive))
            {
                Employees.Add(employee);
            }

            // Assigning through the setter loads this employee's open shift; an empty list assigns
            // null, which clears it.
            SelectedEmployee = Employees.FirstOrDefault();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Load failed: {ex.Message}";
        }
    }

    private async Task LoadOpenShiftAsync()
    {
        if (SelectedEmployee is null)
        {
            OpenShift = null;
            return;
        }

        OpenShift = await _timeTrackingService.GetOpenShiftAsync(_companyId, SelectedEmployee.Id);
        // CanTrackBreakLunch is derived and has no setter, so its change is announced here once
        // the shift is known.
        OnPropertyChanged(nameof(CanTrackBreakLunch));
    }

    private async Task ClockInAsync()
    {
        if (SelectedEmployee is null || !ValidatePin())
        {
            return;
        }

        var shift = await _timeTrackingService.ClockInAsync(_companyId, SelectedEmployee.Id, StoreId);
        // The entry type and sync flag (false in offline mode) are applied after the service
        // creates the shift and saved back with the employee's name and a reason. The open shift
        // is then re-read from the service rather than taken from the returned object.
        shift.EntryType = SelectedEntryType;
        shift.IsSynced = !OfflineMode;
        await _timeTrackingService.AddOrUpdateEntryAsync(_companyId, shift, SelectedEmployee.FullName, "Clock-in entry type update");
        OpenShift = await _timeTrackingService.GetOpenShiftAsync(_companyId, SelectedEmployee.Id);
        StatusMessage = $"Clocked in at {DateTime.Now:t}.";
    }

    private async Task ClockOutAsync()
    {
        if (SelectedEmployee is null || !ValidatePin())
        {
            return;
        }

        // A null result means the service found no open shift for this employee.
        var shift = await _timeTrackingService.ClockOutAsync(_companyId, SelectedEmployee.Id);
        if (shift is null)
        {
            StatusMessage = "No open shift found.";
            return;
        }

        OpenShift = null;
        StatusMessage = $"Clocked out. Regular: {shift.RegularHours:N2}, OT: {shift.OvertimeHours:N2}.";
    }

    private async Task SyncOfflineAsync()
    {
        await _timeTrackingService.SyncOfflineAsync(_companyId);
        StatusMessage = "Offline entries synced.";
    }

    private bool ValidatePin()
    {
        if (SelectedEmployee is null)
        {
            return false;
        }

        // The expected PIN is the trimmed SSN, cut to its last four characters when it has four or
        // more; shorter values are compared whole. Pin is compared exactly, without trimming.
        var expected = (SelectedEmployee.Ssn ?? string.Empty).Trim();
        if (expected.Length >= 4)
        {
            expected = expected[^4..];
        }

        // If no SSN on file, no PIN is required.
        if (string.IsNullOrWhiteSpace(expected))
        {
            return true;
        }

        if (Pin == expected)
        {
            return true;
        }

        StatusMessage = "PIN validation failed.";
        return false;
    }
}
