/*
 * Drives the accounting close screen for one company id: period locks, integrity scans,
 * auto-repairs, a close-readiness gate and exports of scan run history. The constructor starts
 * `InitializeAsync` without awaiting it; that loads locks, then history, then the KPI counters.
 * Action methods share one shape: set `IsBusy`, call a service, refresh the affected collections
 * where needed, write a success text or the exception message to `StatusMessage`, and clear
 * `IsBusy` in finally. `IsBusy`, `OperatorRole` and the collection contents feed command
 * CanExecute predicates, so changes to them call `CommandManager.InvalidateRequerySuggested`. A
 * small generic async command at the end carries the clicked lock row into the unlock handler.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Input;
using System.Globalization;
using zendeDex.Models.Accounting;
using zendeDex.Services.Accounting;
using zendeDex.Services.Payroll;
using zendeDex.Ui;

namespace zendeDex.ViewModels.Reports;

public sealed class AccountingCloseIntegrityViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly string _companyName;
    private readonly AccountingPeriodLockService _lockService;
    private readonly AccountingIntegrityService _integrityService;
    private readonly AccountingIntegrityExportService _exportService;
    private readonly Action _backToCenter;
    private bool _isBusy;
    /// <summary>
    /// Culture for the N0 formatting of the KPI counters and the readiness score.
    /// </summary>
    private readonly CultureInfo _culture = AppFormatCulture.Number;

    /// <summary>
    /// The lock range defaults to the first day of the current month through today.
    /// </summary>
    private DateTime _lockStartDate = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateTime _lockEndDate = DateTime.Today;
    private string _lockReason = "Period closed.";
    /// <summary>
    /// Also used as the "run by" name for scans. When it is blank, every service call substitutes
    /// "System"; otherwise the value is trimmed.
    /// </summary>
    private string _lockBy = Environment.UserName;
    /// <summary>
    /// The scan range defaults to one month back through today; the constructor can replace either
    /// end.
    /// </summary>
    private DateTime _scanStartDate = DateTime.Today.AddMonths(-1);
    private DateTime _scanEndDate = DateTime.Today;
    private string _statusMessage = "Loading accounting close controls...";
    private string _lockCountDisplay = "0";
    private string _criticalCountDisplay = "0";
    private string _warningCountDisplay = "0";
    private string _lastRunDisplay = "-";
    private string _readinessStatus = "Not evaluated";
    private string _readinessScoreDisplay = "-";
    private string _readinessSummary = "Run readiness gate to evaluate if period close is safe.";
    /// <summary>
    /// Starts on a role that passes `CanManageControls`, so the lock and repair commands start
    /// enabled.
    /// </summary>
    private string _operatorRole = "Accountant";

    public AccountingCloseIntegrityViewModel(
        Guid companyId,
        string companyName,
        AccountingPeriodLockService lockService,
        AccountingIntegrityService integrityService,
        AccountingIntegrityExportService exportService,
        Action backToCenter,
        DateTime? initialStart = null,
        DateTime? initialEnd = null)
    {
        _companyId = companyId;
        _companyName = companyName;
        _lockService = lockService;
        _integrityService = integrityService;
        _exportService = exportService;
        _backToCenter = backToCenter;

        // Only the date part is kept, so any time of day is dropped; the lock dates get no such
        // trimming.
        if (initialStart.HasValue)
        {
            _scanStartDate = initialStart.Value.Date;
        }

        if (initialEnd.HasValue)
        {
            _scanEndDate = initialEnd.Value.Date;
        }

        // These collections start empty and are refilled in place by `ReplaceItems`, so bindings
        // keep the same instances.
        PeriodLocks = [];
        IntegrityIssues = [];
        RunHistory = [];
        ReadinessBlockers = [];
        ReadinessRecommendations = [];
        // Of these five roles, the first three pass `CanManageControls`.
        OperatorRoles = ["Accountant", "Owner", "Admin", "Reviewer", "Client"];

        BackCommand = new RelayCommand(() => _backToCenter());
        // Lock, unlock and auto-repair need a management role. Scan and readiness only need the
        // screen to be idle. The exports need at least one history run, and that condition is
        // re-checked only when a requery is raised, which `ReplaceItems` does.
        AddLockCommand = new AsyncRelayCommand(AddLockAsync, _ => !IsBusy && CanManageControls);
        // Uses the generic command below because the handler needs the row passed as the command
        // parameter.
        UnlockLockCommand = new AccountingCloseAsyncRelayCommand<object>(UnlockLockAsync, _ => !IsBusy && CanManageControls);
        RunIntegrityScanCommand = new AsyncRelayCommand(RunIntegrityScanAsync, _ => !IsBusy);
        RunReadinessGateCommand = new AsyncRelayCommand(RunReadinessGateAsync, _ => !IsBusy);
        ApplyAutoRepairsCommand = new AsyncRelayCommand(ApplyAutoRepairsAsync, _ => !IsBusy && CanManageControls);
        ExportHistoryCsvCommand = new AsyncRelayCommand(ExportHistoryCsvAsync, _ => !IsBusy && RunHistory.Count > 0);
        ExportHistoryPdfCommand = new AsyncRelayCommand(ExportHistoryPdfAsync, _ => !IsBusy && RunHistory.Count > 0);

        // The task is discarded, but `InitializeAsync` catches its own exceptions and reports them
        // through `StatusMessage`. `IsBusy` is not set while it runs, so commands stay available
        // during loading.
        _ = InitializeAsync();
    }

    public ObservableCollection<AccountingPeriodLockRow> PeriodLocks { get; }
    public ObservableCollection<AccountingIntegrityIssue> IntegrityIssues { get; }
    public ObservableCollection<AccountingIntegrityRun> RunHistory { get; }
    public ObservableCollection<string> ReadinessBlockers { get; }
    public ObservableCollection<string> ReadinessRecommendations { get; }
    public IReadOnlyList<string> OperatorRoles { get; }

    public DateTime LockStartDate
    {
        get => _lockStartDate;
        set => SetProperty(ref _lockStartDate, value);
    }

    public DateTime LockEndDate
    {
        get => _lockEndDate;
        set => SetProperty(ref _lockEndDate, value);
    }

    public string LockReason
    {
        get => _lockReason;
        set => SetProperty(ref _lockReason, value);
    }

    public string LockBy
    {
        get => _lockBy;
        set => SetProperty(ref _lockBy, value);
    }

    public DateTime ScanStartDate
    {
        get => _scanStartDate;
        set => SetProperty(ref _scanStartDate, value);
    }

    public DateTime ScanEndDate
    {
        get => _scanEndDate;
        set => SetProperty(ref _scanEndDate, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public string LockCountDisplay
    {
        get => _lockCountDisplay;
        private set => SetProperty(ref _lockCountDisplay, value);
    }

    public string CriticalCountDisplay
    {
        get => _criticalCountDisplay;
        private set => SetProperty(ref _criticalCountDisplay, value);
    }

    public string WarningCountDisplay
    {
        get => _warningCountDisplay;
        private set => SetProperty(ref _warningCountDisplay, value);
    }

    public string LastRunDisplay
    {
        get => _lastRunDisplay;
        private set => SetProperty(ref _lastRunDisplay, value);
    }

    public string ReadinessStatus
    {
        get => _readinessStatus;
        private set => SetProperty(ref _readinessStatus, value);
    }

    public string ReadinessScoreDisplay
    {
        get => _readinessScoreDisplay;
        private set => SetProperty(ref _readinessScoreDisplay, value);
    }

    public string ReadinessSummary
    {
        get => _readinessSummary;
        private set => SetProperty(ref _readinessSummary, value);
    }

    public string OperatorRole
    {
        get => _operatorRole;
        set
        {
            // When `SetProperty` reports no change, the dependent notifications and the requery
            // are skipped.
            if (!SetProperty(ref _operatorRole, value))
            {
                return;
            }

            // These three members are computed from `OperatorRole` with no backing fields, so they
            // need manual notifications. The requery makes the role-gated buttons re-evaluate.
            OnPropertyChanged(nameof(CanManageControls));
            OnPropertyChanged(nameof(RoleAccessBadge));
            OnPropertyChanged(nameof(RoleAccessMessage));
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// The comparison ignores case, so "admin" passes. "Reviewer", "Client" and any other string
    /// get read-only access.
    /// </summary>
    public bool CanManageControls =>
        OperatorRole.Equals("Accountant", StringComparison.OrdinalIgnoreCase) ||
        OperatorRole.Equals("Owner", StringComparison.OrdinalIgnoreCase) ||
        OperatorRole.Equals("Admin", StringComparison.OrdinalIgnoreCase);

    public string RoleAccessBadge => CanManageControls ? "Management Access" : "Read-Only Access";

    public string RoleAccessMessage => CanManageControls
        ? "You can lock/unlock periods and run auto-repairs."
        : "Current role cannot lock/unlock periods or run auto-repairs. Switch to Accountant, Owner, or Admin.";

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            // Only a real change triggers the requery that enables or disables every busy-gated
            // command.
            if (!SetProperty(ref _isBusy, value))
            {
                return;
            }

            CommandManager.InvalidateRequerySuggested();
        }
    }

    public ICommand BackCommand { get; }
    public ICommand AddLockCommand { get; }
    public ICommand UnlockLockCommand { get; }
    public ICommand RunIntegrityScanCommand { get; }
    public ICommand RunReadinessGateCommand { get; }
    public ICommand ApplyAutoRepairsCommand { get; }
    public ICommand ExportHistoryCsvCommand { get; }
    public ICommand ExportHistoryPdfCommand { get; }

    private async Task InitializeAsync()
    {
        try
        {
            // Locks load first because `RefreshHistoryAsync` ends with `AnimateKpisAsync`, which
            // counts locked rows in `PeriodLocks`.
            await RefreshLocksAsync().ConfigureAwait(true);
            await RefreshHistoryAsync().ConfigureAwait(true);
            StatusMessage = "Accounting close controls ready.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to load accounting close controls: {ex.Message}";
        }
    }

    private async Task AddLockAsync()
    {
        try
        {
            IsBusy = true;
            StatusMessage = "Saving period lock...";

            // Dates and reason go to the service unvalidated. The acting role is passed along with
            // the author name, which uses the same "System" fallback as the scans.
            await _lockService.UpsertLockAsync(
                _companyId,
                LockStartDate,
                LockEndDate,
                LockReason,
                string.IsNullOrWhiteSpace(LockBy) ? "System" : LockBy.Trim(),
                OperatorRole).ConfigureAwait(true);

            // Only the lock list is reloaded. `LockCountDisplay` keeps its old value until the
            // next history refresh, scan or repair animates the KPIs again.
            await RefreshLocksAsync().ConfigureAwait(true);
            StatusMessage = $"Locked period {LockStartDate:yyyy-MM-dd} to {LockEndDate:yyyy-MM-dd}.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to save lock: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task UnlockLockAsync(object? parameter)
    {
        // Any parameter that is not a lock row, null included, is ignored silently without
        // touching `IsBusy`.
        if (parameter is not AccountingPeriodLockRow row)
        {
            return;
        }

        try
        {
            IsBusy = true;
            StatusMessage = "Unlocking period...";
            await _lockService.UnlockAsync(_companyId, row.Id, OperatorRole).ConfigureAwait(true);
            await RefreshLocksAsync().ConfigureAwait(true);
            // The message uses the dates of the row that was clicked, not the editable lock dates.
            StatusMessage = $"Unlocked period {row.StartDate:yyyy-MM-dd} to {row.EndDate:yyyy-MM-dd}.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to unlock period: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task RunIntegrityScanAsync()
    {
        try
        {
            IsBusy = true;
            StatusMessage = "Running integrity scan...";

            // The scan's issues fill the grid directly. The KPI counters come from the reloaded
            // history, not from this report.
            var report = await _integrityService.RunAndStoreAsync(
                _companyId,
                ScanStartDate,
                ScanEndDate,
                string.IsNullOrWhiteSpace(LockBy) ? "System" : LockBy.Trim()).ConfigureAwait(true);

            ReplaceItems(IntegrityIssues, report.Issues);
            await RefreshHistoryAsync().ConfigureAwait(true);
            // The KPIs animate twice here: once inside `RefreshHistoryAsync` and again now. Each
            // pass runs 16 frames of at least 16 ms.
            await AnimateKpisAsync().ConfigureAwait(true);
            StatusMessage = $"Scan complete: {report.CriticalCount} critical, {report.WarningCount} warning.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Integrity scan failed: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task ApplyAutoRepairsAsync()
    {
        try
        {
            IsBusy = true;
            StatusMessage = "Applying auto-repairs...";

            var fixedCount = await _integrityService.ApplyAutoRepairsAsync(
                _companyId,
                ScanStartDate,
                ScanEndDate,
                OperatorRole).ConfigureAwait(true);

            // After repairing, the same range is scanned again, so the issue grid shows what
            // remains. `fixedCount` comes only from the repair call.
            var report = await _integrityService.RunAndStoreAsync(
                _companyId,
                ScanStartDate,
                ScanEndDate,
                string.IsNullOrWhiteSpace(LockBy) ? "System" : LockBy.Trim()).ConfigureAwait(true);

            ReplaceItems(IntegrityIssues, report.Issues);
            await RefreshHistoryAsync().ConfigureAwait(true);
            await AnimateKpisAsync().ConfigureAwait(true);
            StatusMessage = $"Auto-repair complete. Fixed {fixedCount:N0} item(s).";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Auto-repair failed: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task RunReadinessGateAsync()
    {
        try
        {
            IsBusy = true;
            StatusMessage = "Evaluating close readiness gate...";

            // The readiness check fills only the readiness fields; issues, history and KPIs are
            // left as they were.
            var result = await _integrityService.EvaluateCloseReadinessAsync(
                _companyId,
                ScanStartDate,
                ScanEndDate).ConfigureAwait(true);

            ReadinessStatus = result.Status;
            ReadinessScoreDisplay = result.Score.ToString("N0", _culture);
            // Unlike `ReadinessScoreDisplay`, the interpolated Score here uses the current
            // culture's default formatting.
            ReadinessSummary = $"Status={result.Status}; Score={result.Score}; Critical={result.CriticalCount}; Warning={result.WarningCount}; ActiveLocks={result.ActiveLockCount}";

            ReplaceItems(ReadinessBlockers, result.Blockers);
            ReplaceItems(ReadinessRecommendations, result.Recommendations);
            StatusMessage = $"Readiness gate evaluated: {result.Status} ({result.Score:N0}).";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Readiness gate failed: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task RefreshLocksAsync()
    {
        var locks = await _lockService.GetLocksAsync(_companyId).ConfigureAwait(true);
        // No KPI update happens here; callers that need one go through `RefreshHistoryAsync` or
        // call `AnimateKpisAsync` themselves.
        ReplaceItems(PeriodLocks, locks);
    }

    private async Task RefreshHistoryAsync()
    {
        var runs = await _integrityService.GetHistoryAsync(_companyId).ConfigureAwait(true);
        ReplaceItems(RunHistory, runs);
        await AnimateKpisAsync().ConfigureAwait(true);
    }

    private async Task AnimateKpisAsync()
    {
        // The lock count includes only rows whose `IsLocked` is true. The first history entry is
        // treated as the latest run, and an empty history gives zero counts and "-".
        var lockCount = PeriodLocks.Count(x => x.IsLocked);
        var latest = RunHistory.FirstOrDefault();
        var critical = latest?.CriticalCount ?? 0;
        var warning = latest?.WarningCount ?? 0;
        LastRunDisplay = latest != null
            ? $"{latest.RunType} {latest.CreatedAtUtc.ToLocalTime():yyyy-MM-dd HH:mm}"
            : "-";

        // Counters count up from zero over 16 frames with ratio i/16, using `Math.Round`'s default
        // to-even rounding. For example, with 5 critical issues, frame 1 shows round(0.3125)=0,
        // frame 2 round(0.625)=1, frame 8 round(2.5)=2, and frame 16 shows 5. The 16 ms delays
        // make each animation last about a quarter second at minimum.
        const int frames = 16;
        for (var i = 1; i <= frames; i++)
        {
            var ratio = (decimal)i / frames;
            LockCountDisplay = Math.Round(lockCount * ratio, 0).ToString("N0", _culture);
            CriticalCountDisplay = Math.Round(critical * ratio, 0).ToString("N0", _culture);
            WarningCountDisplay = Math.Round(warning * ratio, 0).ToString("N0", _culture);
            await Task.Delay(16).ConfigureAwait(true);
        }
    }

    private static void ReplaceItems<T>(ObservableCollection<T> target, IEnumerable<T> source)
    {
        // Clearing and re-adding keeps the bound instance and raises a notification per item.
        target.Clear();
        foreach (var item in source)
        {
            target.Add(item);
        }

        // The requery lets the export commands, which depend on `RunHistory.Count`, re-check after
        // any refill.
        CommandManager.InvalidateRequerySuggested();
    }

    private async Task ExportHistoryCsvAsync()
    {
        try
        {
            IsBusy = true;
            // `ToList` hands the exporter a snapshot of the history. No progress message is shown
            // before the export.
            var filePath = await _exportService.ExportRunHistoryCsvAsync(_companyName, RunHistory.ToList()).ConfigureAwait(true);
            // If opening the file throws, the catch reports "export failed" even though the file
            // path was already returned.
            OpenFile(filePath);
            StatusMessage = $"History exported to CSV: {filePath}";
        }
        catch (Exception ex)
        {
            StatusMessage = $"CSV export failed: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task ExportHistoryPdfAsync()
    {
        try
        {
            IsBusy = true;
            var filePath = await _exportService.ExportRunHistoryPdfAsync(_companyName, RunHistory.ToList()).ConfigureAwait(true);
            OpenFile(filePath);
            StatusMessage = $"History exported to PDF: {filePath}";
        }
        catch (Exception ex)
        {
            StatusMessage = $"PDF export failed: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private static void OpenFile(string filePath)
    {
        // A blank path skips the launch. Otherwise `UseShellExecute` opens the file with the
        // program the OS associates with its type.
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return;
        }

        Process.Start(new ProcessStartInfo
        {
            FileName = filePath,
            UseShellExecute = true
        });
    }
}

/// <summary>
/// Async `ICommand` whose delegate receives a typed parameter. `_isExecuting` disables it while a
/// run is in progress. `CanExecuteChanged` is forwarded to `CommandManager.RequerySuggested`, so
/// any `InvalidateRequerySuggested` call re-checks it.
/// </summary>
internal sealed class AccountingCloseAsyncRelayCommand<T> : ICommand
{
    private readonly Func<T?, Task> _execute;
    private readonly Predicate<T?>? _canExecute;
    private bool _isExecuting;

    public AccountingCloseAsyncRelayCommand(Func<T?, Task> execute, Predicate<T?>? canExecute = null)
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

        // The cast throws if a non-null parameter is not a `T`; with `T` as object, as used above,
        // any value passes. With no predicate, the command is enabled whenever it is idle.
        return _canExecute?.Invoke((T?)parameter) ?? true;
    }

    /// <summary>
    /// Execute re-checks `CanExecute` because it can be called without the UI having asked first;
    /// it is async void, as `ICommand` requires.
    /// </summary>
    public async void Execute(object? parameter)
    {
        if (!CanExecute(parameter))
        {
            return;
        }

        // The flag is set before the requery so bound buttons see the command as running; finally
        // clears it even if the delegate throws.
        _isExecuting = true;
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

    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }
}
