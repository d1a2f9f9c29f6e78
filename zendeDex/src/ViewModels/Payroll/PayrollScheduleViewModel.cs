/*
 * Lets the user edit a company's pay schedule, its first payroll date and whether scheduled
 * payroll is on, and previews the next run date. The constructor starts loading the company
 * without awaiting it, and until that finishes _company is null, so saving does nothing. Saving
 * writes the fields back through ICompanyService, then records an audit log entry and reports the
 * next estimated run. The schedule and unschedule commands flip IsPayrollScheduled and then save,
 * and each is enabled only while the flag is in the opposite state.
 */
using zendeDex.Models;
using zendeDex.Services;
using System.Windows.Input;

namespace zendeDex.ViewModels.Payroll;

public sealed class PayrollScheduleViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly ICompanyService _companyService;
    private readonly ICompanyShellNavigation _shell;
    private Company? _company;
    /// <summary>
    /// These defaults are shown until LoadAsync replaces them with the stored values, and because
    /// scheduled starts as true, only the unschedule command is enabled before loading.
    /// </summary>
    private CompanyPaySchedule _selectedPaySchedule = CompanyPaySchedule.Biweekly;
    private DateTime _firstPayrollDate = DateTime.Today;
    private bool _isPayrollScheduled = true;
    private string _statusMessage = string.Empty;

    public PayrollScheduleViewModel(
        Guid companyId,
        ICompanyService companyService,
        ICompanyShellNavigation shell)
    {
        _companyId = companyId;
        _companyService = companyService;
        _shell = shell;

        PaySchedules = new(Enum.GetValues<CompanyPaySchedule>());
        SaveCommand = new AsyncRelayCommand(SaveAsync);
        SchedulePayrollCommand = new AsyncRelayCommand(SchedulePayrollAsync, _ => !IsPayrollScheduled);
        UnschedulePayrollCommand = new AsyncRelayCommand(UnschedulePayrollAsync, _ => IsPayrollScheduled);
        BackCommand = new RelayCommand(() => _shell.ShowEmployeeList());

        // Started without awaiting, because LoadAsync catches its own exceptions and reports them
        // through StatusMessage.
        _ = LoadAsync();
    }

    public System.Collections.ObjectModel.ObservableCollection<CompanyPaySchedule> PaySchedules { get; }

    public CompanyPaySchedule SelectedPaySchedule
    {
        get => _selectedPaySchedule;
        set
        {
            // The estimated run date depends on both the schedule and the first date, so both
            // setters raise its change notification.
            if (SetProperty(ref _selectedPaySchedule, value))
                OnPropertyChanged(nameof(NextEstimatedRunDate));
        }
    }

    public DateTime FirstPayrollDate
    {
        get => _firstPayrollDate;
        set
        {
            // The time of day is dropped before storing, so values that differ only in time count
            // as equal and raise no notification.
            if (SetProperty(ref _firstPayrollDate, value.Date))
                OnPropertyChanged(nameof(NextEstimatedRunDate));
        }
    }

    public bool IsPayrollScheduled
    {
        get => _isPayrollScheduled;
        set
        {
            if (SetProperty(ref _isPayrollScheduled, value))
            {
                OnPropertyChanged(nameof(PayrollScheduleStatusBadgeText));
                // WPF re-queries CanExecute only on certain input events, so this call makes the
                // schedule and unschedule buttons refresh right after a change made in code.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public DateTime NextEstimatedRunDate =>
        CalculateNextRunDate(SelectedPaySchedule, FirstPayrollDate, DateTime.Today);

    public string PayrollScheduleStatusBadgeText =>
        IsPayrollScheduled ? "Scheduled: ON" : "Scheduled: OFF";

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public ICommand SaveCommand { get; }
    public ICommand SchedulePayrollCommand { get; }
    public ICommand UnschedulePayrollCommand { get; }
    public ICommand BackCommand { get; }

    private async Task LoadAsync()
    {
        try
        {
            _company = await _companyService.GetByIdAsync(_companyId);
            if (_company is null)
            {
                StatusMessage = "Company was not found.";
                return;
            }

            SelectedPaySchedule = _company.PaySchedule;
            // A company with no stored first payroll date starts from today.
            FirstPayrollDate = (_company.FirstPayrollDate ?? DateTime.Today).Date;
            IsPayrollScheduled = _company.AutoCreateDraftOnRunDate;
            StatusMessage = "Configure payroll scheduling defaults for this company.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not load payroll schedule: " + ex.Message;
        }
    }

    private async Task SaveAsync()
    {
        // Before loading completes, or when the company was not found, nothing is saved and no
        // message is shown.
        if (_company is null)
            return;

        _company.PaySchedule = SelectedPaySchedule;
        _company.FirstPayrollDate = FirstPayrollDate;
        // The year is stored as a separate field, derived from the chosen date.
        _company.FirstPayrollYear = FirstPayrollDate.Year;
        _company.AutoCreateDraftOnRunDate = IsPayrollScheduled;
        _company.UpdatedAt = DateTime.UtcNow;
        await _companyService.UpdateAsync(_company);

        // The audit entry is written only after the update call returns, and ChangedBy is the
        // operating-system user name.
        await _companyService.AddAuditLogAsync(new CompanyAuditLog
        {
            Id = Guid.NewGuid(),
            CompanyId = _company.Id,
            Action = "PayrollScheduleUpdated",
            ChangedBy = Environment.UserName,
            Details =
                $"Pay schedule set to {SelectedPaySchedule}; first payroll date set to {FirstPayrollDate:d}; scheduled payroll {(IsPayrollScheduled ? "enabled" : "disabled")}."
        });

        var scheduleState = IsPayrollScheduled ? "ON" : "OFF";
        StatusMessage = $"Payroll schedule saved. Next estimated run: {NextEstimatedRunDate:d}. Scheduled payroll: {scheduleState}.";
    }

    private async Task SchedulePayrollAsync()
    {
        // The flag changes even when SaveAsync then returns early because no company is loaded.
        IsPayrollScheduled = true;
        await SaveAsync();
    }

    private async Task UnschedulePayrollAsync()
    {
        IsPayrollScheduled = false;
        await SaveAsync();
    }

    private static DateTime CalculateNextRunDate(CompanyPaySchedule schedule, DateTime anchorDate, DateTime today)
    {
        var next = anchorDate.Date;
        var cursor = today.Date;

        // An anchor that falls today or in the future is itself the next run.
        if (next >= cursor)
            return next;

        // Capped at 500 steps, so if the anchor is too old for 500 steps to reach today (over nine
        // years when weekly), today is returned instead. For example, biweekly with an anchor 20
        // days ago steps to 6 days ago, then to 8 days ahead, which is returned.
        for (var i = 0; i < 500; i++)
        {
            // Monthly steps are recomputed from the anchor rather than from the previous result,
            // so an anchor on the 31st comes back to the 31st after a shorter month instead of
            // drifting earlier. Semi-monthly is approximated as 15 days, and any other schedule
            // steps like biweekly.
            next = schedule switch
            {
                CompanyPaySchedule.Weekly => next.AddDays(7),
                CompanyPaySchedule.Biweekly => next.AddDays(14),
                CompanyPaySchedule.SemiMonthly => next.AddDays(15),
                CompanyPaySchedule.Monthly => anchorDate.Date.AddMonths(i + 1),
                _ => next.AddDays(14)
            };

            if (next >= cursor)
                return next;
        }

        return cursor;
    }
}
