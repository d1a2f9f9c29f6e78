using System.Globalization;
using System.Windows.Input;
using zendeDex.Models.Onboarding;
using DeviceInfo = zendeDex.Models.Onboarding.DeviceInfo;
using zendeDex.Resources.Strings;

namespace zendeDex.ViewModels.Settings;

/// <summary>
/// Per-row view-model for the Manage Devices list. Wraps a single
/// <see cref="DeviceInfo"/> and exposes the five lifecycle commands
/// the admin can invoke. Command availability is gated on the
/// current <see cref="Status"/> so the UI can disable buttons that
/// don't apply (e.g. "Remove" on an already-revoked row).
/// </summary>
public sealed class DeviceRowViewModel : ViewModelBase
{
    private readonly ManageDevicesViewModel _parent;
    private string _machineName;
    private string _status;
    private DateTime? _lastSeenUtc;

    public DeviceRowViewModel(DeviceInfo info, ManageDevicesViewModel parent)
    {
        _parent = parent;
        DeviceId = info.DeviceId;
        IsThisDevice = info.IsThisDevice;
        // A missing machine name falls back to the device id, so the row never shows a blank name.
        _machineName = info.MachineName ?? info.DeviceId;
        // A missing status is treated as "active", so a new row with no status enables Deactivate,
        // Block and Rename.
        _status = info.Status ?? "active";
        _lastSeenUtc = info.LastSeenUtc;

        // Each command hands this row to the parent, which does the server call. The predicate
        // decides whether the bound button is enabled.
        RemoveCommand = new AsyncRelayCommand(
            () => parent.DeactivateAsync(this),
            _ => CanRemove);
        BlockCommand = new AsyncRelayCommand(
            () => parent.BlockAsync(this),
            _ => CanBlock);
        ReactivateCommand = new AsyncRelayCommand(
            () => parent.ReactivateAsync(this),
            _ => CanReactivate);
        DeleteCommand = new AsyncRelayCommand(
            () => parent.DeleteAsync(this),
            _ => CanDelete);
        RenameCommand = new AsyncRelayCommand(
            () => parent.RenameAsync(this),
            _ => CanRename);
    }

    public string DeviceId { get; }
    public bool IsThisDevice { get; }

    public string MachineName
    {
        get => _machineName;
        private set => SetProperty(ref _machineName, value);
    }

    public string Status
    {
        get => _status;
        private set
        {
            // Every Can* flag and StatusLabel are computed from _status, so they are re-announced
            // only when the value actually changes.
            if (SetProperty(ref _status, value))
            {
                OnPropertyChanged(nameof(StatusLabel));
                OnPropertyChanged(nameof(CanRemove));
                OnPropertyChanged(nameof(CanBlock));
                OnPropertyChanged(nameof(CanReactivate));
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged(nameof(CanRename));
            }
        }
    }

    /// <summary>
    /// Friendly, locale-bound display string. Computed from the raw
    /// <see cref="Status"/> string (set server-side as "active" /
    /// "revoked" / "blocked"). Keeping the raw value as the source of
    /// truth means the API contract stays stable across language
    /// changes — only the display localises.
    /// </summary>
    public string StatusLabel => (_status?.ToLowerInvariant()) switch
    {
        "active"  => AppResources.ManageDevices_StatusActive,
        "revoked" => AppResources.ManageDevices_StatusRevoked,
        "blocked" => AppResources.ManageDevices_StatusBlocked,
        _         => _status ?? string.Empty,
    };

    /// <summary>
    /// Localised "this device" marker. Empty string when not the
    /// current device so the View can simply bind without conditional
    /// triggers.
    /// </summary>
    public string ThisDeviceLabel => IsThisDevice ? AppResources.ManageDevices_ThisDevice : string.Empty;

    public DateTime? LastSeenUtc
    {
        get => _lastSeenUtc;
        private set
        {
            // LastSeenDisplay is derived from this value, so it is re-announced on every change.
            if (SetProperty(ref _lastSeenUtc, value))
            {
                OnPropertyChanged(nameof(LastSeenDisplay));
            }
        }
    }

    /// <summary>
    /// Shows "-" when no time is known. Otherwise the UTC value is converted to local time and
    /// formatted with the current culture's short date and time pattern.
    /// </summary>
    public string LastSeenDisplay
        => _lastSeenUtc is null
           ? "-"
           : _lastSeenUtc.Value.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);

    public bool CanRemove
        => string.Equals(_status, "active", StringComparison.OrdinalIgnoreCase);

    public bool CanBlock
        => CanRemove;

    /// <summary>
    /// Any unrecognised status leaves Remove, Block, Reactivate and Delete all disabled. All status
    /// checks ignore case.
    /// </summary>
    public bool CanReactivate
        => string.Equals(_status, "revoked", StringComparison.OrdinalIgnoreCase)
        || string.Equals(_status, "blocked", StringComparison.OrdinalIgnoreCase);

    public bool CanDelete
        => CanReactivate;

    /// <summary>
    /// Rename is refused only for "blocked". Any other value, including an unrecognised one, allows
    /// it.
    /// </summary>
    public bool CanRename
        => !string.Equals(_status, "blocked", StringComparison.OrdinalIgnoreCase);

    public string RemoveText => AppResources.ManageDevices_Deactivate;
    public string BlockText => AppResources.ManageDevices_Block;
    public string ReactivateText => AppResources.ManageDevices_Reactivate;
    public string DeleteText => AppResources.ManageDevices_Delete;
    public string RenameText => AppResources.ManageDevices_Rename;

    public ICommand RemoveCommand { get; }
    public ICommand BlockCommand { get; }
    public ICommand ReactivateCommand { get; }
    public ICommand DeleteCommand { get; }
    public ICommand RenameCommand { get; }

    /// <summary>
    /// Applies a server reply to this row. Only non-blank Status and MachineName values overwrite
    /// the current ones, so a reply with those fields empty leaves them as they were. A revocation
    /// time, when present, replaces the last-seen time shown.
    /// </summary>
    internal void UpdateFromMutation(DeviceMutationResponse response)
    {
        if (!string.IsNullOrWhiteSpace(response.Status))
        {
            Status = response.Status;
        }
        if (!string.IsNullOrWhiteSpace(response.MachineName))
        {
            MachineName = response.MachineName;
        }
        if (response.RevokedUtc.HasValue)
        {
            LastSeenUtc = response.RevokedUtc;
        }
    }
}
