/*
 * Drives a snapshot browser for one company. It loads the company's snapshots through the snapshot
 * service and keeps them newest first in Snapshots. It rebuilds FilteredSnapshots from that list
 * whenever a filter property changes. Commands create a snapshot of the chosen type, open a
 * comparison dialog for the selected snapshot, and roll data back to it through the rollback
 * service after a Yes/No prompt. A successful create and a confirmed rollback both reload the
 * list, and StatusMessage carries the outcome of the last operation.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models.Versioning;
using zendeDex.Resources.Strings;
using zendeDex.Services.Versioning;
using zendeDex.Services.Ui;

namespace zendeDex.ViewModels.Versioning;

public sealed class SnapshotBrowserViewModel : ViewModelBase
{
    /// <summary>
    /// Every service call and rollback request is made for this one company id, which stays fixed
    /// for the view model's lifetime.
    /// </summary>
    private readonly Guid _companyId;
    private readonly ISnapshotService _snapshotService;
    private readonly IRollbackService _rollbackService;
    private readonly Action _close;

    private Snapshot? _selectedSnapshot;
    private string _searchText = string.Empty;
    /// <summary>
    /// The literal "All" means no creator filter; ApplyFilters compares against it ignoring case.
    /// </summary>
    private string _selectedCreatedBy = "All";
    /// <summary>
    /// Null means no type filter is applied.
    /// </summary>
    private SnapshotType? _selectedTypeFilter;
    private DateTime? _fromDate;
    private DateTime? _toDate;
    private string _statusMessage = string.Empty;

    private SnapshotType _createType = SnapshotType.Full;
    private string _createTargetEntityId = string.Empty;
    /// <summary>
    /// The same text is the fallback description used when the create field is left blank.
    /// </summary>
    private string _createDescription = "Manual snapshot";
    private string _createVersionTag = string.Empty;

    private RollbackScope _selectedRollbackScope = RollbackScope.EntireCompany;
    private string _rollbackTargetId = string.Empty;

    public SnapshotBrowserViewModel(
        Guid companyId,
        ISnapshotService snapshotService,
        IRollbackService rollbackService,
        Action close)
    {
        _companyId = companyId;
        _snapshotService = snapshotService;
        _rollbackService = rollbackService;
        _close = close;

        Snapshots = [];
        FilteredSnapshots = [];
        // The type filter list holds "All" followed by each SnapshotType name as text.
        TypeFilters = ["All", .. Enum.GetNames<SnapshotType>()];
        CreateTypeOptions = new ObservableCollection<SnapshotType>(Enum.GetValues<SnapshotType>());
        RollbackScopes = new ObservableCollection<RollbackScope>(Enum.GetValues<RollbackScope>());

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        CreateSnapshotCommand = new AsyncRelayCommand(CreateSnapshotAsync);
        // Diff and rollback are enabled only while a snapshot is selected; the SelectedSnapshot
        // setter makes WPF re-query these checks.
        OpenDiffCommand = new RelayCommand(OpenDiff, () => SelectedSnapshot is not null);
        RollbackCommand = new AsyncRelayCommand(RollbackAsync, _ => SelectedSnapshot is not null);
        CloseCommand = new RelayCommand(_close);

        // The first load is started without awaiting, so the constructor returns before the lists
        // are filled and the view picks them up through collection change events.
        _ = RefreshAsync();
    }

    public ObservableCollection<Snapshot> Snapshots { get; }
    public ObservableCollection<Snapshot> FilteredSnapshots { get; }
    public ObservableCollection<string> TypeFilters { get; }
    public ObservableCollection<SnapshotType> CreateTypeOptions { get; }
    public ObservableCollection<RollbackScope> RollbackScopes { get; }

    public Snapshot? SelectedSnapshot
    {
        get => _selectedSnapshot;
        set
        {
            // Asking the CommandManager to requery only on an actual change re-evaluates the
            // can-execute predicates of OpenDiffCommand and RollbackCommand.
            if (SetProperty(ref _selectedSnapshot, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            // Filtering reruns only when SetProperty reports a changed value, so assigning the
            // same text again does not rebuild the list.
            if (SetProperty(ref _searchText, value))
                ApplyFilters();
        }
    }

    public string SelectedCreatedBy
    {
        get => _selectedCreatedBy;
        set
        {
            if (SetProperty(ref _selectedCreatedBy, value))
                ApplyFilters();
        }
    }

    public SnapshotType? SelectedTypeFilter
    {
        get => _selectedTypeFilter;
        set
        {
            if (SetProperty(ref _selectedTypeFilter, value))
                ApplyFilters();
        }
    }

    public DateTime? FromDate
    {
        get => _fromDate;
        set
        {
            if (SetProperty(ref _fromDate, value))
                ApplyFilters();
        }
    }

    public DateTime? ToDate
    {
        get => _toDate;
        set
        {
            if (SetProperty(ref _toDate, value))
                ApplyFilters();
        }
    }

    public SnapshotType CreateType
    {
        get => _createType;
        set => SetProperty(ref _createType, value);
    }

    public string CreateTargetEntityId
    {
        get => _createTargetEntityId;
        set => SetProperty(ref _createTargetEntityId, value);
    }

    public string CreateDescription
    {
        get => _createDescription;
        set => SetProperty(ref _createDescription, value);
    }

    public string CreateVersionTag
    {
        get => _createVersionTag;
        set => SetProperty(ref _createVersionTag, value);
    }

    public RollbackScope SelectedRollbackScope
    {
        get => _selectedRollbackScope;
        set => SetProperty(ref _selectedRollbackScope, value);
    }

    public string RollbackTargetId
    {
        get => _rollbackTargetId;
        set => SetProperty(ref _rollbackTargetId, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public ICommand RefreshCommand { get; }
    public ICommand CreateSnapshotCommand { get; }
    public ICommand OpenDiffCommand { get; }
    public ICommand RollbackCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task RefreshAsync()
    {
        // Snapshots is rebuilt newest first from the service result, and FilteredSnapshots is
        // derived from it, so ApplyFilters must run after the refill.
        var snapshots = await _snapshotService.ListSnapshotsAsync(_companyId);

        Snapshots.Clear();
        foreach (var snapshot in snapshots.OrderByDescending(x => x.CreatedAtUtc))
            Snapshots.Add(snapshot);

        ApplyFilters();
        // The count is of all loaded snapshots, not of those passing the filters.
        StatusMessage = $"Loaded {Snapshots.Count} snapshot(s).";
    }

    private void ApplyFilters()
    {
        // Each active filter narrows the query in turn and a snapshot must pass all of them;
        // inactive filters add no condition.
        var query = Snapshots.AsEnumerable();

        // Search matches the text anywhere in Description or VersionTag, ignoring case; a null
        // field never matches.
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            query = query.Where(x =>
                (x.Description?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) == true) ||
                (x.VersionTag?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) == true));
        }

        if (!string.Equals(SelectedCreatedBy, "All", StringComparison.OrdinalIgnoreCase))
        {
            query = query.Where(x =>
                string.Equals(x.CreatedByUserId, SelectedCreatedBy, StringComparison.OrdinalIgnoreCase));
        }

        if (SelectedTypeFilter.HasValue)
            query = query.Where(x => x.SnapshotType == SelectedTypeFilter.Value);

        // The lower bound drops the time part, so a FromDate with any time of day admits
        // everything from that day's midnight on.
        if (FromDate.HasValue)
            query = query.Where(x => x.CreatedAtUtc >= FromDate.Value.Date);

        // The upper bound is exclusive at the next midnight so the whole chosen day is included: a
        // ToDate of some day at 15:00 becomes the following day at 00:00, and a snapshot at 23:59
        // on the chosen day still passes. Both bounds are compared directly with CreatedAtUtc.
        if (ToDate.HasValue)
            query = query.Where(x => x.CreatedAtUtc < ToDate.Value.Date.AddDays(1));

        FilteredSnapshots.Clear();
        // The result is rebuilt from scratch each time, and the list keeps the newest-first order.
        foreach (var snapshot in query.OrderByDescending(x => x.CreatedAtUtc))
            FilteredSnapshots.Add(snapshot);
    }

    private async Task CreateSnapshotAsync()
    {
        try
        {
            // A blank or whitespace-only description falls back to the default text; otherwise
            // surrounding spaces are trimmed.
            var description = string.IsNullOrWhiteSpace(CreateDescription)
                ? "Manual snapshot"
                : CreateDescription.Trim();

            Snapshot created;
            // The target id text decides the scope only for Employees and PayrollBatch; the other
            // types ignore it.
            switch (CreateType)
            {
                case SnapshotType.Company:
                    created = await _snapshotService.CreateCompanySnapshotAsync(
                        _companyId,
                        description,
                        CreateVersionTag,
                        Environment.UserName);
                    break;
                case SnapshotType.Employees:
                    // A valid GUID snapshots one employee; empty or unparsable text falls back to
                    // snapshotting all employees of the company.
                    if (Guid.TryParse(CreateTargetEntityId, out var employeeId))
                    {
                        created = await _snapshotService.CreateEmployeeSnapshotAsync(
                            _companyId,
                            employeeId,
                            description,
                            CreateVersionTag,
                            Environment.UserName);
                    }
                    else
                    {
                        created = await _snapshotService.CreateEmployeesSnapshotAsync(
                            _companyId,
                            description,
                            CreateVersionTag,
                            Environment.UserName);
                    }
                    break;
                case SnapshotType.PayrollBatch:
                    // Unlike Employees, a batch snapshot has no company-wide fallback, so the
                    // method stops here without calling the service or refreshing.
                    if (!Guid.TryParse(CreateTargetEntityId, out var batchId))
                    {
                        StatusMessage = "PayrollBatch snapshot requires a valid batch id.";
                        return;
                    }

                    created = await _snapshotService.CreatePayrollBatchSnapshotAsync(
                        _companyId,
                        batchId,
                        description,
                        CreateVersionTag,
                        Environment.UserName);
                    break;
                case SnapshotType.Settings:
                    created = await _snapshotService.CreateSettingsSnapshotAsync(
                        _companyId,
                        description,
                        CreateVersionTag,
                        Environment.UserName);
                    break;
                // Full, and any SnapshotType value without its own case, creates a full company
                // snapshot.
                default:
                    created = await _snapshotService.CreateFullCompanySnapshotAsync(
                        _companyId,
                        description,
                        CreateVersionTag,
                        Environment.UserName);
                    break;
            }

            await RefreshAsync();
            // Selection is set after the reload, because the reload clears and refills Snapshots.
            SelectedSnapshot = created;
            StatusMessage = $"Created snapshot {created.SnapshotId}.";
        }
        catch (Exception ex)
        {
            // A failure is reported both in the status line and in a dialog, and the list is not
            // reloaded.
            StatusMessage = "Create snapshot failed: " + ex.Message;
            await UiDialogHelper.ShowInfoAsync("Snapshot", ex.Message);
        }
    }

    private void OpenDiff()
    {
        if (SelectedSnapshot is null)
            return;

        // The dialog is not awaited. No second snapshot is passed to SnapshotDiffViewModel, so it
        // compares the selection with current data.
        _ = ModalModuleHost.ShowDialogAsync(
            AppResources.TimelineEventDetail_CompareToCurrent,
            close => new SnapshotDiffViewModel(_snapshotService, SelectedSnapshot, close));
    }

    private async Task RollbackAsync()
    {
        if (SelectedSnapshot is null)
            return;

        // Safety issues are only reported: they go into the confirmation text, but the rollback
        // still proceeds if the user answers Yes.
        var issues = await _rollbackService.GetPreRollbackSafetyIssuesAsync(_companyId);
        // For example, two issues A and B produce "Safety checks found:" followed by "- A" and "-
        // B" on separate lines.
        var issueMessage = issues.Count == 0
            ? "No blocking safety checks detected."
            : "Safety checks found:" + Environment.NewLine + "- " + string.Join(Environment.NewLine + "- ", issues);

        var confirm = issueMessage
            + Environment.NewLine
            + Environment.NewLine
            + "This will revert data to a prior state. Continue?";

        if (!await UiDialogHelper.ShowYesNoAsync("Confirm Rollback", confirm, "Yes", "No"))
            return;

        Guid? scopeId = null;
        // A target id is read only for Employee and PayrollBatch scopes; for these, empty or
        // unparsable text leaves scopeId null and the rollback is still requested.
        if (SelectedRollbackScope is RollbackScope.Employee or RollbackScope.PayrollBatch)
        {
            if (Guid.TryParse(RollbackTargetId, out var parsed))
                scopeId = parsed;
        }

        // The current user name and machine name are sent along with the rollback request.
        var result = await _rollbackService.RollbackAsync(
            _companyId,
            SelectedSnapshot.SnapshotId,
            SelectedRollbackScope,
            scopeId,
            Environment.UserName,
            Environment.MachineName);

        // The list is reloaded because a rollback can create or change snapshots. The result is
        // shown after the reload, whose own status line would replace it.
        await RefreshAsync();
        StatusMessage = result.Message;
    }
}
