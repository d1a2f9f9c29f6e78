/*
 * Drives a WPF screen that loads an accounts-receivable and accounts-payable dashboard for one
 * company, date range and cash amount from CollectionsAutomationService. It copies the results
 * into bound collections and totals, and reports each outcome through StatusMessage. Two
 * operational actions, running the AR reminder cadence and queueing AP vendor batches, are allowed
 * only for certain operator roles, and each reloads the dashboard afterwards. Export commands pass
 * data to CollectionsAutomationExportService and open the file it produces. Date and cash inputs
 * take effect only at the next refresh, action or export.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Services.Accounting;
using zendeDex.Services.Collections;

namespace zendeDex.ViewModels.Reports;

public sealed class CollectionsAutomationViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly string _companyName;
    private readonly CollectionsAutomationService _service;
    private readonly CollectionsAutomationExportService _exportService;
    private readonly Action _backToCenter;

    private decimal _arOutstanding;
    private decimal _apOutstanding;
    /// <summary>
    /// The default window runs from two months before today up to today; the constructor can
    /// replace either end with a caller-supplied date stripped of its time.
    /// </summary>
    private DateTime _startDate = DateTime.Today.AddMonths(-2);
    private DateTime _endDate = DateTime.Today;
    /// <summary>
    /// This cash figure is sent to the dashboard query and to the AP batch queue; editing it
    /// changes nothing until the next refresh or action.
    /// </summary>
    private decimal _availableCash = 5000m;
    private string _statusMessage = "Loading collections automation...";
    /// <summary>
    /// The role starts as Accountant, so the gated actions are enabled until another role is
    /// chosen.
    /// </summary>
    private string _operatorRole = "Accountant";

    public CollectionsAutomationViewModel(
        Guid companyId,
        string companyName,
        CollectionsAutomationService service,
        CollectionsAutomationExportService exportService,
        Action backToCenter,
        DateTime? initialStart = null,
        DateTime? initialEnd = null)
    {
        _companyId = companyId;
        _companyName = companyName;
        _service = service;
        _exportService = exportService;
        _backToCenter = backToCenter;

        if (initialStart.HasValue)
        {
            _startDate = initialStart.Value.Date;
        }

        if (initialEnd.HasValue)
        {
            _endDate = initialEnd.Value.Date;
        }

        ArReminders = new ObservableCollection<CollectionsArReminderRow>();
        ApPlanner = new ObservableCollection<CollectionsApPlannerRow>();
        ApHeatmap = new ObservableCollection<CollectionsApHeatmapRow>();
        ApBatches = new ObservableCollection<CollectionsApBatchRow>();
        RunHistory = new ObservableCollection<CollectionsAutomationRunRow>();
        OperatorRoles = new[] { "Accountant", "Owner", "Admin", "Reviewer", "Client" };

        BackCommand = new RelayCommand(() => _backToCenter());
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        // CanExecute reads CanManageActions, so only Accountant, Owner and Admin can run these
        // commands; the OperatorRole setter makes WPF check them again.
        RunArCadenceCommand = new AsyncRelayCommand(RunArCadenceAsync, _ => CanManageActions);
        QueueApBatchesCommand = new AsyncRelayCommand(QueueApBatchesAsync, _ => CanManageActions);
        // The run history exports stay disabled until a load fills RunHistory; ReplaceItems
        // prompts WPF to check them again.
        ExportRunHistoryCsvCommand = new AsyncRelayCommand(ExportRunHistoryCsvAsync, _ => RunHistory.Count > 0);
        ExportRunHistoryPdfCommand = new AsyncRelayCommand(ExportRunHistoryPdfAsync, _ => RunHistory.Count > 0);
        ExportDashboardCsvCommand = new AsyncRelayCommand(ExportDashboardCsvAsync);

        // The initial load is started without being awaited; RefreshAsync catches its own
        // exceptions and shows them in StatusMessage.
        _ = RefreshAsync();
    }

    public ObservableCollection<CollectionsArReminderRow> ArReminders { get; }
    public ObservableCollection<CollectionsApPlannerRow> ApPlanner { get; }
    public ObservableCollection<CollectionsApHeatmapRow> ApHeatmap { get; }
    public ObservableCollection<CollectionsApBatchRow> ApBatches { get; }
    public ObservableCollection<CollectionsAutomationRunRow> RunHistory { get; }
    public IReadOnlyList<string> OperatorRoles { get; }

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

    public decimal AvailableCash
    {
        get => _availableCash;
        set => SetProperty(ref _availableCash, value);
    }

    public decimal ArOutstanding
    {
        get => _arOutstanding;
        private set => SetProperty(ref _arOutstanding, value);
    }

    public decimal ApOutstanding
    {
        get => _apOutstanding;
        private set => SetProperty(ref _apOutstanding, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public string CompanyName => _companyName;

    public string OperatorRole
    {
        get => _operatorRole;
        set
        {
            // SetProperty returns false when the role is unchanged, so the dependent notifications
            // are skipped.
            if (!SetProperty(ref _operatorRole, value))
            {
                return;
            }

            OnPropertyChanged(nameof(CanManageActions));
            OnPropertyChanged(nameof(RoleAccessBadge));
            OnPropertyChanged(nameof(RoleAccessMessage));
            // This makes WPF query CanExecute again, so the AR and AP action buttons enable or
            // disable at once for the new role.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// The comparison ignores case, so "admin" also grants access, while Reviewer and Client stay
    /// read-only.
    /// </summary>
    public bool CanManageActions =>
        OperatorRole.Equals("Accountant", StringComparison.OrdinalIgnoreCase) ||
        OperatorRole.Equals("Owner", StringComparison.OrdinalIgnoreCase) ||
        OperatorRole.Equals("Admin", StringComparison.OrdinalIgnoreCase);

    public string RoleAccessBadge => CanManageActions ? "Management Access" : "Read-Only Access";

    public string RoleAccessMessage =>
        CanManageActions
            ? "You can execute reminder cadence and AP batch queue actions."
            : "Current role cannot execute AR/AP operational actions.";

    public ICommand BackCommand { get; }
    public ICommand RefreshCommand { get; }
    public ICommand RunArCadenceCommand { get; }
    public ICommand QueueApBatchesCommand { get; }
    public ICommand ExportRunHistoryCsvCommand { get; }
    public ICommand ExportRunHistoryPdfCommand { get; }
    public ICommand ExportDashboardCsvCommand { get; }

    private async Task RefreshAsync()
    {
        try
        {
            // ConfigureAwait(true) resumes on the UI thread, which the bound ObservableCollections
            // and properties require.
            var data = await _service.GetDashboardAsync(_companyId, StartDate, EndDate, AvailableCash).ConfigureAwait(true);
            ReplaceItems(ArReminders, data.ArReminders);
            ReplaceItems(ApPlanner, data.ApPlanner);
            ReplaceItems(ApHeatmap, data.ApHeatmap);
            ReplaceItems(ApBatches, data.ApBatches);
            // If this second call throws, the four dashboard collections already hold the new
            // data, the totals keep their previous values, and the catch sets the failure message.
            var runHistory = await _service.GetRunHistoryAsync(_companyId).ConfigureAwait(true);
            ReplaceItems(RunHistory, runHistory);

            ArOutstanding = data.TotalArOutstanding;
            ApOutstanding = data.TotalApOutstanding;
            StatusMessage = $"Loaded AR/AP automation with {ArReminders.Count} AR reminders and {ApPlanner.Count} AP planner rows.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to load collections automation: {ex.Message}";
        }
    }

    private async Task RunArCadenceAsync()
    {
        try
        {
            var run = await _service.RunArReminderCadenceAsync(_companyId, StartDate, EndDate, OperatorRole).ConfigureAwait(true);
            // The refresh runs before the status is set because RefreshAsync overwrites
            // StatusMessage with its own load summary.
            await RefreshAsync().ConfigureAwait(true);
            StatusMessage = $"AR reminder cadence executed: {run.ItemCount:N0} item(s), {run.TotalAmount:C2}.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"AR reminder run failed: {ex.Message}";
        }
    }

    private async Task QueueApBatchesAsync()
    {
        try
        {
            var run = await _service.QueueApVendorBatchesAsync(_companyId, StartDate, EndDate, AvailableCash, OperatorRole).ConfigureAwait(true);
            await RefreshAsync().ConfigureAwait(true);
            StatusMessage = $"AP batches queued: {run.ItemCount:N0} vendor batch(es), {run.TotalAmount:C2}.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"AP batch queue failed: {ex.Message}";
        }
    }

    private async Task ExportRunHistoryCsvAsync()
    {
        // ToList passes a snapshot, so a later refresh that clears RunHistory does not change the
        // list being exported.
        var path = await _exportService.ExportRunHistoryCsvAsync(_companyName, RunHistory.ToList()).ConfigureAwait(true);
        Open(path);
        StatusMessage = $"Run history CSV exported: {path}";
    }

    private async Task ExportRunHistoryPdfAsync()
    {
        var path = await _exportService.ExportRunHistoryPdfAsync(_companyName, RunHistory.ToList()).ConfigureAwait(true);
        Open(path);
        StatusMessage = $"Run history PDF exported: {path}";
    }

    private async Task ExportDashboardCsvAsync()
    {
        // This fetches fresh dashboard data with the current inputs instead of reusing the
        // displayed collections, so edited dates or cash are exported even if no refresh was run.
        var data = await _service.GetDashboardAsync(_companyId, StartDate, EndDate, AvailableCash).ConfigureAwait(true);
        var path = await _exportService.ExportDashboardCsvAsync(_companyName, data).ConfigureAwait(true);
        Open(path);
        StatusMessage = $"Dashboard CSV exported: {path}";
    }

    private static void ReplaceItems<T>(ObservableCollection<T> target, IEnumerable<T> source)
    {
        // Clearing and then adding raises one CollectionChanged event per item, and bound lists
        // follow each change.
        target.Clear();
        foreach (var item in source)
        {
            target.Add(item);
        }

        CommandManager.InvalidateRequerySuggested();
    }

    private static void Open(string path)
    {
        // A null or blank path leaves nothing to open, so no process is started.
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        // UseShellExecute lets the operating system open the file with the application associated
        // with its extension.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = path,
            UseShellExecute = true
        });
    }
}
