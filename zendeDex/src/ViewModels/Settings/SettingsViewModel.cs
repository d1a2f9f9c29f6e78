/*
 * Backs a settings screen: it reads the stored application settings into bindable properties, lets
 * the view edit them, and writes them back through the settings service. Theme and font scale are
 * applied only after a successful save. The constructor starts three fire-and-forget loads:
 * general settings, liability-reminder preferences and SMS credit status. These may finish in any
 * order, and their failures show only as status text or not at all. Reminder preferences and the
 * sign-in token live in the onboarding state, which every reminder and SMS method loads fresh
 * instead of caching. Picker indices and their string values are kept in step by setters that
 * write the partner's backing field directly and raise its change notice, so no setter loop forms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Backup;
using zendeDex.Models.Security;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Backup;
using zendeDex.Services.EFile;
using zendeDex.Services.Maintenance;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Security;
using zendeDex.Services.Ui;
using zendeDex.ViewModels.Security;
using zendeDex.ViewModels.Shared;

namespace zendeDex.ViewModels.Settings;

public class SettingsViewModel : ViewModelBase
{
    private readonly ISettingsService _settingsService;
    private readonly INavigationService _navigation;
    private readonly IUiFontScaleService _uiFontScaleService;
    private readonly ITaxBundleService _taxBundleService;
    private readonly ICompanyService _companyService;
    private readonly IDataMaintenanceService _dataMaintenanceService;
    private readonly ILocalBackupService _localBackupService;
    private readonly ICloudBackupService _cloudBackupService;
    private readonly IRestoreService _restoreService;
    /// <summary>
    /// Optional, because the constructor defaults it to null. When it is null, Save skips the
    /// credential clean-up step entirely.
    /// </summary>
    private readonly CredentialVaultService _credentialVaultService;

    /// <summary>
    /// Mirrors Theme as 0 for Light and 1 for Dark. SyncThemePickerIndexFromTheme writes it
    /// directly so that ThemePickerIndex's setter does not run again.
    /// </summary>
    private int _themePickerIndex;
    private int _fontScalePickerIndex;
    private bool _requireDualApprovalForTaxTableImport;
    private bool _optInCloudBackupEnabled;
    /// <summary>
    /// Not exposed to the view. It comes from the stored settings or the folder dialog, and Save
    /// writes it back only while a folder path is set.
    /// </summary>
    private string _autoBackupFolderBookmark;
    private bool _autoBackupIncludeSettings;
    private bool _dashboardSimpleModeDefault;
    private bool _useManagedEFileApiRelay;
    private bool _remindersEnabled;
    private bool _remindersSmsEnabled;
    private bool _remindersEmailEnabled;
    private string _theme = "Light";
    private string _selectedUiFontScale = "Default";
    private bool _autoUpdateTaxTables = true;
    private string _dataFolderPath = string.Empty;
    private string _portalBackupApiBaseUrl = string.Empty;
    private string _portalBackupApiKey = string.Empty;
    private string _portalBackupApiPassword = string.Empty;
    private string _portalBackupUsername = string.Empty;
    private string _portalBackupStoreId = string.Empty;
    private string _portalBackupUserPasscode = string.Empty;
    private int _cloudBackupRetentionCount = 10;
    private bool _autoBackupEnabled = true;
    private string _autoBackupFrequency = "Daily";
    private bool _autoBackupBeforePayrollRun = true;
    private bool _autoBackupBeforeYearEndRun = true;
    private bool _autoBackupBeforeUpdates = true;
    private string _autoBackupFolderPath = string.Empty;
    /// <summary>
    /// Holds the persisted string form of the scope, not the enum. The two scope flag properties
    /// parse it on every read.
    /// </summary>
    private string _autoBackupEnvironmentScope = "CompanyOnly";
    private string _selectedAccessRole = "Accountant";
    private string _managedEFileApiBaseUrl = string.Empty;
    private string _managedEFileApiKey = string.Empty;
    private string _openAiApiKey = string.Empty;
    private string _openAiApiUrl = string.Empty;
    private string _openAiModel = string.Empty;
    private string _askAiPosApiBaseUrl = string.Empty;
    private decimal _payrollDeltaAnomalyThresholdPercent = 20m;
    private string _serviceBureauEroLegalName = string.Empty;
    private string _serviceBureauEroId = string.Empty;
    private string _serviceBureauTransmissionSoftwareId = string.Empty;
    private string _statusMessage = string.Empty;

    /// <summary>
    /// The order matters: index 0 is Light and index 1 is Dark, which matches the mapping in
    /// ThemePickerIndex and SyncThemePickerIndexFromTheme.
    /// </summary>
    public IReadOnlyList<string> ThemeOptionLabels { get; } = new[]
    {
        AppResources.Settings_Theme_Light,
        AppResources.Settings_Theme_Dark
    };

    public SettingsViewModel(
        ISettingsService settingsService,
        INavigationService navigation,
        IUiFontScaleService uiFontScaleService,
        ITaxBundleService taxBundleService,
        ICompanyService companyService,
        IDataMaintenanceService dataMaintenanceService,
        ILocalBackupService localBackupService,
        ICloudBackupService cloudBackupService,
        IRestoreService restoreService,
        CredentialVaultService credentialVaultService = null)
    {
        _settingsService = settingsService;
        _navigation = navigation;
        _uiFontScaleService = uiFontScaleService;
        _taxBundleService = taxBundleService;
        _companyService = companyService;
        _dataMaintenanceService = dataMaintenanceService;
        _localBackupService = localBackupService;
        _cloudBackupService = cloudBackupService;
        _restoreService = restoreService;
        _credentialVaultService = credentialVaultService;
        DefaultUsState = new UsStatePickerBindings();

        // The role picker lists the enum member names. RefreshPermissionPreview passes the chosen
        // name to the authorization service to resolve a role.
        AccessRoles = Enum.GetNames<Models.Accountant.ClientConsoleRole>().ToList();
        // The four rows are created in a fixed order: assistant, bulk actions, company switch,
        // read-only workspace. RefreshPermissionPreview addresses them by index 0 to 3, so adding
        // or reordering rows here must be matched there.
        PermissionPreviewRows = new System.Collections.ObjectModel.ObservableCollection<RoleCapabilityPreviewRow>
        {
            new(AppResources.UserManagement_CapabilityAskAiAssistant, false),
            new(AppResources.UserManagement_CapabilityBulkActions, false),
            new(AppResources.UserManagement_CapabilitySwitchCompany, false),
            new(AppResources.UserManagement_CapabilityReadOnlyWorkspace, false)
        };

        SaveCommand = new RelayCommand(Save);
        OpenTaxUpdateCommand = new RelayCommand(OpenTaxUpdateWindow);
        OpenDataMaintenanceCommand = new RelayCommand(OpenDataMaintenanceWindow);
        OpenEFilePayrollGuideCommand = new RelayCommand(() =>
            _navigation.NavigateTo<EFilePayrollGuideViewModel>(EFilePayrollGuideContext.ForSettings()));
        OpenTermsOfUseFromSettingsCommand = new RelayCommand(() =>
            _navigation.NavigateTo<Landing.LegalDocumentViewModel>(new Landing.LegalDocumentNavigation(
                Landing.LegalDocumentKind.TermsOfUse,
                ReturnToSettings: true)));
        OpenPrivacyPolicyFromSettingsCommand = new RelayCommand(() =>
            _navigation.NavigateTo<Landing.LegalDocumentViewModel>(new Landing.LegalDocumentNavigation(
                Landing.LegalDocumentKind.PrivacyPolicy,
                ReturnToSettings: true)));
        BrowseAutoBackupFolderCommand = new RelayCommand(BrowseAutoBackupFolder);
        SaveRemindersCommand = new AsyncRelayCommand(SaveRemindersAsync);
        SendTestReminderCommand = new AsyncRelayCommand(SendTestReminderAsync);
        RefreshSmsCreditCommand = new AsyncRelayCommand(RefreshSmsCreditAsync);
        BuySmsCreditCommand = new RelayCommand(_ => OpenSmsCreditPurchaseUrl());
        OpenManageDevicesCommand = new RelayCommand(() =>
            _navigation.NavigateTo<ManageDevicesViewModel>());

        // These three calls are not awaited, so they run concurrently, and the constructor returns
        // before any property is filled. Each one catches its own exceptions.
        _ = LoadAsync();

        // Reminders bootstrap.
        _ = LoadRemindersAsync();
        _ = RefreshSmsCreditAsync();
    }

    public UsStatePickerBindings DefaultUsState { get; }

    public bool AutoUpdateTaxTables
    {
        get => _autoUpdateTaxTables;
        set => SetProperty(ref _autoUpdateTaxTables, value);
    }

    public string DataFolderPath
    {
        get => _dataFolderPath;
        set => SetProperty(ref _dataFolderPath, value);
    }

    public bool RequireDualApprovalForTaxTableImport
    {
        get => _requireDualApprovalForTaxTableImport;
        set => SetProperty(ref _requireDualApprovalForTaxTableImport, value);
    }

    public string SelectedAccessRole
    {
        get => _selectedAccessRole;
        set
        {
            // A repeated value returns early without refreshing the preview. That is why LoadAsync
            // calls RefreshPermissionPreview again after it sets the role.
            if (!SetProperty(ref _selectedAccessRole, value))
            {
                return;
            }

            RefreshPermissionPreview();
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// Created per view model rather than injected. Only RefreshPermissionPreview uses it, to map a
    /// role name to a role and to check capabilities.
    /// </summary>
    private readonly AppAuthorizationService _authorizationService = new();

    // ---------------------------------------------------------- Reminders

    private string _remindersPhone = string.Empty;
    private string _remindersEmail = string.Empty;
    private string _remindersLeadDays = "5";
    private string _remindersStatus = string.Empty;
    private string _smsCreditUsageSummary = string.Empty;
    private string _smsCreditPurchaseUrl = string.Empty;

    public string Theme
    {
        get => _theme;
        set
        {
            // Blank or null becomes "Light", and other values are only trimmed, not validated. For
            // example, " dark " is stored as "dark", and the picker still shows index 1 because
            // the sync compares case-insensitively.
            var normalized = string.IsNullOrWhiteSpace(value) ? "Light" : value.Trim();
            if (!SetProperty(ref _theme, normalized))
            {
                return;
            }

            // Updates the picker's backing field without its setter, so assigning Theme from
            // ThemePickerIndex does not bounce back into ThemePickerIndex.
            SyncThemePickerIndexFromTheme();
        }
    }

    public int ThemePickerIndex
    {
        get => _themePickerIndex;
        set
        {
            if (!SetProperty(ref _themePickerIndex, value))
            {
                return;
            }

            // Any index other than 1 maps to Light. For example, -1 (no selection) sets Theme to
            // "Light", and the sync then stores index 0.
            Theme = value == 1 ? "Dark" : "Light";
        }
    }

    /// <summary>
    /// Rebuilt on every read from the service's preset list. Label positions line up with preset
    /// positions, which FontScalePickerIndex relies on.
    /// </summary>
    public IReadOnlyList<string> FontScaleOptionLabels =>
        _uiFontScaleService.Presets.Select(_uiFontScaleService.GetDisplayName).ToList();

    public int FontScalePickerIndex
    {
        get => _fontScalePickerIndex;
        set
        {
            if (!SetProperty(ref _fontScalePickerIndex, value))
            {
                return;
            }

            // An out-of-range index is still stored and announced, but the preset is left
            // unchanged. For example, with 3 presets, index 5 keeps the current
            // SelectedUiFontScale.
            if (value >= 0 && value < _uiFontScaleService.Presets.Count)
            {
                SelectedUiFontScale = _uiFontScaleService.Presets[value];
            }
        }
    }

    public string SelectedUiFontScale
    {
        get => _selectedUiFontScale;
        private set
        {
            // Incoming values go through the service's normalizer before they are stored. The
            // picker index is then found by a case-insensitive match, falling back to 0 when
            // nothing matches.
            var normalized = UiFontScaleService.NormalizePreset(value);
            if (!SetProperty(ref _selectedUiFontScale, normalized))
            {
                return;
            }

            SyncFontScalePickerIndexFromPreset();
        }
    }

    public bool RemindersEnabled
    {
        get => _remindersEnabled;
        set
        {
            // Turning reminders off also clears both channel toggles. Turning them back on does
            // not restore the channels, so the user has to tick them again.
            if (SetProperty(ref _remindersEnabled, value) && !value)
            {
                RemindersSmsEnabled = false;
                RemindersEmailEnabled = false;
            }
        }
    }

    public bool RemindersSmsEnabled
    {
        get => _remindersSmsEnabled;
        set => SetProperty(ref _remindersSmsEnabled, value);
    }

    public bool RemindersEmailEnabled
    {
        get => _remindersEmailEnabled;
        set => SetProperty(ref _remindersEmailEnabled, value);
    }

    public string RemindersPhone
    {
        get => _remindersPhone;
        set => SetProperty(ref _remindersPhone, value);
    }

    public string RemindersEmail
    {
        get => _remindersEmail;
        set => SetProperty(ref _remindersEmail, value);
    }

    public string RemindersLeadDays
    {
        get => _remindersLeadDays;
        set => SetProperty(ref _remindersLeadDays, value);
    }

    public string RemindersStatus
    {
        get => _remindersStatus;
        set
        {
            if (SetProperty(ref _remindersStatus, value))
            {
                // HasRemindersStatus is computed from the field, so it needs its own change notice
                // whenever the status text changes.
                OnPropertyChanged(nameof(HasRemindersStatus));
            }
        }
    }

    public bool HasRemindersStatus => !string.IsNullOrWhiteSpace(_remindersStatus);

    public ICommand SaveRemindersCommand { get; private set; }
    public ICommand SendTestReminderCommand { get; private set; }

    /// <summary>
    /// SMS credit wallet summary, refreshed on demand. Empty while
    /// the user is signed out.
    /// </summary>
    public string SmsCreditUsageSummary
    {
        get => _smsCreditUsageSummary;
        private set => SetProperty(ref _smsCreditUsageSummary, value);
    }

    public ICommand RefreshSmsCreditCommand { get; private set; }
    public ICommand BuySmsCreditCommand { get; private set; }

    public ICommand OpenManageDevicesCommand { get; private set; }

    public bool DashboardSimpleModeDefault
    {
        get => _dashboardSimpleModeDefault;
        set => SetProperty(ref _dashboardSimpleModeDefault, value);
    }

    public string PortalBackupApiBaseUrl
    {
        get => _portalBackupApiBaseUrl;
        set => SetProperty(ref _portalBackupApiBaseUrl, value);
    }

    public string PortalBackupApiKey
    {
        get => _portalBackupApiKey;
        set => SetProperty(ref _portalBackupApiKey, value);
    }

    public string PortalBackupApiPassword
    {
        get => _portalBackupApiPassword;
        set => SetProperty(ref _portalBackupApiPassword, value);
    }

    public int CloudBackupRetentionCount
    {
        get => _cloudBackupRetentionCount;
        set => SetProperty(ref _cloudBackupRetentionCount, value);
    }

    public bool OptInCloudBackupEnabled
    {
        get => _optInCloudBackupEnabled;
        set => SetProperty(ref _optInCloudBackupEnabled, value);
    }

    public bool AutoBackupEnabled
    {
        get => _autoBackupEnabled;
        set => SetProperty(ref _autoBackupEnabled, value);
    }

    public string AutoBackupFrequency
    {
        get => _autoBackupFrequency;
        set => SetProperty(ref _autoBackupFrequency, value);
    }

    public bool AutoBackupBeforePayrollRun
    {
        get => _autoBackupBeforePayrollRun;
        set => SetProperty(ref _autoBackupBeforePayrollRun, value);
    }

    public bool AutoBackupBeforeYearEndRun
    {
        get => _autoBackupBeforeYearEndRun;
        set => SetProperty(ref _autoBackupBeforeYearEndRun, value);
    }

    public bool AutoBackupBeforeUpdates
    {
        get => _autoBackupBeforeUpdates;
        set => SetProperty(ref _autoBackupBeforeUpdates, value);
    }

    public string AutoBackupFolderPath
    {
        get => _autoBackupFolderPath;
        set => SetProperty(ref _autoBackupFolderPath, value);
    }

    public bool AutoBackupIncludeSettings
    {
        get => _autoBackupIncludeSettings;
        set => SetProperty(ref _autoBackupIncludeSettings, value);
    }

    public bool AutoBackupIsCompanyOnlyScope
    {
        // Read from the persisted string on every access, so the pair of flags always agrees with
        // _autoBackupEnvironmentScope.
        get => BackupEnvironmentScopeHelper.Parse(_autoBackupEnvironmentScope) == BackupEnvironmentScope.CompanyOnly;
        set
        {
            // Used as a radio-button pair: only the option being checked changes the scope.
            // Unchecking a button has no effect, because its partner's true assignment does the
            // work.
            if (!value)
            {
                return;
            }

            SetAutoBackupEnvironmentScope(BackupEnvironmentScope.CompanyOnly);
        }
    }

    public bool AutoBackupIsFullEnvironmentScope
    {
        get => BackupEnvironmentScopeHelper.Parse(_autoBackupEnvironmentScope) == BackupEnvironmentScope.FullEnvironment;
        set
        {
            if (!value)
            {
                return;
            }

            SetAutoBackupEnvironmentScope(BackupEnvironmentScope.FullEnvironment);
        }
    }

    public string AutoBackupProfileBlurb => AppResources.Settings_AutoBackup_ProfileBlurb;

    public string PortalBackupUsername
    {
        get => _portalBackupUsername;
        set => SetProperty(ref _portalBackupUsername, value);
    }

    public string PortalBackupStoreId
    {
        get => _portalBackupStoreId;
        set => SetProperty(ref _portalBackupStoreId, value);
    }

    public string PortalBackupUserPasscode
    {
        get => _portalBackupUserPasscode;
        set => SetProperty(ref _portalBackupUserPasscode, value);
    }

    public bool UseManagedEFileApiRelay
    {
        get => _useManagedEFileApiRelay;
        set => SetProperty(ref _useManagedEFileApiRelay, value);
    }

    public string ManagedEFileApiBaseUrl
    {
        get => _managedEFileApiBaseUrl;
        set => SetProperty(ref _managedEFileApiBaseUrl, value);
    }

    public string ManagedEFileApiKey
    {
        get => _managedEFileApiKey;
        set => SetProperty(ref _managedEFileApiKey, value);
    }

    public string OpenAiApiKey
    {
        get => _openAiApiKey;
        set => SetProperty(ref _openAiApiKey, value);
    }

    public string OpenAiApiUrl
    {
        get => _openAiApiUrl;
        set => SetProperty(ref _openAiApiUrl, value);
    }

    public string OpenAiModel
    {
        get => _openAiModel;
        set => SetProperty(ref _openAiModel, value);
    }

    public string AskAiPosApiBaseUrl
    {
        get => _askAiPosApiBaseUrl;
        set => SetProperty(ref _askAiPosApiBaseUrl, value);
    }

    public decimal PayrollDeltaAnomalyThresholdPercent
    {
        get => _payrollDeltaAnomalyThresholdPercent;
        set => SetProperty(ref _payrollDeltaAnomalyThresholdPercent, value);
    }

    public string ServiceBureauEroLegalName
    {
        get => _serviceBureauEroLegalName;
        set => SetProperty(ref _serviceBureauEroLegalName, value);
    }

    public string ServiceBureauEroId
    {
        get => _serviceBureauEroId;
        set => SetProperty(ref _serviceBureauEroId, value);
    }

    public string ServiceBureauTransmissionSoftwareId
    {
        get => _serviceBureauTransmissionSoftwareId;
        set => SetProperty(ref _serviceBureauTransmissionSoftwareId, value);
    }

    public ICommand SaveCommand { get; }

    public ICommand OpenTaxUpdateCommand { get; }

    public ICommand OpenDataMaintenanceCommand { get; }

    public ICommand OpenEFilePayrollGuideCommand { get; }

    public ICommand OpenTermsOfUseFromSettingsCommand { get; }

    public ICommand OpenPrivacyPolicyFromSettingsCommand { get; }

    public ICommand BrowseAutoBackupFolderCommand { get; }

    public IReadOnlyList<string> AccessRoles { get; }
    /// <summary>
    /// Save accepts only these two values. Any other frequency, such as one read from older
    /// settings, is written back as "Daily".
    /// </summary>
    public IReadOnlyList<string> AutoBackupFrequencies { get; } = new[] { "Daily", "Weekly" };

    public System.Collections.ObjectModel.ObservableCollection<RoleCapabilityPreviewRow> PermissionPreviewRows { get; }

    public string TaxTableStateSettingHint => AppResources.Settings_TaxTableDefaultStateHint;

    private async Task LoadAsync()
    {
        try
        {
            var settings = await _settingsService.LoadAsync();
            // Repeats the blank-to-Light rule of the Theme setter. Through that setter, it also
            // sets the theme picker index.
            Theme = string.IsNullOrWhiteSpace(settings.Theme) ? "Light" : settings.Theme.Trim();
            SelectedUiFontScale = settings.UiFontScale;
            // notify is false so that loading the stored state does not look like a
            // user selection.
            DefaultUsState.SetCode(settings.DefaultState, notify: false);
            AutoUpdateTaxTables = settings.AutoUpdateTaxTables;
            RequireDualApprovalForTaxTableImport = settings.RequireDualApprovalForTaxTableImport;
            DataFolderPath = settings.DataFolderPath;
            PortalBackupApiBaseUrl = settings.PortalBackupApiBaseUrl ?? string.Empty;
            PortalBackupApiKey = settings.PortalBackupApiKey ?? string.Empty;
            PortalBackupApiPassword = settings.PortalBackupApiPassword ?? string.Empty;
            // When no backup username or store ID is stored, the account email and store ID from
            // the onboarding data fill in. Save later persists whatever is shown.
            PortalBackupUsername = !string.IsNullOrWhiteSpace(settings.PortalBackupUsername)
                ? settings.PortalBackupUsername
                : settings.Onboarding.AccountEmail ?? string.Empty;
            PortalBackupStoreId = !string.IsNullOrWhiteSpace(settings.PortalBackupStoreId)
                ? settings.PortalBackupStoreId
                : settings.Onboarding.StoreId ?? string.Empty;
            PortalBackupUserPasscode = settings.PortalBackupUserPasscode ?? string.Empty;
            // A stored count of 0 or less is shown as 1. Save applies the same floor.
            CloudBackupRetentionCount = Math.Max(1, settings.CloudBackupRetentionCount);
            OptInCloudBackupEnabled = settings.OptInCloudBackupEnabled;
            AutoBackupEnabled = settings.AutoBackupEnabled;
            AutoBackupFrequency = string.IsNullOrWhiteSpace(settings.AutoBackupFrequency)
                ? "Daily"
                : settings.AutoBackupFrequency.Trim();
            AutoBackupBeforePayrollRun = settings.AutoBackupBeforePayrollRun;
            AutoBackupBeforeYearEndRun = settings.AutoBackupBeforeYearEndRun;
            AutoBackupBeforeUpdates = settings.AutoBackupBeforeUpdates;
            AutoBackupFolderPath = settings.AutoBackupFolderPath ?? string.Empty;
            _autoBackupFolderBookmark = settings.AutoBackupFolderBookmark;

            // A parse-and-format round trip normalizes the stored scope string. It is written to
            // the field rather than through SetAutoBackupEnvironmentScope, so both flag notices
            // are raised by hand.
            _autoBackupEnvironmentScope = BackupEnvironmentScopeHelper.ToPersistedString(
                BackupEnvironmentScopeHelper.Parse(settings.AutoBackupEnvironmentScope));
            OnPropertyChanged(nameof(AutoBackupIsCompanyOnlyScope));
            OnPropertyChanged(nameof(AutoBackupIsFullEnvironmentScope));

            AutoBackupIncludeSettings = settings.AutoBackupIncludeSettings;
            UseManagedEFileApiRelay = settings.UseManagedEFileApiRelay;
            ManagedEFileApiBaseUrl = settings.ManagedEFileApiBaseUrl ?? string.Empty;
            ManagedEFileApiKey = settings.ManagedEFileApiKey ?? string.Empty;
            OpenAiApiKey = settings.OpenAiApiKey ?? string.Empty;
            OpenAiApiUrl = settings.OpenAiApiUrl ?? string.Empty;
            OpenAiModel = settings.OpenAiModel ?? string.Empty;
            AskAiPosApiBaseUrl = settings.AskAiPosApiBaseUrl ?? string.Empty;
            // Zero or negative falls back to 20, and the result is then clamped to 1–200. For
            // example, -3 becomes 20, 0.5 becomes 1 and 350 becomes 200. Save applies the same
            // rule.
            PayrollDeltaAnomalyThresholdPercent = Math.Clamp(
                settings.PayrollDeltaAnomalyThresholdPercent <= 0m ? 20m : settings.PayrollDeltaAnomalyThresholdPercent,
                1m,
                200m);
            // Default to Accountant when the preference is unset.
            SelectedAccessRole = string.IsNullOrWhiteSpace(settings.ClientConsoleRole) ? "Accountant" : settings.ClientConsoleRole;
            DashboardSimpleModeDefault = settings.DashboardSimpleModeDefault;
            ServiceBureauEroLegalName = settings.ServiceBureauEroLegalName ?? string.Empty;
            ServiceBureauEroId = settings.ServiceBureauEroId ?? string.Empty;
            ServiceBureauTransmissionSoftwareId = settings.ServiceBureauTransmissionSoftwareId ?? string.Empty;
            // Needed because the role setter skips the refresh when the loaded role equals the
            // default "Accountant" already held.
            RefreshPermissionPreview();
        }
        catch (Exception ex)
        {
            // Properties assigned before the exception keep their loaded values, and the rest keep
            // their field defaults.
            StatusMessage = "Load failed: " + ex.Message;
        }
    }

    /// <summary>
    /// The handler is async void because it is a command, so every step sits inside the try. The
    /// snapshot is taken before the settings are loaded and overwritten; if it fails, the save is
    /// reported as failed and nothing is written.
    /// </summary>
    private async void Save()
    {
        StatusMessage = string.Empty;
        
        try
        {
            // Automatic Snapshot
            if (App.SnapshotService != null)
            {
                await App.SnapshotService.CreateSettingsSnapshotAsync(
                    Guid.Empty,
                    "Automatic snapshot before settings change.",
                    "Pre-SettingsChange",
                    Environment.UserName);
            }

            // Always re-load AppSettings from disk before mutating to avoid wiping
            // unrelated fields (e.g. dashboard layout preferences) that may have
            // been updated elsewhere since this view model initialized.
            var settings = await _settingsService.LoadAsync();
            // Read from the freshly loaded settings before they are overwritten. Only a change
            // from off to on triggers the credential clean-up below.
            var previousRelayMode = settings.UseManagedEFileApiRelay;
            settings.Theme = Theme;
            settings.UiFontScale = SelectedUiFontScale;
            settings.DefaultState = DefaultUsState.SelectedCode;
            settings.AutoUpdateTaxTables = AutoUpdateTaxTables;
            settings.RequireDualApprovalForTaxTableImport = RequireDualApprovalForTaxTableImport;
            // The data folder comes from the settings service's static path lookup, not from the
            // DataFolderPath property.
            settings.DataFolderPath = SettingsService.GetDataFolderPath();
            // Across these fields, whitespace-only input is stored as null, and other values are
            // trimmed. The API password and user passcode are kept exactly as typed, without
            // trimming.
            settings.PortalBackupApiBaseUrl = string.IsNullOrWhiteSpace(PortalBackupApiBaseUrl) ? null : PortalBackupApiBaseUrl.Trim();
            settings.PortalBackupApiKey = string.IsNullOrWhiteSpace(PortalBackupApiKey) ? null : PortalBackupApiKey.Trim();
            settings.PortalBackupApiPassword = string.IsNullOrWhiteSpace(PortalBackupApiPassword) ? null : PortalBackupApiPassword;
            settings.PortalBackupUsername = string.IsNullOrWhiteSpace(PortalBackupUsername) ? null : PortalBackupUsername.Trim();
            settings.PortalBackupStoreId = string.IsNullOrWhiteSpace(PortalBackupStoreId) ? null : PortalBackupStoreId.Trim();
            settings.PortalBackupUserPasscode = string.IsNullOrWhiteSpace(PortalBackupUserPasscode) ? null : PortalBackupUserPasscode;
            settings.CloudBackupRetentionCount = Math.Max(1, CloudBackupRetentionCount);
            settings.OptInCloudBackupEnabled = OptInCloudBackupEnabled;
            settings.AutoBackupEnabled = AutoBackupEnabled;
            settings.AutoBackupFrequency = AutoBackupFrequencies.Contains(AutoBackupFrequency)
                ? AutoBackupFrequency
                : "Daily";
            settings.AutoBackupBeforePayrollRun = AutoBackupBeforePayrollRun;
            settings.AutoBackupBeforeYearEndRun = AutoBackupBeforeYearEndRun;
            settings.AutoBackupBeforeUpdates = AutoBackupBeforeUpdates;
            settings.AutoBackupFolderPath = string.IsNullOrWhiteSpace(AutoBackupFolderPath)
                ? null
                : AutoBackupFolderPath.Trim();
            // The bookmark is persisted only while a folder path is present. Clearing the path
            // therefore drops the bookmark too.
            settings.AutoBackupFolderBookmark = string.IsNullOrWhiteSpace(AutoBackupFolderPath) ? null : _autoBackupFolderBookmark;
            settings.AutoBackupEnvironmentScope = BackupEnvironmentScopeHelper.ToPersistedString(
                BackupEnvironmentScopeHelper.Parse(_autoBackupEnvironmentScope));
            settings.AutoBackupIncludeSettings = AutoBackupIncludeSettings;
            settings.UseManagedEFileApiRelay = UseManagedEFileApiRelay;
            settings.ManagedEFileApiBaseUrl = string.IsNullOrWhiteSpace(ManagedEFileApiBaseUrl) ? null : ManagedEFileApiBaseUrl.Trim();
            settings.ManagedEFileApiKey = string.IsNullOrWhiteSpace(ManagedEFileApiKey) ? null : ManagedEFileApiKey.Trim();
            settings.OpenAiApiKey = string.IsNullOrWhiteSpace(OpenAiApiKey) ? null : OpenAiApiKey.Trim();
            settings.OpenAiApiUrl = string.IsNullOrWhiteSpace(OpenAiApiUrl) ? null : OpenAiApiUrl.Trim();
            settings.OpenAiModel = string.IsNullOrWhiteSpace(OpenAiModel) ? null : OpenAiModel.Trim();
            settings.AskAiPosApiBaseUrl = string.IsNullOrWhiteSpace(AskAiPosApiBaseUrl) ? null : AskAiPosApiBaseUrl.Trim();
            settings.PayrollDeltaAnomalyThresholdPercent = Math.Clamp(
                PayrollDeltaAnomalyThresholdPercent <= 0m ? 20m : PayrollDeltaAnomalyThresholdPercent,
                1m,
                200m);
            settings.ClientConsoleRole = string.IsNullOrWhiteSpace(SelectedAccessRole)
                ? "Accountant"
                : SelectedAccessRole;
            settings.DashboardSimpleModeDefault = DashboardSimpleModeDefault;
            settings.ServiceBureauEroLegalName = ServiceBureauEroLegalName.Trim();
            settings.ServiceBureauEroId = ServiceBureauEroId.Trim();
            settings.ServiceBureauTransmissionSoftwareId = ServiceBureauTransmissionSoftwareId.Trim();
            // Theme and font scale are applied only after this write succeeds. If SaveAsync
            // throws, the catch reports the failure and the UI keeps its current look.
            await _settingsService.SaveAsync(settings);
            ThemeApplier.Apply(settings.Theme);
            _uiFontScaleService.ApplyPreset(settings.UiFontScale);

            // Auto-cleanup: when user toggles relay ON, purge any
            // previously-captured EFILE credentials from the device so
            // the device becomes credential-free again.
            if (!previousRelayMode && settings.UseManagedEFileApiRelay && _credentialVaultService != null)
            {
                // The count returned by the vault selects between the two status messages. Zero
                // produces the "no local credential files" wording.
                var deleted = await _credentialVaultService.DeleteAllEFileCredentialsAsync();
                StatusMessage = deleted > 0
                    ? $"Settings saved. Managed relay enabled and {deleted} local credential file(s) were auto-deleted."
                    : "Settings saved. Managed relay enabled (no local credential files found).";
            }
            else
            {
                StatusMessage = "Settings saved.";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Save failed: " + ex.Message;
        }
    }

    private void OpenTaxUpdateWindow()
    {
        // Not awaited. The factory receives the host's close callback so the tax update module can
        // dismiss its own dialog.
        _ = ModalModuleHost.ShowDialogAsync(
            AppResources.TaxUpdate_Title,
            close => new TaxUpdateViewModel(_taxBundleService, close));
    }

    private void SetAutoBackupEnvironmentScope(BackupEnvironmentScope scope)
    {
        var persisted = BackupEnvironmentScopeHelper.ToPersistedString(scope);
        // An unchanged scope returns early. Otherwise both radio flags are announced, because both
        // are derived from this one string.
        if (!SetProperty(ref _autoBackupEnvironmentScope, persisted))
        {
            return;
        }

        OnPropertyChanged(nameof(AutoBackupIsCompanyOnlyScope));
        OnPropertyChanged(nameof(AutoBackupIsFullEnvironmentScope));
    }

    private void BrowseAutoBackupFolder()
    {
        var dialog = new Microsoft.Win32.OpenFolderDialog
        {
            Title = AppResources.Settings_AutoBackup_Folder
        };

        // The last folder is offered as the starting point only if it still exists on disk.
        if (!string.IsNullOrWhiteSpace(AutoBackupFolderPath) && Directory.Exists(AutoBackupFolderPath))
        {
            dialog.InitialDirectory = AutoBackupFolderPath;
        }

        // Cancelling, or a blank result, leaves both the path and the bookmark unchanged. A choice
        // replaces both together, and they are persisted only when Save runs.
        if (dialog.ShowDialog() == true && !string.IsNullOrWhiteSpace(dialog.FolderName))
        {
            AutoBackupFolderPath = dialog.FolderName;
            _autoBackupFolderBookmark = dialog.FolderBookmark;
        }
    }

    private void OpenDataMaintenanceWindow()
    {
        // Not awaited. The maintenance module gets the shared services plus the host's close
        // callback, with null passed in the remaining slot.
        _ = ModalModuleHost.ShowDialogAsync(
            AppResources.DataCenter_WindowTitle,
            close => new DataMaintenanceViewModel(
                _companyService,
                _settingsService,
                _dataMaintenanceService,
                _localBackupService,
                _cloudBackupService,
                _restoreService,
                null,
                close));
    }

    private void RefreshPermissionPreview()
    {
        var role = _authorizationService.ResolveRole(SelectedAccessRole);
        // Guards the fixed-index writes below. With fewer than four rows, the preview is left as
        // it is.
        if (PermissionPreviewRows.Count < 4)
        {
            return;
        }

        // Names are re-read from resources on each refresh, before the allowed flags are set and
        // each row's display text is rebuilt.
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

    private async Task LoadRemindersAsync()
    {
        try
        {
            // A new onboarding state service is built over the settings service on each call. The
            // reminder methods below do the same, so none of them share cached state.
            var state = new Services.Onboarding.OnboardingStateService(_settingsService);
            var snapshot = await state.LoadAsync().ConfigureAwait(true);
            var prefs = snapshot.LiabilityReminders;
            // Writes backing fields directly so that the RemindersEnabled setter does not clear
            // the channel flags during load. Each property is then announced explicitly.
            _remindersEnabled = prefs.Enabled;
            _remindersSmsEnabled = prefs.SmsEnabled;
            _remindersEmailEnabled = prefs.EmailEnabled;
            // A blank reminder phone or email falls back to the account's phone or email. A lead
            // time of 0 or less is shown as 5 days.
            _remindersPhone = string.IsNullOrWhiteSpace(prefs.Phone) ? snapshot.AccountPhone : prefs.Phone;
            _remindersEmail = string.IsNullOrWhiteSpace(prefs.Email) ? snapshot.AccountEmail : prefs.Email;
            _remindersLeadDays = (prefs.LeadDays <= 0 ? 5 : prefs.LeadDays).ToString();
            OnPropertyChanged(nameof(RemindersEnabled));
            OnPropertyChanged(nameof(RemindersSmsEnabled));
            OnPropertyChanged(nameof(RemindersEmailEnabled));
            OnPropertyChanged(nameof(RemindersPhone));
            OnPropertyChanged(nameof(RemindersEmail));
            OnPropertyChanged(nameof(RemindersLeadDays));
        }
        catch
        {
            // Soft-fail: reminders are opt-in, no failure should block the
            // Settings page from rendering.
        }
    }

    private async Task SaveRemindersAsync()
    {
        try
        {
            var state = new Services.Onboarding.OnboardingStateService(_settingsService);
            var snapshot = await state.LoadAsync().ConfigureAwait(true);
            var prefs = snapshot.LiabilityReminders;
            prefs.Enabled = RemindersEnabled;
            // A channel is stored as on only when reminders as a whole are on. For example,
            // Enabled false with SMS ticked stores SmsEnabled false.
            prefs.SmsEnabled = RemindersEnabled && RemindersSmsEnabled;
            prefs.EmailEnabled = RemindersEnabled && RemindersEmailEnabled;
            prefs.Phone = (RemindersPhone ?? string.Empty).Trim();
            prefs.Email = (RemindersEmail ?? string.Empty).Trim();
            // Non-numeric text leaves the stored lead days unchanged. A number is clamped to 1–30,
            // so "45" saves 30 and "0" saves 1.
            if (int.TryParse(RemindersLeadDays, out var leadDays))
            {
                prefs.LeadDays = Math.Clamp(leadDays, 1, 30);
            }

            // Each save clears the list of sent alerts and the last dispatch time before the
            // snapshot is written back.
            prefs.SentAlerts.Clear();
            prefs.LastDispatchAtUtc = null;

            // ConfigureAwait(true) resumes on the captured context, so RemindersStatus is set back
            // on the caller's thread.
            await state.SaveAsync(snapshot).ConfigureAwait(true);
            RemindersStatus = AppResources.LiabilityReminders_StatusSaved;
        }
        catch (Exception ex)
        {
            // This method catches its own exceptions. A failed save shows the message here and
            // does not throw to its caller.
            RemindersStatus = ex.Message;
        }
    }

    private async Task RefreshSmsCreditAsync()
    {
        try
        {
            var state = new Services.Onboarding.OnboardingStateService(_settingsService);
            var snapshot = await state.LoadAsync().ConfigureAwait(true);
            // With no sign-in token, the summary is cleared and no service call is made. The
            // stored purchase URL is left as it is.
            if (string.IsNullOrWhiteSpace(snapshot.AuthToken))
            {
                SmsCreditUsageSummary = string.Empty;
                return;
            }

            var api = new OnboardingApiService();
            var status = await api.GetSmsCreditStatusAsync(snapshot.AuthToken).ConfigureAwait(true);
            // Remembered for the Buy command and for the test-reminder flow.
            _smsCreditPurchaseUrl = status.PurchaseUrl;
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // Filled in the order remaining, purchased, sent, formatted with the current culture.
            SmsCreditUsageSummary = string.Format(
                culture,
                AppResources.SmsCredits_WalletSummaryFormat,
                status.CreditsRemaining,
                status.TotalPurchased,
                status.TotalSent);
        }
        catch
        {
            // Soft-fail: the Settings page must keep rendering even when the
            // service is unreachable.
        }
    }

    private void OpenSmsCreditPurchaseUrl()
    {
        // Open via the POS web session bridge so the user lands on the
        // page already signed in. Falls back to the bare purchase URL when
        // no auth token is on file (signed-out user).
        _ = LaunchSmsCreditPurchaseAsync();
    }

    private async Task LaunchSmsCreditPurchaseAsync()
    {
        try
        {
            // The inner block loads the sign-in token on a best-effort basis. If it fails, the
            // token stays empty and the raw URL is opened without bridging.
            var authToken = string.Empty;
            {
                try
                {
                    var state = new Services.Onboarding.OnboardingStateService(_settingsService);
                    var snapshot = await state.LoadAsync().ConfigureAwait(true);
                    authToken = snapshot.AuthToken ?? string.Empty;
                }
                catch
                {
                    // Bridge is best-effort; raw URL still works.
                }
            }

            // Uses the purchase URL from the last credit or test response when one is known.
            // Otherwise it falls back to the built-in address.
            var rawUrl = string.IsNullOrWhiteSpace(_smsCreditPurchaseUrl)
                ? "https://payroll-vendor.example/sms/purchase"
                : _smsCreditPurchaseUrl;

            string target;
            // Bridging is attempted only when there is a token and the URL parses as absolute. The
            // address is rebuilt from scheme, authority and path-with-query, so any fragment is
            // not carried over.
            if (!string.IsNullOrWhiteSpace(authToken) &&
                Uri.TryCreate(rawUrl, UriKind.Absolute, out var uri))
            {
                var path = string.IsNullOrEmpty(uri.PathAndQuery) ? "/sms/purchase" : uri.PathAndQuery;
                if (PosWebBridgeLaunchUrls.TryBuildBridgedUrl(
                        $"{uri.Scheme}://{uri.Authority}{path}",
                        authToken,
                        out var bridged))
                {
                    target = bridged;
                }
                else
                {
                    // If the bridge builder declines, the browser still opens the plain purchase
                    // page.
                    target = rawUrl;
                }
            }
            else
            {
                target = rawUrl;
            }

            // Shell execution hands the URL to the system's default handler instead of starting it
            // as a program.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = target,
                UseShellExecute = true
            });
        }
        catch
        {
            // No-op when the browser couldn't be launched.
        }
    }

    private async Task SendTestReminderAsync()
    {
        // The test needs reminders turned on and at least one channel ticked. Otherwise the
        // failure message is shown with the enable-toggle label as its argument.
        if (!(RemindersEnabled && (RemindersSmsEnabled || RemindersEmailEnabled)))
        {
            RemindersStatus = string.Format(
                AppResources.LiabilityReminders_StatusTestFailedFormat,
                AppResources.LiabilityReminders_EnableToggle);
            return;
        }

        try
        {
            // Persist current form values first so the dispatcher sees them.
            await SaveRemindersAsync().ConfigureAwait(true);
            // SaveRemindersAsync swallows its own errors, so the test is sent even if saving
            // failed. Exceptions from the dispatcher are caught below.
            var result = await App.LiabilityReminderDispatcher.SendTestAsync().ConfigureAwait(true);

            // An unticked channel is reported as skipped, whatever the dispatcher returned for it.
            var smsLabel = RemindersSmsEnabled
                ? DescribeChannel(result.SmsSent, result.SmsError)
                : AppResources.LiabilityReminders_StatusSkipped;
            var emailLabel = RemindersEmailEnabled
                ? DescribeChannel(result.EmailSent, result.EmailError)
                : AppResources.LiabilityReminders_StatusSkipped;
            RemindersStatus = string.Format(
                AppResources.LiabilityReminders_StatusTestSentFormat,
                smsLabel,
                emailLabel);

            // Out-of-credit is only a sensible nudge for the SMS path; for
            // email failures we leave the snippet alone.
            var outOfCredit = string.Equals(
                result.SmsErrorCode,
                "out_of_credit",
                StringComparison.OrdinalIgnoreCase);
            if (outOfCredit)
            {
                RemindersStatus += "  " + AppResources.SmsCredits_OutOfCreditNotice;
                // A purchase URL from the dispatch result replaces the stored one, so a later Buy
                // opens it.
                if (!string.IsNullOrWhiteSpace(result.PurchaseUrl))
                {
                    _smsCreditPurchaseUrl = result.PurchaseUrl;
                }
            }

            // Runs after every completed test, so the wallet figures show the credits just used.
            await RefreshSmsCreditAsync().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            RemindersStatus = string.Format(AppResources.LiabilityReminders_StatusTestFailedFormat, ex.Message);
        }
    }

    /// <summary>
    /// Maps one channel's outcome to a status label. Sent returns OK; not sent with a blank error
    /// returns Skipped; otherwise the failed format wraps the error, so (false, "timeout") yields
    /// that format filled with "timeout".
    /// </summary>
    internal static string DescribeChannel(bool sent, string err)
    {
        if (sent) return AppResources.LiabilityReminders_StatusOk;
        return string.IsNullOrWhiteSpace(err)
            ? AppResources.LiabilityReminders_StatusSkipped
            : string.Format(AppResources.LiabilityReminders_StatusFailedFormat, err);
    }

    private void SyncThemePickerIndexFromTheme()
    {
        // Writes the field rather than the property, so the ThemePickerIndex setter, which would
        // assign Theme again, is not invoked.
        _themePickerIndex = string.Equals(Theme, "Dark", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
        OnPropertyChanged(nameof(ThemePickerIndex));
    }

    private void SyncFontScalePickerIndexFromPreset()
    {
        // Defaults to 0 when the normalized preset matches none of the service's presets. The
        // first case-insensitive match wins.
        var index = 0;
        for (var i = 0; i < _uiFontScaleService.Presets.Count; i++)
        {
            if (string.Equals(_uiFontScaleService.Presets[i], SelectedUiFontScale, StringComparison.OrdinalIgnoreCase))
            {
                index = i;
                break;
            }
        }

        _fontScalePickerIndex = index;
        OnPropertyChanged(nameof(FontScalePickerIndex));
    }

}
