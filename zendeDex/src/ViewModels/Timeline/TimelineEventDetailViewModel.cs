/*
 * Shows the details of one timeline event: it parses the event's metadata JSON into key/value
 * rows, loads any linked snapshot, and builds a preview text and audit rows. Setting SelectedEvent
 * starts a reload that is not awaited, and a version counter lets a late load drop its results
 * once a newer load has begun. Three commands are enabled only while LinkedSnapshot is set; they
 * open preview or diff dialogs, or confirm and then call the rollback service with a scope chosen
 * from the snapshot type. Compare-to-current is enabled by event type, but its handler returns
 * without action when no snapshot is linked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Models.Timeline;
using zendeDex.Models.Versioning;
using zendeDex.Resources.Strings;
using zendeDex.Services.Ui;
using zendeDex.Services.Versioning;
using zendeDex.ViewModels.Ui;
using zendeDex.ViewModels.Versioning;

namespace zendeDex.ViewModels.Timeline;

/// <summary>
/// Event detail view model showing event metadata, audit rows and linked snapshot actions.
/// </summary>
public sealed class TimelineEventDetailViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly ISnapshotService _snapshotService;
    private readonly IRollbackService _rollbackService;
    private readonly Action _close;

    private TimelineEvent? _selectedEvent;
    private Snapshot? _linkedSnapshot;
    private string _statusMessage = string.Empty;
    private string _snapshotPreview = string.Empty;
    /// <summary>
    /// Raised by one at the start of every load; a load keeps its own value and compares it after
    /// awaiting the snapshot fetch, so it can tell whether a newer load has started.
    /// </summary>
    private int _loadVersion;

    /// <summary>
    /// Initializes a new instance of <see cref="TimelineEventDetailViewModel"/>.
    /// </summary>
    /// <param name="companyId">Target company id.</param>
    /// <param name="snapshotService">Snapshot service.</param>
    /// <param name="rollbackService">Rollback service.</param>
    /// <param name="close">Close callback.</param>
    public TimelineEventDetailViewModel(
        Guid companyId,
        ISnapshotService snapshotService,
        IRollbackService rollbackService,
        Action close)
    {
        _companyId = companyId;
        _snapshotService = snapshotService;
        _rollbackService = rollbackService;
        _close = close;

        MetadataRows = [];
        AuditRows = [];

        // These predicates read LinkedSnapshot, which is why the LinkedSnapshot setter asks WPF to
        // re-query commands.
        OpenSnapshotCommand = new AsyncRelayCommand(OpenSnapshotAsync, _ => LinkedSnapshot is not null);
        // Enabled for exactly four event types, whether or not a snapshot is linked.
        CompareToCurrentCommand = new RelayCommand(OpenDiffToCurrent, () =>
            SelectedEvent is not null
            && (SelectedEvent.EventType is TimelineEventType.EmployeeChange
                or TimelineEventType.PayrollRun
                or TimelineEventType.Rollback
                or TimelineEventType.SettingChange));
        CompareToPreviousSnapshotCommand = new AsyncRelayCommand(OpenDiffToPreviousAsync, _ => LinkedSnapshot is not null);
        RollbackToSnapshotCommand = new AsyncRelayCommand(RollbackToSnapshotAsync, _ => LinkedSnapshot is not null);
        CloseCommand = new RelayCommand(_close);
    }

    /// <summary>
    /// Gets or sets selected event.
    /// </summary>
    public TimelineEvent? SelectedEvent
    {
        get => _selectedEvent;
        set
        {
            if (!SetProperty(ref _selectedEvent, value))
            {
                return;
            }

            // Fire-and-forget: a load that finishes after a later selection discards its results,
            // so only the current event fills the collections.
            _ = LoadDetailsAsync();
            // LoadDetailsAsync runs synchronously up to its first await, so by this point the rows
            // are cleared, metadata is parsed and LinkedSnapshot is null, and the re-query sees
            // that state.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// Gets linked snapshot.
    /// </summary>
    public Snapshot? LinkedSnapshot
    {
        get => _linkedSnapshot;
        private set
        {
            if (!SetProperty(ref _linkedSnapshot, value))
            {
                return;
            }

            // OpenSnapshot, CompareToPreviousSnapshot and Rollback all depend on this value for
            // CanExecute.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// Gets status message.
    /// </summary>
    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// Gets snapshot preview.
    /// </summary>
    public string SnapshotPreview
    {
        get => _snapshotPreview;
        private set => SetProperty(ref _snapshotPreview, value);
    }

    /// <summary>
    /// Gets metadata rows.
    /// </summary>
    public ObservableCollection<KeyValuePair<string, string>> MetadataRows { get; }

    /// <summary>
    /// Gets audit rows.
    /// </summary>
    public ObservableCollection<string> AuditRows { get; }

    /// <summary>
    /// Gets open snapshot command.
    /// </summary>
    public ICommand OpenSnapshotCommand { get; }

    /// <summary>
    /// Gets compare-to-current command.
    /// </summary>
    public ICommand CompareToCurrentCommand { get; }

    /// <summary>
    /// Gets compare-to-previous-snapshot command.
    /// </summary>
    public ICommand CompareToPreviousSnapshotCommand { get; }

    /// <summary>
    /// Gets rollback-to-snapshot command.
    /// </summary>
    public ICommand RollbackToSnapshotCommand { get; }

    /// <summary>
    /// Gets close command.
    /// </summary>
    public ICommand CloseCommand { get; }

    private async Task LoadDetailsAsync()
    {
        try
        {
            // If event A is selected and then event B, A's load holds 1 and B's holds 2; when A's
            // snapshot fetch returns, 1 != 2 and A leaves the collections alone. Each load still
            // clears everything first.
            var version = ++_loadVersion;
            MetadataRows.Clear();
            AuditRows.Clear();
            LinkedSnapshot = null;
            SnapshotPreview = string.Empty;
            StatusMessage = string.Empty;

            if (SelectedEvent is null)
            {
                return;
            }

            // Only the top-level properties of a JSON object become rows; nested objects and
            // arrays appear as raw JSON text, and strings appear as their plain value.
            if (!string.IsNullOrWhiteSpace(SelectedEvent.MetadataJson))
            {
                try
                {
                    using var parsed = JsonDocument.Parse(SelectedEvent.MetadataJson);
                    foreach (var property in parsed.RootElement.EnumerateObject())
                    {
                        MetadataRows.Add(new KeyValuePair<string, string>(property.Name, property.Value.ToString()));
                    }
                }
                catch
                {
                    // Reached on malformed JSON, or when the root is not an object and
                    // EnumerateObject throws before any row is added, so the raw text becomes a
                    // single row.
                    MetadataRows.Add(new KeyValuePair<string, string>("Metadata", SelectedEvent.MetadataJson));
                }
            }

            if (SelectedEvent.SnapshotId is not null)
            {
                var snapshot = await _snapshotService.GetSnapshotAsync(SelectedEvent.SnapshotId.Value);
                // A stale load is only possible here, since loads without a snapshot id never
                // await.
                if (version != _loadVersion)
                {
                    return;
                }

                LinkedSnapshot = snapshot;
                if (LinkedSnapshot is not null)
                {
                    SnapshotPreview = $"Type: {LinkedSnapshot.SnapshotType}\n" +
                                      $"By: {LinkedSnapshot.CreatedByUserId}\n" +
                                      $"Tag: {LinkedSnapshot.VersionTag ?? "(none)"}\n" +
                                      $"Desc: {LinkedSnapshot.Description}";

                    // The snapshot row is added before the event rows, so it appears first in the
                    // list.
                    AuditRows.Add($"Snapshot {LinkedSnapshot.SnapshotId} created at {LinkedSnapshot.CreatedAtUtc:u}");
                }
            }

            // Event rows are added even when the snapshot lookup returned null.
            AuditRows.Add($"Event: {SelectedEvent.Title}");
            AuditRows.Add($"Type: {SelectedEvent.EventType}");
            if (!string.IsNullOrWhiteSpace(SelectedEvent.EntityName))
            {
                AuditRows.Add($"Entity: {SelectedEvent.EntityName} ({SelectedEvent.EntityId})");
            }
        }
        catch (Exception ex)
        {
            // Any failure in the load lands here, metadata parsing excepted, including a failed
            // snapshot fetch; rows already added stay.
            StatusMessage = $"Failed to load snapshot: {ex.Message}";
        }
    }

    private async Task OpenSnapshotAsync()
    {
        if (LinkedSnapshot is null)
        {
            return;
        }

        // The message stays visible while the payload is fetched and the dialog is open, and is
        // cleared only after the dialog closes.
        StatusMessage = "Loading snapshot preview...";
        try
        {
            // The code after this await resumes on the calling (UI) thread.
            var json = await _snapshotService.GetDecryptedPayloadJsonAsync(LinkedSnapshot);
            await ModalModuleHost.ShowDialogAsync(
                $"Snapshot {LinkedSnapshot.SnapshotId}",
                close => new JsonTextPreviewViewModel($"Snapshot {LinkedSnapshot.SnapshotId}", json, close));
            StatusMessage = string.Empty;
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to open snapshot: {ex.Message}";
            // On failure the error is shown twice, in the status line and in an info dialog.
            await UiDialogHelper.ShowInfoAsync("Snapshot", ex.Message);
        }
    }

    private void OpenDiffToCurrent()
    {
        if (LinkedSnapshot is null)
        {
            return;
        }

        // Not awaited; the diff gets only the linked snapshot, so it compares that snapshot with
        // the current state.
        _ = ModalModuleHost.ShowDialogAsync(
            AppResources.TimelineEventDetail_CompareToCurrent,
            close => new SnapshotDiffViewModel(_snapshotService, LinkedSnapshot, close));
    }

    private async Task OpenDiffToPreviousAsync()
    {
        if (LinkedSnapshot is null)
        {
            return;
        }

        // Every snapshot of the company is fetched and then filtered in memory.
        var snapshots = await _snapshotService.ListSnapshotsAsync(_companyId);
        // Only snapshots of the same type and target created strictly earlier are considered, and
        // the newest of them is picked; a snapshot with exactly the same timestamp is not treated as previous.
        var previous = snapshots
            .Where(x => x.CreatedAtUtc < LinkedSnapshot.CreatedAtUtc && x.SnapshotType == LinkedSnapshot.SnapshotType && x.TargetEntityId == LinkedSnapshot.TargetEntityId)
            .OrderByDescending(x => x.CreatedAtUtc)
            .FirstOrDefault();

        if (previous is null)
        {
            StatusMessage = "No previous snapshot is available for comparison.";
            return;
        }

        // The earlier snapshot is passed as the main argument and the linked one as the last, so
        // the diff runs from previous to linked; the dialog is not awaited.
        _ = ModalModuleHost.ShowDialogAsync(
            AppResources.TimelineEventDetail_CompareToPreviousSnapshot,
            close => new SnapshotDiffViewModel(_snapshotService, previous, close, LinkedSnapshot));
    }

    private async Task RollbackToSnapshotAsync()
    {
        if (LinkedSnapshot is null)
        {
            return;
        }

        var confirmed = await UiDialogHelper.ShowYesNoAsync(
            "Rollback Confirmation",
            "This will revert data to a prior snapshot state. Continue?",
            "Yes",
            "No");

        if (!confirmed)
        {
            return;
        }

        // Any snapshot type not matched below rolls back the entire company, as does an Employees
        // snapshot whose TargetEntityName is not "Employee" (case-insensitive).
        var scope = RollbackScope.EntireCompany;
        if (LinkedSnapshot.SnapshotType == SnapshotType.Settings)
        {
            scope = RollbackScope.SettingsOnly;
        }
        else if (LinkedSnapshot.SnapshotType == SnapshotType.PayrollBatch)
        {
            scope = RollbackScope.PayrollBatch;
        }
        else if (LinkedSnapshot.SnapshotType == SnapshotType.Employees && string.Equals(LinkedSnapshot.TargetEntityName, "Employee", StringComparison.OrdinalIgnoreCase))
        {
            scope = RollbackScope.Employee;
        }

        // Stays null when TargetEntityId is not a GUID string, so the service receives no target
        // id in that case.
        Guid? targetId = null;
        if (Guid.TryParse(LinkedSnapshot.TargetEntityId, out var parsed))
        {
            targetId = parsed;
        }

        // The local user and machine names are passed in; exceptions from the service are not
        // caught here.
        var result = await _rollbackService.RollbackAsync(
            _companyId,
            LinkedSnapshot.SnapshotId,
            scope,
            targetId,
            Environment.UserName,
            Environment.MachineName);

        // The service's message is shown whatever the outcome of the rollback.
        StatusMessage = result.Message;
    }
}
