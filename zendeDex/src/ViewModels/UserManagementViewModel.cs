/*
 * Lets the user choose the client console access role, save it through the settings service and
 * see which of four capabilities that role grants. It also opens modal windows for backup,
 * restore, safe mode, disaster recovery, snapshots and the timeline, passing along the services
 * injected here. Construction starts loading the saved role without awaiting it, so the selection
 * is Accountant until the load finishes. Both load and save go through ISettingsService.LoadAsync.
 * Each selection change, and each completed load, recomputes the preview rows through
 * AppAuthorizationService. IsSavingRole blocks the save command while a save is running.
 */
using System.Collections.Generic;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Accountant;
using zendeDex.Models.Security;
using zendeDex.Services;
using zendeDex.Services.Backup;
using zendeDex.Services.Recovery;
using zendeDex.Services.Security;
using zendeDex.Services.Ui;
using zendeDex.ViewModels.Security;
using zendeDex.ViewModels.Recovery;
using zendeDex.ViewModels.Backup;
using zendeDex.ViewModels.Settings;
using zendeDex.ViewModels.Versioning;
using zendeDex.ViewModels.Timeline;
using zendeDex.Resources.Strings;

namespace zendeDex.ViewModels;

public class UserManagementViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly ICompanyService _companyService;
    private readonly ILocalBackupService _localBackupService;
    private readonly ICloudBackupService _cloudBackupService;
    private readonly IRestoreService _restoreService;
    private readonly ISettingsService _settingsService;
    private readonly IIntegrityChecker _integrityChecker;
    private readonly IAutoRepairService _autoRepairService;
    private readonly IRecoveryLogService _recoveryLogService;
    private readonly IEmployeeService _employeeService;
    private readonly IPaycheckService _paycheckService;
    /// <summary>
    /// Created here rather than injected, and used only to resolve the selected role name and to
    /// check capabilities for the preview rows.
    /// </summary>
    private readonly AppAuthorizationService _authorizationService = new();
    /// <summary>
    /// Optional callback that receives the role name after a save succeeds, so the caller can react
    /// to the new role. It is not invoked when loading or saving fails.
    /// </summary>
    private readonly Action<string>? _onRoleUpdated;
    /// <summary>
    /// Set through the field rather than the property, so no preview refresh runs here. The preview
    /// rows stay all false until LoadAccessRoleAsync refreshes them.
    /// </summary>
    private string _selectedAccessRole = nameof(ClientConsoleRole.Accountant);
    private string _roleStatusMessage = AppResources.UserManagement_SelectRolePrompt;
    private bool _isSavingRole;

    public UserManagementViewModel(
        Guid companyId,
        ICompanyService companyService,
        Company company,
        ILocalBackupService localBackupService,
        ICloudBackupService cloudBackupService,
        IRestoreService restoreService,
        ISettingsService settingsService,
        IIntegrityChecker integrityChecker,
        IAutoRepairService autoRepairService,
        IRecoveryLogService recoveryLogService,
        IEmployeeService employeeService,
        IPaycheckService paycheckService,
        Action<string>? onRoleUpdated = null)
    {
        _companyId = companyId;
        _companyService = companyService;
        _localBackupService = localBackupService;
        _cloudBackupService = cloudBackupService;
        _restoreService = restoreService;
        _settingsService = settingsService;
        _integrityChecker = integrityChecker;
        _autoRepairService = autoRepairService;
        _recoveryLogService = recoveryLogService;
        _employeeService = employeeService;
        _paycheckService = paycheckService;
        _onRoleUpdated = onRoleUpdated;
        Company = company;
        // The role choices are the enum's member names, so a stored setting only counts if it
        // matches one of these names, compared case-insensitively in LoadAccessRoleAsync.
        AccessRoles = Enum.GetNames<ClientConsoleRole>().ToList();
        // The rows start as not allowed. RefreshPermissionPreview depends on this order by index:
        // AI assistant at 0, bulk actions at 1, company switch at 2 and read-only workspace at 3.
        PermissionPreviewRows = new System.Collections.ObjectModel.ObservableCollection<RoleCapabilityPreviewRow>
        {
            new(AppResources.UserManagement_CapabilityAskAiAssistant, false),
            new(AppResources.UserManagement_CapabilityBulkActions, false),
            new(AppResources.UserManagement_CapabilitySwitchCompany, false),
            new(AppResources.UserManagement_CapabilityReadOnlyWorkspace, false)
        };
        OpenBackupWindowCommand = new RelayCommand(OpenBackupWindow);
         OpenRestoreWindowCommand = new RelayCommand(OpenRestoreWindow);
         OpenSafeModeWindowCommand = new RelayCommand(OpenSafeModeWindow);
        OpenDisasterRecoveryWizardCommand = new RelayCommand(OpenDisasterRecoveryWizard);
        OpenSnapshotBrowserWindowCommand = new AsyncRelayCommand(OpenSnapshotBrowserWindowAsync);
        OpenTimelineWindowCommand = new AsyncRelayCommand(OpenTimelineWindowAsync);
        // The can-execute predicate is false while a save runs, so repeated clicks cannot start
        // overlapping saves.
        SaveAccessRoleCommand = new AsyncRelayCommand(SaveAccessRoleAsync, _ => !IsSavingRole);
        // The task is discarded because a constructor cannot await. LoadAccessRoleAsync catches
        // its own exceptions and reports them through RoleStatusMessage, so a failure does not go
        // unobserved.
        _ = LoadAccessRoleAsync();
    }

    public Company Company { get; }
    public IReadOnlyList<string> AccessRoles { get; }
    public string SelectedAccessRole
    {
        get => _selectedAccessRole;
        set
        {
            // SetProperty returns false when the value is unchanged, so the preview is recomputed
            // only on a real change.
            if (!SetProperty(ref _selectedAccessRole, value))
            {
                return;
            }

            RefreshPermissionPreview();
        }
    }

    public string RoleStatusMessage
    {
        get => _roleStatusMessage;
        private set => SetProperty(ref _roleStatusMessage, value);
    }

    public bool IsSavingRole
    {
        get => _isSavingRole;
        private set
        {
            if (!SetProperty(ref _isSavingRole, value))
            {
                return;
            }

            // Asks WPF to re-query command availability, so the save command's IsSavingRole check
            // is re-evaluated when a save starts and when it ends.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }

    public ICommand OpenBackupWindowCommand { get; }
    public ICommand OpenRestoreWindowCommand { get; }
    public ICommand OpenSafeModeWindowCommand { get; }
    public ICommand OpenDisasterRecoveryWizardCommand { get; }
    public ICommand OpenSnapshotBrowserWindowCommand { get; }
    public ICommand OpenTimelineWindowCommand { get; }
    public ICommand SaveAccessRoleCommand { get; }
    public System.Collections.ObjectModel.ObservableCollection<RoleCapabilityPreviewRow> PermissionPreviewRows { get; }

    /// <summary>
    /// Each Open* method hands ModalModuleHost a factory that receives the dialog's close action
    /// and builds the child view model from this class's services, company id and company. The
    /// returned task is discarded because RelayCommand takes a synchronous action.
    /// </summary>
    private void OpenBackupWindow()
    {
        _ = ModalModuleHost.ShowDialogAsync(
            AppResources.DataCenter_WindowTitle,
            close => new DataMaintenanceViewModel(
                _companyService,
                _settingsService,
                App.DataMaintenanceService,
                _localBackupService,
                _cloudBackupService,
                _restoreService,
                _companyId,
                close));
    }

    private void OpenRestoreWindow()
    {
        _ = ModalModuleHost.ShowDialogAsync(
            AppResources.BackupRestore_WindowTitle,
            close => new BackupRestoreHubViewModel(
                _localBackupService,
                _cloudBackupService,
                _companyService,
                _settingsService,
                _restoreService,
                close,
                openedInModalDialog: true,
                companyId: _companyId,
                company: Company));
    }

    private void OpenSafeModeWindow()
    {
        _ = ModalModuleHost.ShowDialogAsync(
            AppResources.UserManagement_SafeMode,
            close => new SafeModeViewModel(
                _companyId,
                Company,
                _employeeService,
                _paycheckService,
                _settingsService,
                _restoreService,
                _autoRepairService,
                _recoveryLogService,
                _cloudBackupService,
                close));
    }

    /// <summary>
    /// This is the only dialog here that receives _integrityChecker, alongside both backup services
    /// and the company service.
    /// </summary>
    private void OpenDisasterRecoveryWizard()
    {
        _ = ModalModuleHost.ShowDialogAsync(
            "Disaster Recovery Wizard",
            close => new DisasterRecoveryWizardViewModel(
                _companyId,
                Company,
                _integrityChecker,
                _autoRepairService,
                _restoreService,
                _cloudBackupService,
                _recoveryLogService,
                _settingsService,
                _localBackupService,
                _companyService,
                close));
    }

    /// <summary>
    /// The snapshot and rollback services are static App properties that can be null. If either is
    /// missing, an info message is shown and no window opens. ConfigureAwait(true) keeps the
    /// continuation on the UI context that owns the dialogs.
    /// </summary>
    private async Task OpenSnapshotBrowserWindowAsync()
    {
        if (App.SnapshotService is null || App.RollbackService is null)
        {
            await UiDialogHelper.ShowInfoAsync(AppResources.UserManagement_WindowVersioning, AppResources.UserManagement_SnapshotServiceNotInitialized).ConfigureAwait(true);
            return;
        }

        await ModalModuleHost.ShowDialogAsync(
            AppResources.UserManagement_Snapshots,
            close => new SnapshotBrowserViewModel(_companyId, App.SnapshotService, App.RollbackService, close)).ConfigureAwait(true);
    }

    /// <summary>
    /// The timeline window needs all three static services: timeline, snapshot and rollback. If any
    /// is null, only the info message appears.
    /// </summary>
    private async Task OpenTimelineWindowAsync()
    {
        if (App.TimelineService is null || App.SnapshotService is null || App.RollbackService is null)
        {
            await UiDialogHelper.ShowInfoAsync(AppResources.UserManagement_WindowTimeline, AppResources.UserManagement_TimelineServiceNotInitialized).ConfigureAwait(true);
            return;
        }

        await ModalModuleHost.ShowDialogAsync(
            AppResources.UserManagement_Timeline,
            close => new TimelineViewModel(_companyId, App.TimelineService, App.SnapshotService, App.RollbackService, close)).ConfigureAwait(true);
    }

    /// <summary>
    /// Matches the stored role against AccessRoles without regard to case, then takes the list's
    /// own spelling. For example, a stored "accountant" selects "Accountant". An empty,
    /// whitespace-only or unknown value falls back to Accountant.
    /// </summary>
    private async Task LoadAccessRoleAsync()
    {
        try
        {
            var settings = await _settingsService.LoadAsync();
            var fromSettings = settings.ClientConsoleRole;
            if (!string.IsNullOrWhiteSpace(fromSettings) &&
                AccessRoles.Contains(fromSettings, StringComparer.OrdinalIgnoreCase))
            {
                SelectedAccessRole = AccessRoles.First(x => x.Equals(fromSettings, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                SelectedAccessRole = nameof(ClientConsoleRole.Accountant);
            }

            RoleStatusMessage = string.Format(AppResources.UserManagement_CurrentRoleFormat, SelectedAccessRole);
            // This explicit refresh is needed because the setter skips refreshing when the value
            // is unchanged. For example, a stored Accountant equals the initial selection, so the
            // setter alone would leave every row false.
            RefreshPermissionPreview();
        }
        catch (Exception ex)
        {
            // On failure the selection and preview rows keep whatever they held, and only the
            // status message reports the error.
            RoleStatusMessage = string.Format(AppResources.UserManagement_LoadRoleFailedFormat, ex.Message);
        }
    }

    /// <summary>
    /// Loads the current settings fresh and changes only ClientConsoleRole before saving, so every
    /// other loaded setting is written back as it was read. An empty or whitespace selection does
    /// nothing and leaves IsSavingRole untouched.
    /// </summary>
    private async Task SaveAccessRoleAsync()
    {
        if (string.IsNullOrWhiteSpace(SelectedAccessRole))
        {
            return;
        }

        IsSavingRole = true;
        try
        {
            var settings = await _settingsService.LoadAsync();
            settings.ClientConsoleRole = SelectedAccessRole.Trim();
            await _settingsService.SaveAsync(settings);
            RoleStatusMessage = string.Format(AppResources.UserManagement_RoleUpdatedFormat, SelectedAccessRole);
            _onRoleUpdated?.Invoke(SelectedAccessRole);
        }
        catch (Exception ex)
        {
            RoleStatusMessage = string.Format(AppResources.UserManagement_SaveRoleFailedFormat, ex.Message);
        }
        finally
        {
            // Runs on both success and failure, so the save command always becomes available
            // again.
            IsSavingRole = false;
        }
    }

    /// <summary>
    /// Resolves the role once, then resets each row's name from the current resources and sets its
    /// allowed flag from CanAccess. The rows then refresh their localized display. If fewer than
    /// four rows exist, the method returns without changing anything, which keeps the fixed indexes
    /// below in range.
    /// </summary>
    private void RefreshPermissionPreview()
    {
        var role = _authorizationService.ResolveRole(SelectedAccessRole);
        if (PermissionPreviewRows.Count < 4)
        {
            return;
        }

        PermissionPreviewRows[0].UpdateCapabilityName(AppResources.UserManagement_CapabilityAskAiAssistant);
        PermissionPreviewRows[1].UpdateCapabilityName(AppResources.UserManagement_CapabilityBulkActions);
        PermissionPreviewRows[2].UpdateCapabilityName(AppResources.UserManagement_CapabilitySwitchCompany);
        PermissionPreviewRows[3].UpdateCapabilityName(AppResources.UserManagement_CapabilityReadOnlyWorkspace);

        PermissionPreviewRows[0].IsAllowed = _authorizationService.CanAccess(AppCapability.AskAiAssistant, role);
        PermissionPreviewRows[1].IsAllowed = _authorizationService.CanAccess(AppCapability.ClientConsoleBulkActions, role);
        PermissionPreviewRows[2].IsAllowed = _authorizationService.CanAccess(AppCapability.CompanySwitch, role);
        PermissionPreviewRows[3].IsAllowed = _authorizationService.CanAccess(AppCapability.ReadOnlyWorkspace, role);
        foreach (var row in PermissionPreviewRows)
        {
            row.RefreshLocalizedDisplay();
        }
    }
}
