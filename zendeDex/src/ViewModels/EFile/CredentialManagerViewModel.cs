/*
 * Backs a setup screen for IRS, SSA and NC e-file credentials. It loads settings, the user's role,
 * stored credentials and the company's Form 8655 authorization, lets the user edit and save them,
 * and tracks readiness across a four-step wizard. The constructor starts three loaders without
 * awaiting them. When the managed relay is on, local editing stays locked unless the role may
 * manage credentials and the user opts in, and readiness then comes from per-jurisdiction
 * summaries fetched from the relay over HTTP. Most credential and environment operations end by
 * calling RefreshSetupChecklist, which recomputes the four ready flags, the progress text and the
 * next-step hint.
 */
using zendeDex.Models;
using zendeDex.Models.EFile;
using zendeDex.Models.EFile.Credentials;
using zendeDex.Models.Security;
using zendeDex.Services;
using zendeDex.Resources.Strings;
using zendeDex.Services.EFile.Compliance;
using zendeDex.Services.EFile.Nc;
using zendeDex.Services.EFile.Ssa;
using zendeDex.Services.Security;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text.Json;
using System.Windows.Input;

namespace zendeDex.ViewModels.EFile;

public sealed class CredentialManagerViewModel : ViewModelBase
{
    private readonly ICompanyService _companyService;
    private readonly ISettingsService _settingsService;
    private readonly CredentialVaultService _vaultService;
    private readonly SsaProductionService _ssaService;
    private readonly NcDorProductionService _ncService;
    private readonly EFileComplianceLogger _complianceLogger;
    /// <summary>
    /// Built in place rather than injected. LoadEnvironmentAsync uses it to turn the role name from
    /// settings into a role value, a display label and a ManagementOperations access check.
    /// </summary>
    private readonly AppAuthorizationService _authorizationService = new();
    /// <summary>
    /// Null means the global scope. Vault calls then use the overloads without an id, Form 8655
    /// tracking is off, and the relay summary is never fetched.
    /// </summary>
    private readonly Guid? _companyId;
    private Form8655AuthorizationStatus _form8655Status;
    private DateTime? _form8655SignedAtUtc;
    private DateTime? _form8655ApprovedAtUtc;
    private EFileEnvironment _selectedEnvironment;
    private string _form8655ReferenceNumber = string.Empty;
    private string _statusMessage = string.Empty;
    private string _irsTestEndpoint = string.Empty;
    private string _irsProductionEndpoint = string.Empty;
    private string _ssaTestEndpoint = string.Empty;
    private string _ssaProductionEndpoint = string.Empty;
    private string _ncTestEndpoint = string.Empty;
    private string _ncProductionEndpoint = string.Empty;
    private string _ncTestTokenEndpoint = string.Empty;
    private string _ncProductionTokenEndpoint = string.Empty;
    private string _ncOAuthScope = string.Empty;
    private bool _isEnvironmentReady;
    private bool _isIrsReady;
    private bool _isSsaReady;
    private bool _isNcReady;
    private string _setupProgressSummary = string.Empty;
    private string _setupNextActionHint = string.Empty;
    /// <summary>
    /// Holds the relay base address with surrounding spaces and every trailing slash removed.
    /// LoadRelayCredentialSummaryAsync adds exactly one slash back when it builds the HttpClient.
    /// </summary>
    private string _managedApiBaseUrl = string.Empty;
    /// <summary>
    /// Sent as a Bearer token only when it is not blank. It is trimmed on load like the base
    /// address.
    /// </summary>
    private string _managedApiKey = string.Empty;
    private bool _useManagedApiRelay;
    private bool _allowUserProvidedCredentials;
    private bool _canCurrentRoleManageCredentials;
    /// <summary>
    /// Used in the role-restriction hint and in the audit detail. It reads Unknown until
    /// LoadEnvironmentAsync resolves the role.
    /// </summary>
    private string _currentRoleLabel = "Unknown";
    private bool _irsRelayConfigured;
    private bool _ssaRelayConfigured;
    private bool _ncRelayConfigured;
    private string _irsRelayEfinMasked = string.Empty;
    private string _irsRelaySoftwareIdMasked = string.Empty;
    private string _irsRelayMefUserIdMasked = string.Empty;
    private string _irsRelayMissingSettings = string.Empty;
    private string _irsRelayLastChecked = string.Empty;
    private string _ssaRelaySubmitterIdMasked = string.Empty;
    private string _ssaRelayBsoUsernameMasked = string.Empty;
    private string _ssaRelayMissingSettings = string.Empty;
    private string _ssaRelayLastChecked = string.Empty;
    private string _ncRelayApiKeyMasked = string.Empty;
    private string _ncRelayClientIdMasked = string.Empty;
    private string _ncRelayMissingSettings = string.Empty;
    private string _ncRelayLastChecked = string.Empty;
    /// <summary>
    /// The wizard starts at step 1. The CurrentSetupStep setter keeps the value within 1 to 4.
    /// </summary>
    private int _currentSetupStep = 1;
    /// <summary>
    /// Set once in the constructor. It is empty when neither a company name nor an EIN was passed.
    /// </summary>
    private readonly string _companyContextNotice;

    /// <summary>
    /// These credential inputs are plain auto-properties that raise no PropertyChanged. Code that
    /// writes them in bulk then calls OnPropertyChanged(string.Empty) so bindings reread every
    /// property. RefreshSetupChecklist reads them to judge local readiness.
    /// </summary>
    public string IrsEFIN { get; set; } = string.Empty;
    public string IrsSoftwareId { get; set; } = string.Empty;
    public string IrsMeFUserId { get; set; } = string.Empty;
    public string IrsMeFPassword { get; set; } = string.Empty;
    public string IrsPublicKeyBase64 { get; set; } = string.Empty;
    public string IrsTdsCertBase64 { get; set; } = string.Empty;
    public string IrsPrivateKeyBase64 { get; set; } = string.Empty;

    public string SsaSubmitterId { get; set; } = string.Empty;
    public string SsaTransmitterPin { get; set; } = string.Empty;
    public string SsaEmployerPin { get; set; } = string.Empty;
    public string SsaUsername { get; set; } = string.Empty;
    public string SsaPassword { get; set; } = string.Empty;

    public string NcApiKey { get; set; } = string.Empty;
    public string NcClientId { get; set; } = string.Empty;
    public string NcClientSecret { get; set; } = string.Empty;
    public string NcOAuthToken { get; set; } = string.Empty;

    public CredentialManagerViewModel(
        ICompanyService companyService,
        ISettingsService settingsService,
        CredentialVaultService vaultService,
        SsaProductionService ssaService,
        NcDorProductionService ncService,
        EFileComplianceLogger complianceLogger,
        Guid? companyId = null,
        string? companyName = null,
        string? companyEin = null)
    {
        _companyService = companyService;
        _settingsService = settingsService;
        _vaultService = vaultService;
        _ssaService = ssaService;
        _ncService = ncService;
        _complianceLogger = complianceLogger;
        _companyId = companyId;
        // The notice is built when either value is given, and the missing one shows as "-". For
        // example, with only an EIN, the name slot reads "-" and the EIN is trimmed before
        // formatting.
        if (!string.IsNullOrWhiteSpace(companyName) || !string.IsNullOrWhiteSpace(companyEin))
        {
            _companyContextNotice = string.Format(
                AppResources.CredentialManager_CompanyContextNoticeFormat,
                string.IsNullOrWhiteSpace(companyName) ? "-" : companyName.Trim(),
                string.IsNullOrWhiteSpace(companyEin) ? "-" : companyEin.Trim());
        }
        else
        {
            _companyContextNotice = string.Empty;
        }

        Environments = Enum.GetValues<EFileEnvironment>().ToList();
        ValidationMessages = new ObservableCollection<string>();
        // Save and Validate are enabled only while local editing is allowed. Both methods check
        // again on entry and report why they refuse.
        SaveCredentialsCommand = new AsyncRelayCommand(SaveCredentialsAsync, _ => IsLocalCredentialEditingEnabled);
        LoadCredentialsCommand = new AsyncRelayCommand(LoadCredentialsAsync);
        ValidateCredentialsCommand = new AsyncRelayCommand(ValidateCredentialsAsync, _ => IsLocalCredentialEditingEnabled);
        // Delete has no gate, so it stays enabled in relay mode even while the inputs are locked.
        DeleteLocalCredentialsCommand = new AsyncRelayCommand(DeleteLocalCredentialsAsync, _ => true);
        SaveEnvironmentCommand = new AsyncRelayCommand(SaveEnvironmentAsync);
        SaveForm8655AuthorizationCommand = new AsyncRelayCommand(SaveForm8655AuthorizationAsync, _ => CanTrackForm8655);
        RefreshSetupChecklistCommand = new AsyncRelayCommand(RefreshSetupChecklistAsync);
        // Next depends on the current step's ready flag. Previous is enabled from step 2 onward.
        NextSetupStepCommand = new RelayCommand(_ => NextSetupStep(), _ => CanMoveToNextStep());
        PreviousSetupStepCommand = new RelayCommand(_ => PreviousSetupStep(), _ => CurrentSetupStep > 1);

        // Not awaited, and each loader catches its own exceptions into StatusMessage. The
        // relay-mode check in LoadCredentialsAsync reads CanCurrentRoleManageCredentials, which
        // only LoadEnvironmentAsync sets, and both of these loaders set UseManagedApiRelay from
        // settings.
        _ = LoadEnvironmentAsync();
        _ = LoadCredentialsAsync();
        _ = LoadForm8655AuthorizationAsync();
    }

    public IReadOnlyList<EFileEnvironment> Environments { get; }
    public ObservableCollection<string> ValidationMessages { get; }
    /// <summary>
    /// A plain property like the credential inputs. It is filled from the stored IRS credentials
    /// and written back on save.
    /// </summary>
    public bool IrsTinMatchingEnabled { get; set; }

    public EFileEnvironment SelectedEnvironment
    {
        get => _selectedEnvironment;
        set
        {
            // SetProperty returns true only when the value actually changes, so the dependent
            // IsProductionSelected is raised only then.
            if (SetProperty(ref _selectedEnvironment, value))
                OnPropertyChanged(nameof(IsProductionSelected));
        }
    }

    public bool IsProductionSelected => SelectedEnvironment == EFileEnvironment.Production;

    public string CompanyContextNotice => _companyContextNotice;

    public bool HasCompanyContextNotice => !string.IsNullOrWhiteSpace(_companyContextNotice);

    /// <summary>
    /// Form 8655 fields can be loaded and saved only for a specific company. The Save command uses
    /// this flag as its CanExecute.
    /// </summary>
    public bool CanTrackForm8655 => _companyId.HasValue && _companyService is not null;

    public bool UseManagedApiRelay
    {
        get => _useManagedApiRelay;
        // Only the loaders set this flag. Many display properties derive from it, so each one is
        // raised here. InvalidateRequerySuggested makes WPF re-query CanExecute, which enables or
        // disables Save and Validate.
        private set
        {
            if (SetProperty(ref _useManagedApiRelay, value))
            {
                OnPropertyChanged(nameof(IsLocalCredentialEditingEnabled));
                OnPropertyChanged(nameof(RelayOnlySafetyNotice));
                OnPropertyChanged(nameof(CanUseOwnCredentialsSwitch));
                OnPropertyChanged(nameof(CanToggleOwnCredentials));
                OnPropertyChanged(nameof(ShowOwnCredentialsRoleRestriction));
                OnPropertyChanged(nameof(ShowRelayPanels));
                OnPropertyChanged(nameof(ShowLocalCredentialInputs));
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public bool CanCurrentRoleManageCredentials
    {
        get => _canCurrentRoleManageCredentials;
        // Set from the role check in LoadEnvironmentAsync. The properties that combine it with
        // relay mode are raised here.
        private set
        {
            if (SetProperty(ref _canCurrentRoleManageCredentials, value))
            {
                OnPropertyChanged(nameof(CanUseOwnCredentialsSwitch));
                OnPropertyChanged(nameof(CanToggleOwnCredentials));
                OnPropertyChanged(nameof(IsLocalCredentialEditingEnabled));
                OnPropertyChanged(nameof(ShowOwnCredentialsRoleRestriction));
                OnPropertyChanged(nameof(OwnCredentialsRoleRestrictionHint));
            }
        }
    }

    /// <summary>
    /// The own-credentials switch matters only in relay mode, because without the relay local
    /// editing is always on.
    /// </summary>
    public bool CanUseOwnCredentialsSwitch => UseManagedApiRelay;

    public bool CanToggleOwnCredentials => UseManagedApiRelay && CanCurrentRoleManageCredentials;

    public bool ShowOwnCredentialsRoleRestriction => UseManagedApiRelay && !CanCurrentRoleManageCredentials;

    /// <summary>
    /// ShowRelayPanels and ShowLocalCredentialInputs are exact complements. With the relay off the
    /// inputs show. With it on, the relay panels show until the user opts in to own credentials.
    /// </summary>
    public bool ShowRelayPanels => UseManagedApiRelay && !AllowUserProvidedCredentials;

    public bool ShowLocalCredentialInputs => !UseManagedApiRelay || AllowUserProvidedCredentials;

    public string OwnCredentialsRoleRestrictionHint =>
        string.Format(AppResources.CredentialManager_OwnCredentialsRoleRestrictedFormat, _currentRoleLabel);

    public bool AllowUserProvidedCredentials
    {
        get => _allowUserProvidedCredentials;
        set
        {
            // A role without management rights cannot switch this on. A true value is turned into
            // false and the reason goes to StatusMessage. If the field was already false,
            // SetProperty sees no change and nothing below runs.
            if (value && !CanCurrentRoleManageCredentials)
            {
                StatusMessage = OwnCredentialsRoleRestrictionHint;
                value = false;
            }

            if (SetProperty(ref _allowUserProvidedCredentials, value))
            {
                OnPropertyChanged(nameof(IsLocalCredentialEditingEnabled));
                OnPropertyChanged(nameof(ShowRelayPanels));
                OnPropertyChanged(nameof(ShowLocalCredentialInputs));
                CommandManager.InvalidateRequerySuggested();

                // The toggle is audited only in relay mode. The log call is not awaited, so the
                // setter does not wait on it. The detail carries the role label and the company
                // id, or Global when there is none.
                if (UseManagedApiRelay)
                {
                    var action = value
                        ? "EnableLocalCredentialOverride"
                        : "DisableLocalCredentialOverride";
                    _ = _complianceLogger.LogCredentialAccessAsync(
                        "EFILE",
                        action,
                        true,
                        $"Role={_currentRoleLabel};CompanyId={_companyId?.ToString() ?? "Global"}");
                }
            }
        }
    }

    /// <summary>
    /// With the relay off, editing is always enabled. With it on, editing needs both the role right
    /// and the opt-in. For example, relay on, role allowed and opt-in off gives false.
    /// </summary>
    public bool IsLocalCredentialEditingEnabled =>
        !UseManagedApiRelay || (CanCurrentRoleManageCredentials && AllowUserProvidedCredentials);

    /// <summary>
    /// The notice has text only in relay mode, so the view can bind its visibility to whether it is
    /// empty.
    /// </summary>
    public string RelayOnlySafetyNotice =>
        UseManagedApiRelay
            ? zendeDex.Resources.Strings.AppResources.CredentialManager_RelayOnlyNotice
            : string.Empty;

    /// <summary>
    /// Only LoadRelayCredentialSummaryAsync sets this flag. The Yes/No display text is raised with
    /// it.
    /// </summary>
    public bool IrsRelayConfigured
    {
        get => _irsRelayConfigured;
        private set
        {
            if (SetProperty(ref _irsRelayConfigured, value))
                OnPropertyChanged(nameof(IrsRelayConfiguredDisplay));
        }
    }

    public string IrsRelayConfiguredDisplay =>
        IrsRelayConfigured
            ? zendeDex.Resources.Strings.AppResources.CredentialManager_RelayConfiguredYes
            : zendeDex.Resources.Strings.AppResources.CredentialManager_RelayConfiguredNo;

    /// <summary>
    /// This value and the other masked relay values come from the relay summary and are never typed
    /// by the user. When nothing is known they hold the not-set resource text.
    /// </summary>
    public string IrsRelayEfinMasked
    {
        get => _irsRelayEfinMasked;
        private set => SetProperty(ref _irsRelayEfinMasked, value);
    }

    public string IrsRelaySoftwareIdMasked
    {
        get => _irsRelaySoftwareIdMasked;
        private set => SetProperty(ref _irsRelaySoftwareIdMasked, value);
    }

    public string IrsRelayMefUserIdMasked
    {
        get => _irsRelayMefUserIdMasked;
        private set => SetProperty(ref _irsRelayMefUserIdMasked, value);
    }

    public string IrsRelayMissingSettings
    {
        get => _irsRelayMissingSettings;
        private set => SetProperty(ref _irsRelayMissingSettings, value);
    }

    public string IrsRelayLastChecked
    {
        get => _irsRelayLastChecked;
        private set => SetProperty(ref _irsRelayLastChecked, value);
    }

    public bool SsaRelayConfigured
    {
        get => _ssaRelayConfigured;
        private set
        {
            if (SetProperty(ref _ssaRelayConfigured, value))
                OnPropertyChanged(nameof(SsaRelayConfiguredDisplay));
        }
    }

    public string SsaRelayConfiguredDisplay =>
        SsaRelayConfigured
            ? zendeDex.Resources.Strings.AppResources.CredentialManager_RelayConfiguredYes
            : zendeDex.Resources.Strings.AppResources.CredentialManager_RelayConfiguredNo;

    public string SsaRelaySubmitterIdMasked
    {
        get => _ssaRelaySubmitterIdMasked;
        private set => SetProperty(ref _ssaRelaySubmitterIdMasked, value);
    }

    public string SsaRelayBsoUsernameMasked
    {
        get => _ssaRelayBsoUsernameMasked;
        private set => SetProperty(ref _ssaRelayBsoUsernameMasked, value);
    }

    public string SsaRelayMissingSettings
    {
        get => _ssaRelayMissingSettings;
        private set => SetProperty(ref _ssaRelayMissingSettings, value);
    }

    public string SsaRelayLastChecked
    {
        get => _ssaRelayLastChecked;
        private set => SetProperty(ref _ssaRelayLastChecked, value);
    }

    public bool NcRelayConfigured
    {
        get => _ncRelayConfigured;
        private set
        {
            if (SetProperty(ref _ncRelayConfigured, value))
                OnPropertyChanged(nameof(NcRelayConfiguredDisplay));
        }
    }

    public string NcRelayConfiguredDisplay =>
        NcRelayConfigured
            ? zendeDex.Resources.Strings.AppResources.CredentialManager_RelayConfiguredYes
            : zendeDex.Resources.Strings.AppResources.CredentialManager_RelayConfiguredNo;

    public string NcRelayApiKeyMasked
    {
        get => _ncRelayApiKeyMasked;
        private set => SetProperty(ref _ncRelayApiKeyMasked, value);
    }

    public string NcRelayClientIdMasked
    {
        get => _ncRelayClientIdMasked;
        private set => SetProperty(ref _ncRelayClientIdMasked, value);
    }

    public string NcRelayMissingSettings
    {
        get => _ncRelayMissingSettings;
        private set => SetProperty(ref _ncRelayMissingSettings, value);
    }

    public string NcRelayLastChecked
    {
        get => _ncRelayLastChecked;
        private set => SetProperty(ref _ncRelayLastChecked, value);
    }

    /// <summary>
    /// A single feedback line that each operation overwrites. It is private so that only this class
    /// reports status.
    /// </summary>
    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// The endpoints are edited here and persisted only by SaveEnvironmentAsync.
    /// RefreshSetupChecklist reads these properties directly, so unsaved edits count toward
    /// readiness the next time it runs.
    /// </summary>
    public string IrsTestEndpoint
    {
        get => _irsTestEndpoint;
        set => SetProperty(ref _irsTestEndpoint, value);
    }

    public string IrsProductionEndpoint
    {
        get => _irsProductionEndpoint;
        set => SetProperty(ref _irsProductionEndpoint, value);
    }

    public string SsaTestEndpoint
    {
        get => _ssaTestEndpoint;
        set => SetProperty(ref _ssaTestEndpoint, value);
    }

    public string SsaProductionEndpoint
    {
        get => _ssaProductionEndpoint;
        set => SetProperty(ref _ssaProductionEndpoint, value);
    }

    public string NcTestEndpoint
    {
        get => _ncTestEndpoint;
        set => SetProperty(ref _ncTestEndpoint, value);
    }

    public string NcProductionEndpoint
    {
        get => _ncProductionEndpoint;
        set => SetProperty(ref _ncProductionEndpoint, value);
    }

    public string NcTestTokenEndpoint
    {
        get => _ncTestTokenEndpoint;
        set => SetProperty(ref _ncTestTokenEndpoint, value);
    }

    public string NcProductionTokenEndpoint
    {
        get => _ncProductionTokenEndpoint;
        set => SetProperty(ref _ncProductionTokenEndpoint, value);
    }

    public string NcOAuthScope
    {
        get => _ncOAuthScope;
        set => SetProperty(ref _ncOAuthScope, value);
    }

    public ICommand SaveCredentialsCommand { get; }
    public ICommand LoadCredentialsCommand { get; }
    public ICommand ValidateCredentialsCommand { get; }
    public ICommand DeleteLocalCredentialsCommand { get; }
    public ICommand SaveEnvironmentCommand { get; }
    public ICommand SaveForm8655AuthorizationCommand { get; }
    public ICommand RefreshSetupChecklistCommand { get; }
    public ICommand NextSetupStepCommand { get; }
    public ICommand PreviousSetupStepCommand { get; }
    /// <summary>
    /// Lists every enum value for the Form 8655 status picker.
    /// </summary>
    public IReadOnlyList<Form8655AuthorizationStatus> Form8655StatusOptions { get; } =
        Enum.GetValues<Form8655AuthorizationStatus>();

    /// <summary>
    /// Only RefreshSetupChecklist sets the ready flags. Their setters do not raise the matching
    /// status strings, so RefreshSetupChecklist raises those itself.
    /// </summary>
    public bool IsEnvironmentReady
    {
        get => _isEnvironmentReady;
        private set => SetProperty(ref _isEnvironmentReady, value);
    }

    public bool IsIrsReady
    {
        get => _isIrsReady;
        private set => SetProperty(ref _isIrsReady, value);
    }

    public bool IsSsaReady
    {
        get => _isSsaReady;
        private set => SetProperty(ref _isSsaReady, value);
    }

    public bool IsNcReady
    {
        get => _isNcReady;
        private set => SetProperty(ref _isNcReady, value);
    }

    public string SetupProgressSummary
    {
        get => _setupProgressSummary;
        private set => SetProperty(ref _setupProgressSummary, value);
    }

    public string SetupNextActionHint
    {
        get => _setupNextActionHint;
        private set => SetProperty(ref _setupNextActionHint, value);
    }

    /// <summary>
    /// These four values are read from and written to the company record only.
    /// LoadForm8655AuthorizationAsync and SaveForm8655AuthorizationAsync are the only places that
    /// move them.
    /// </summary>
    public Form8655AuthorizationStatus Form8655Status
    {
        get => _form8655Status;
        set => SetProperty(ref _form8655Status, value);
    }

    public string Form8655ReferenceNumber
    {
        get => _form8655ReferenceNumber;
        set => SetProperty(ref _form8655ReferenceNumber, value);
    }

    public DateTime? Form8655SignedAtUtc
    {
        get => _form8655SignedAtUtc;
        set => SetProperty(ref _form8655SignedAtUtc, value);
    }

    public DateTime? Form8655ApprovedAtUtc
    {
        get => _form8655ApprovedAtUtc;
        set => SetProperty(ref _form8655ApprovedAtUtc, value);
    }

    public int CurrentSetupStep
    {
        get => _currentSetupStep;
        private set
        {
            // The value is clamped before comparing. For example, NextSetupStep at step 4 yields
            // 5, which clamps to 4, and SetProperty then sees no change and raises nothing.
            if (SetProperty(ref _currentSetupStep, Math.Clamp(value, 1, 4)))
            {
                OnPropertyChanged(nameof(CurrentSetupStepDisplay));
                OnPropertyChanged(nameof(IsEnvironmentStepActive));
                OnPropertyChanged(nameof(IsIrsStepActive));
                OnPropertyChanged(nameof(IsSsaStepActive));
                OnPropertyChanged(nameof(IsNcStepActive));
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    /// <summary>
    /// The 4 matches the clamp limit and the four is-active flags below.
    /// </summary>
    public string CurrentSetupStepDisplay => string.Format(AppResources.CredentialManager_WizardCurrentStepFormat, CurrentSetupStep, 4);
    public bool IsEnvironmentStepActive => CurrentSetupStep == 1;
    public bool IsIrsStepActive => CurrentSetupStep == 2;
    public bool IsSsaStepActive => CurrentSetupStep == 3;
    public bool IsNcStepActive => CurrentSetupStep == 4;
    public string EnvironmentSetupStatus =>
        IsEnvironmentReady
            ? zendeDex.Resources.Strings.AppResources.CredentialManager_Step1EnvironmentReady
            : zendeDex.Resources.Strings.AppResources.CredentialManager_Step1EnvironmentMissing;
    public string IrsSetupStatus =>
        IsIrsReady
            ? zendeDex.Resources.Strings.AppResources.CredentialManager_Step2IrsReady
            : zendeDex.Resources.Strings.AppResources.CredentialManager_Step2IrsMissing;
    public string SsaSetupStatus =>
        IsSsaReady
            ? zendeDex.Resources.Strings.AppResources.CredentialManager_Step3SsaReady
            : zendeDex.Resources.Strings.AppResources.CredentialManager_Step3SsaMissing;
    public string NcSetupStatus =>
        IsNcReady
            ? zendeDex.Resources.Strings.AppResources.CredentialManager_Step4NcReady
            : zendeDex.Resources.Strings.AppResources.CredentialManager_Step4NcMissing;

    /// <summary>
    /// Loads the environment, relay mode, role rights, relay address and endpoints from settings.
    /// It then fetches relay summaries and refreshes the checklist. Any failure becomes a
    /// load-failed status, leaving earlier assignments in place.
    /// </summary>
    private async Task LoadEnvironmentAsync()
    {
        try
        {
            var settings = await _settingsService.LoadAsync();
            SelectedEnvironment = settings.CurrentEFileEnvironment;
            UseManagedApiRelay = settings.UseManagedEFileApiRelay;
            // The role drives both the label shown in hints and the right to manage credentials.
            var resolvedRole = _authorizationService.ResolveRole(settings.ClientConsoleRole);
            _currentRoleLabel = _authorizationService.ToDisplayLabel(resolvedRole);
            CanCurrentRoleManageCredentials = _authorizationService.CanAccess(
                AppCapability.ManagementOperations,
                resolvedRole);
            // Clears any earlier opt-in when the role lacks the right. The setter would refuse a
            // later attempt anyway.
            if (!CanCurrentRoleManageCredentials)
            {
                AllowUserProvidedCredentials = false;
            }
            // A base ending in "/relay//" is stored as "/relay", and a null setting becomes empty,
            // which later skips the relay fetch.
            _managedApiBaseUrl = settings.ManagedEFileApiBaseUrl?.Trim().TrimEnd('/') ?? string.Empty;
            _managedApiKey = settings.ManagedEFileApiKey?.Trim() ?? string.Empty;
            IrsTestEndpoint = settings.IrsTestEndpoint;
            IrsProductionEndpoint = settings.IrsProductionEndpoint;
            SsaTestEndpoint = settings.SsaTestEndpoint;
            SsaProductionEndpoint = settings.SsaProductionEndpoint;
            NcTestEndpoint = settings.NcTestEndpoint;
            NcProductionEndpoint = settings.NcProductionEndpoint;
            NcTestTokenEndpoint = settings.NcTestTokenEndpoint;
            NcProductionTokenEndpoint = settings.NcProductionTokenEndpoint;
            NcOAuthScope = settings.NcOAuthScope;
            // The relay summary must load before the checklist, because in relay mode the ready
            // flags are copied from the relay-configured flags.
            await LoadRelayCredentialSummaryAsync();
            RefreshSetupChecklist();
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.CredentialManager_StatusLoadFailedFormat, ex.Message);
        }
    }

    private async Task SaveEnvironmentAsync()
    {
        // Settings are reloaded so that every setting not edited here keeps its stored value. Only
        // the environment and endpoint fields are overwritten.
        var settings = await _settingsService.LoadAsync();
        var previous = settings.CurrentEFileEnvironment;
        settings.CurrentEFileEnvironment = SelectedEnvironment;
        settings.IrsTestEndpoint = IrsTestEndpoint.Trim();
        settings.IrsProductionEndpoint = IrsProductionEndpoint.Trim();
        settings.SsaTestEndpoint = SsaTestEndpoint.Trim();
        settings.SsaProductionEndpoint = SsaProductionEndpoint.Trim();
        settings.NcTestEndpoint = NcTestEndpoint.Trim();
        settings.NcProductionEndpoint = NcProductionEndpoint.Trim();
        settings.NcTestTokenEndpoint = NcTestTokenEndpoint.Trim();
        settings.NcProductionTokenEndpoint = NcProductionTokenEndpoint.Trim();
        settings.NcOAuthScope = NcOAuthScope.Trim();
        await _settingsService.SaveAsync(settings);
        // The change is logged with the OS user name even when the environment did not change. The
        // previous value is taken before the overwrite.
        await _complianceLogger.LogEnvironmentChangeAsync(previous, SelectedEnvironment, Environment.UserName);
        StatusMessage = string.Format(AppResources.CredentialManager_EnvironmentSetFormat, SelectedEnvironment);
        RefreshSetupChecklist();
    }

    private async Task SaveCredentialsAsync()
    {
        // Same gate as the command's CanExecute. The message names the role restriction when that
        // is the cause, and otherwise asks the user to enable own credentials.
        if (!IsLocalCredentialEditingEnabled)
        {
            StatusMessage = ShowOwnCredentialsRoleRestriction
                ? OwnCredentialsRoleRestrictionHint
                : zendeDex.Resources.Strings.AppResources.CredentialManager_StatusEnableOwnCredentialsToEdit;
            return;
        }

        // All three byte values are decoded before anything is encrypted or written, so bad Base64
        // in any one field leaves all three credential groups unsaved.
        byte[] publicKey, tdsCertificate, tdsPrivateKey;
        try
        {
            publicKey = TryBase64(IrsPublicKeyBase64);
            tdsCertificate = TryBase64(IrsTdsCertBase64);
            tdsPrivateKey = TryBase64(IrsPrivateKeyBase64);
        }
        catch (FormatException ex)
        {
            StatusMessage = ex.Message;
            return;
        }

        // Identifiers and PINs are trimmed. Passwords, secrets and tokens go to the vault's
        // EncryptSecret exactly as typed.
        var irs = new IrsCredentials
        {
            EFIN = IrsEFIN.Trim(),
            SoftwareId = IrsSoftwareId.Trim(),
            MeFUserId = IrsMeFUserId.Trim(),
            MeFPasswordEncrypted = _vaultService.EncryptSecret(IrsMeFPassword),
            PublicKey = publicKey,
            TdsCertificate = tdsCertificate,
            TdsPrivateKey = tdsPrivateKey,
            TINMatchingEnabled = IrsTinMatchingEnabled
        };

        var ssa = new SsaCredentials
        {
            SubmitterId = SsaSubmitterId.Trim(),
            TransmitterPin = SsaTransmitterPin.Trim(),
            EmployerPin = SsaEmployerPin.Trim(),
            BsoUsername = SsaUsername.Trim(),
            BsoPasswordEncrypted = _vaultService.EncryptSecret(SsaPassword)
        };

        // TokenExpirationUtc is set to 30 minutes after each save, whatever token was typed.
        var nc = new NcDorCredentials
        {
            ApiKey = NcApiKey.Trim(),
            ClientId = NcClientId.Trim(),
            ClientSecretEncrypted = _vaultService.EncryptSecret(NcClientSecret),
            OAuthTokenEncrypted = _vaultService.EncryptSecret(NcOAuthToken),
            TokenExpirationUtc = DateTime.UtcNow.AddMinutes(30)
        };

        // All three groups are written on every save, so a blank group replaces what was stored.
        // The company overloads scope the vault entries to _companyId.
        if (_companyId.HasValue)
        {
            await _vaultService.SaveIrsCredentialsAsync(_companyId.Value, irs);
            await _vaultService.SaveSsaCredentialsAsync(_companyId.Value, ssa);
            await _vaultService.SaveNcDorCredentialsAsync(_companyId.Value, nc);
        }
        else
        {
            await _vaultService.SaveIrsCredentialsAsync(irs);
            await _vaultService.SaveSsaCredentialsAsync(ssa);
            await _vaultService.SaveNcDorCredentialsAsync(nc);
        }

        StatusMessage = zendeDex.Resources.Strings.AppResources.CredentialManager_CredentialsSaved;
        RefreshSetupChecklist();
    }

    private async Task LoadCredentialsAsync()
    {
        try
        {
            var settings = await _settingsService.LoadAsync();
            UseManagedApiRelay = settings.UseManagedEFileApiRelay;

            // When editing is locked (relay on without an allowed opt-in), the fields are cleared
            // and the vault is not read at all.
            if (!IsLocalCredentialEditingEnabled)
            {
                ClearLocalCredentialFields();
                OnPropertyChanged(string.Empty);
                RefreshSetupChecklist();
                return;
            }

            // A null result for a group leaves that group's fields as they were.
            var irs = _companyId.HasValue
                ? await _vaultService.LoadIrsCredentialsAsync(_companyId.Value)
                : await _vaultService.LoadIrsCredentialsAsync();
            if (irs is not null)
            {
                IrsEFIN = irs.EFIN;
                IrsSoftwareId = irs.SoftwareId;
                IrsMeFUserId = irs.MeFUserId;
                IrsMeFPassword = _vaultService.DecryptSecret(irs.MeFPasswordEncrypted);
                // Empty byte arrays map back to blank text. This mirrors TryBase64, which turns
                // blank text into an empty array, so a load-then-save round trip keeps them empty.
                IrsPublicKeyBase64 = irs.PublicKey.Length == 0 ? string.Empty : Convert.ToBase64String(irs.PublicKey);
                IrsTdsCertBase64 = irs.TdsCertificate.Length == 0 ? string.Empty : Convert.ToBase64String(irs.TdsCertificate);
                IrsPrivateKeyBase64 = irs.TdsPrivateKey.Length == 0 ? string.Empty : Convert.ToBase64String(irs.TdsPrivateKey);
                IrsTinMatchingEnabled = irs.TINMatchingEnabled;
            }

            var ssa = _companyId.HasValue
                ? await _vaultService.LoadSsaCredentialsAsync(_companyId.Value)
                : await _vaultService.LoadSsaCredentialsAsync();
            if (ssa is not null)
            {
                SsaSubmitterId = ssa.SubmitterId;
                SsaTransmitterPin = ssa.TransmitterPin;
                SsaEmployerPin = ssa.EmployerPin;
                SsaUsername = ssa.BsoUsername;
                SsaPassword = _vaultService.DecryptSecret(ssa.BsoPasswordEncrypted);
            }

            var nc = _companyId.HasValue
                ? await _vaultService.LoadNcDorCredentialsAsync(_companyId.Value)
                : await _vaultService.LoadNcDorCredentialsAsync();
            if (nc is not null)
            {
                NcApiKey = nc.ApiKey;
                NcClientId = nc.ClientId;
                NcClientSecret = _vaultService.DecryptSecret(nc.ClientSecretEncrypted);
                NcOAuthToken = _vaultService.DecryptSecret(nc.OAuthTokenEncrypted);
            }

            // Needed because the credential properties raise no events of their own.
            OnPropertyChanged(string.Empty);
            RefreshSetupChecklist();
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.CredentialManager_StatusLoadFailedFormat, ex.Message);
        }
    }

    private async Task ValidateCredentialsAsync()
    {
        if (!IsLocalCredentialEditingEnabled)
        {
            // In locked mode the single restriction message is both the validation list and the
            // status.
            ValidationMessages.Clear();
            var restrictionMessage = ShowOwnCredentialsRoleRestriction
                ? OwnCredentialsRoleRestrictionHint
                : zendeDex.Resources.Strings.AppResources.CredentialManager_StatusEnableOwnCredentialsToEdit;
            ValidationMessages.Add(restrictionMessage);
            StatusMessage = restrictionMessage;
            RefreshSetupChecklist();
            return;
        }

        ValidationMessages.Clear();
        // IRS is checked only for required fields on screen. SSA and NC are checked by their
        // services, which receive only the company id and not the on-screen values.
        foreach (var error in ValidateIrsFields())
            ValidationMessages.Add(string.Format(AppResources.CredentialManager_ValidationPrefixIrs, error));

        var ssaValidation = await _ssaService.ValidateCredentialsAsync(_companyId);
        foreach (var error in ssaValidation.Errors)
            ValidationMessages.Add(string.Format(AppResources.CredentialManager_ValidationPrefixSsa, error));

        var ncValidation = await _ncService.ValidateCredentialsAsync(_companyId);
        foreach (var error in ncValidation.Errors)
            ValidationMessages.Add(string.Format(AppResources.CredentialManager_ValidationPrefixNc, error));

        // The success line is added to the list, so the completed status counts it. With zero
        // errors the status reports 1 message.
        if (ValidationMessages.Count == 0)
            ValidationMessages.Add(AppResources.CredentialManager_AllGroupsValid);

        StatusMessage = string.Format(
            AppResources.CredentialManager_ValidationCompletedFormat,
            ValidationMessages.Count);
        RefreshSetupChecklist();
    }

    private async Task LoadForm8655AuthorizationAsync()
    {
        try
        {
            // Returns silently without a company. The _companyId check repeats part of
            // CanTrackForm8655 so that .Value below is guarded in this method.
            if (!CanTrackForm8655 || !_companyId.HasValue)
                return;

            var company = await _companyService.GetByIdAsync(_companyId.Value);
            if (company is null)
                return;

            // A missing company leaves these fields at their defaults.
            Form8655Status = company.Form8655Status;
            Form8655ReferenceNumber = company.Form8655ReferenceNumber ?? string.Empty;
            Form8655SignedAtUtc = company.Form8655SignedAtUtc;
            Form8655ApprovedAtUtc = company.Form8655ApprovedAtUtc;
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.CredentialManager_StatusLoadFailedFormat, ex.Message);
        }
    }

    private async Task SaveForm8655AuthorizationAsync()
    {
        if (!CanTrackForm8655 || !_companyId.HasValue)
            return;

        var company = await _companyService.GetByIdAsync(_companyId.Value);
        if (company is null)
            return;

        company.Form8655Status = Form8655Status;
        // A blank reference is stored as null, and a non-blank one is trimmed.
        company.Form8655ReferenceNumber = string.IsNullOrWhiteSpace(Form8655ReferenceNumber)
            ? null
            : Form8655ReferenceNumber.Trim();
        company.Form8655SignedAtUtc = Form8655SignedAtUtc;
        company.Form8655ApprovedAtUtc = Form8655ApprovedAtUtc;
        await _companyService.UpdateAsync(company);
        StatusMessage = zendeDex.Resources.Strings.AppResources.CredentialManager_Form8655Saved;
    }

    private async Task DeleteLocalCredentialsAsync()
    {
        // The vault deletes by company id, or globally when the id is null. It returns how many
        // entries went, and that count picks the message below.
        var deletedCount = await _vaultService.DeleteEFileCredentialsAsync(_companyId);
        // The fields are cleared even when nothing was deleted, and all properties are then raised
        // because the inputs do not notify.
        ClearLocalCredentialFields();
        OnPropertyChanged(string.Empty);
        RefreshSetupChecklist();
        StatusMessage = deletedCount > 0
            ? string.Format(AppResources.CredentialManager_StatusDeletedLocalCredentialsFormat, deletedCount)
            : zendeDex.Resources.Strings.AppResources.CredentialManager_StatusNoLocalCredentialsFound;
    }

    private async Task RefreshSetupChecklistAsync()
    {
        // Unlike RefreshSetupChecklist alone, this path also re-fetches the relay summaries first.
        await LoadRelayCredentialSummaryAsync();
        RefreshSetupChecklist();
    }

    /// <summary>
    /// Recomputes the four ready flags from current property values, then the progress summary and
    /// the next-action hint. It reads no storage, so it reflects whatever is on screen.
    /// </summary>
    private void RefreshSetupChecklist()
    {
        var hasNcScope = !string.IsNullOrWhiteSpace(NcOAuthScope);
        // Any environment other than Production is checked against the test endpoints.
        var hasIrsActiveTarget = SelectedEnvironment == EFileEnvironment.Production
            ? !string.IsNullOrWhiteSpace(IrsProductionEndpoint)
            : !string.IsNullOrWhiteSpace(IrsTestEndpoint);
        var hasSsaActiveTarget = SelectedEnvironment == EFileEnvironment.Production
            ? !string.IsNullOrWhiteSpace(SsaProductionEndpoint)
            : !string.IsNullOrWhiteSpace(SsaTestEndpoint);
        var hasNcActiveTargets = SelectedEnvironment == EFileEnvironment.Production
            ? !string.IsNullOrWhiteSpace(NcProductionEndpoint) && !string.IsNullOrWhiteSpace(NcProductionTokenEndpoint)
            : !string.IsNullOrWhiteSpace(NcTestEndpoint) && !string.IsNullOrWhiteSpace(NcTestTokenEndpoint);
        // Step 1 needs the NC scope plus every endpoint for the active environment. NC needs both
        // its API and token endpoints.
        IsEnvironmentReady = hasNcScope && hasIrsActiveTarget && hasSsaActiveTarget && hasNcActiveTargets;

        // In relay mode the local inputs are ignored and readiness mirrors the relay summaries.
        if (UseManagedApiRelay)
        {
            IsIrsReady = IrsRelayConfigured;
            IsSsaReady = SsaRelayConfigured;
            IsNcReady = NcRelayConfigured;
        }
        else
        {
            // IRS readiness ignores the key, certificate and TIN fields and needs only these four
            // values.
            IsIrsReady =
                !string.IsNullOrWhiteSpace(IrsEFIN) &&
                !string.IsNullOrWhiteSpace(IrsSoftwareId) &&
                !string.IsNullOrWhiteSpace(IrsMeFUserId) &&
                !string.IsNullOrWhiteSpace(IrsMeFPassword);

            IsSsaReady =
                !string.IsNullOrWhiteSpace(SsaSubmitterId) &&
                !string.IsNullOrWhiteSpace(SsaTransmitterPin) &&
                !string.IsNullOrWhiteSpace(SsaEmployerPin) &&
                !string.IsNullOrWhiteSpace(SsaUsername) &&
                !string.IsNullOrWhiteSpace(SsaPassword);

            IsNcReady =
                !string.IsNullOrWhiteSpace(NcApiKey) &&
                !string.IsNullOrWhiteSpace(NcClientId) &&
                !string.IsNullOrWhiteSpace(NcClientSecret) &&
                !string.IsNullOrWhiteSpace(NcOAuthToken);
        }

        OnPropertyChanged(nameof(EnvironmentSetupStatus));
        OnPropertyChanged(nameof(IrsSetupStatus));
        OnPropertyChanged(nameof(SsaSetupStatus));
        OnPropertyChanged(nameof(NcSetupStatus));

        var readyCount = 0;
        if (IsEnvironmentReady) readyCount++;
        if (IsIrsReady) readyCount++;
        if (IsSsaReady) readyCount++;
        if (IsNcReady) readyCount++;

        // Each ready item is worth 25 percent. For example, environment, IRS and SSA ready gives 3
        // of 4 and 75.
        SetupProgressSummary = string.Format(
            AppResources.CredentialManager_SetupProgressSummaryFormat,
            readyCount,
            4,
            readyCount * 25);

        // With fewer than 4 ready, the hint points to the first unready step in wizard order. For
        // example, environment ready and IRS missing gives the step 2 hint even if NC is also
        // missing.
        SetupNextActionHint = readyCount switch
        {
            4 => AppResources.CredentialManager_NextAction_AllReady,
            _ when !IsEnvironmentReady => AppResources.CredentialManager_NextAction_CompleteStep1,
            _ when !IsIrsReady => AppResources.CredentialManager_NextAction_CompleteStep2,
            _ when !IsSsaReady => AppResources.CredentialManager_NextAction_CompleteStep3,
            _ => AppResources.CredentialManager_NextAction_CompleteStep4
        };

        // The Next button depends on the ready flags, so WPF must re-query it.
        CommandManager.InvalidateRequerySuggested();
    }

    private bool CanMoveToNextStep()
    {
        // Step 4 is last, so Next is always disabled there.
        return CurrentSetupStep switch
        {
            1 => IsEnvironmentReady,
            2 => IsIrsReady,
            3 => IsSsaReady,
            _ => false
        };
    }

    private void NextSetupStep()
    {
        CurrentSetupStep++;
    }

    private void PreviousSetupStep()
    {
        CurrentSetupStep--;
    }

    /// <summary>
    /// Checks only that fields are present. The messages are added in field order, one per blank
    /// field.
    /// </summary>
    private List<string> ValidateIrsFields()
    {
        var errors = new List<string>();
        if (string.IsNullOrWhiteSpace(IrsEFIN))
            errors.Add(zendeDex.Resources.Strings.AppResources.CredentialManager_ErrorEfinRequired);

        if (string.IsNullOrWhiteSpace(IrsSoftwareId))
            errors.Add(zendeDex.Resources.Strings.AppResources.CredentialManager_ErrorSoftwareIdRequired);

        if (string.IsNullOrWhiteSpace(IrsMeFUserId))
            errors.Add(zendeDex.Resources.Strings.AppResources.CredentialManager_ErrorMefUserIdRequired);

        if (string.IsNullOrWhiteSpace(IrsMeFPassword))
            errors.Add(zendeDex.Resources.Strings.AppResources.CredentialManager_ErrorMefPasswordRequired);

        return errors;
    }

    /// <summary>
    /// Blank input yields an empty array. Input that is not valid Base64 throws a FormatException,
    /// so the save stops instead of overwriting a stored value.
    /// </summary>
    private static byte[] TryBase64(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return [];

        try
        {
            return Convert.FromBase64String(text.Trim());
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Touches only the credential inputs. Endpoints, Form 8655 fields and relay values stay as
    /// they are, and no change events are raised.
    /// </summary>
    private void ClearLocalCredentialFields()
    {
        IrsEFIN = string.Empty;
        IrsSoftwareId = string.Empty;
        IrsMeFUserId = string.Empty;
        IrsMeFPassword = string.Empty;
        IrsPublicKeyBase64 = string.Empty;
        IrsTdsCertBase64 = string.Empty;
        IrsPrivateKeyBase64 = string.Empty;
        IrsTinMatchingEnabled = false;

        SsaSubmitterId = string.Empty;
        SsaTransmitterPin = string.Empty;
        SsaEmployerPin = string.Empty;
        SsaUsername = string.Empty;
        SsaPassword = string.Empty;

        NcApiKey = string.Empty;
        NcClientId = string.Empty;
        NcClientSecret = string.Empty;
        NcOAuthToken = string.Empty;
    }

    private async Task LoadRelayCredentialSummaryAsync()
    {
        // Without relay mode, a company or a base address there is nothing to query, so every
        // relay value resets to not set and the missing and last-checked texts are emptied.
        if (!UseManagedApiRelay ||
            !_companyId.HasValue ||
            string.IsNullOrWhiteSpace(_managedApiBaseUrl))
        {
            IrsRelayConfigured = false;
            IrsRelayEfinMasked = zendeDex.Resources.Strings.AppResources.CredentialManager_RelayValueNotSet;
            IrsRelaySoftwareIdMasked = zendeDex.Resources.Strings.AppResources.CredentialManager_RelayValueNotSet;
            IrsRelayMefUserIdMasked = zendeDex.Resources.Strings.AppResources.CredentialManager_RelayValueNotSet;
            IrsRelayMissingSettings = string.Empty;
            IrsRelayLastChecked = string.Empty;
            SsaRelayConfigured = false;
            SsaRelaySubmitterIdMasked = zendeDex.Resources.Strings.AppResources.CredentialManager_RelayValueNotSet;
            SsaRelayBsoUsernameMasked = zendeDex.Resources.Strings.AppResources.CredentialManager_RelayValueNotSet;
            SsaRelayMissingSettings = string.Empty;
            SsaRelayLastChecked = string.Empty;
            NcRelayConfigured = false;
            NcRelayApiKeyMasked = zendeDex.Resources.Strings.AppResources.CredentialManager_RelayValueNotSet;
            NcRelayClientIdMasked = zendeDex.Resources.Strings.AppResources.CredentialManager_RelayValueNotSet;
            NcRelayMissingSettings = string.Empty;
            NcRelayLastChecked = string.Empty;
            return;
        }

        try
        {
            // A new client is created for each refresh and disposed when the method ends. The
            // trailing slash keeps the base's last path segment when the relative path below is
            // resolved against it.
            using var http = new HttpClient
            {
                BaseAddress = new Uri(_managedApiBaseUrl + "/")
            };

            if (!string.IsNullOrWhiteSpace(_managedApiKey))
            {
                http.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _managedApiKey);
            }

            // The three summaries are fetched one after another. An exception in any of them skips
            // the rest and jumps to the catch.
            var irs = await LoadRelaySummaryForAsync(http, "IRS");
            IrsRelayConfigured = irs.IsConfigured;
            IrsRelayEfinMasked = irs.EfinMasked;
            IrsRelaySoftwareIdMasked = irs.SoftwareIdMasked;
            IrsRelayMefUserIdMasked = irs.MefUserIdMasked;
            IrsRelayMissingSettings = irs.MissingSettingsDisplay;
            IrsRelayLastChecked = irs.LastCheckedDisplay;

            var ssa = await LoadRelaySummaryForAsync(http, "SSA");
            SsaRelayConfigured = ssa.IsConfigured;
            SsaRelaySubmitterIdMasked = ssa.SubmitterIdMasked;
            SsaRelayBsoUsernameMasked = ssa.BsoUsernameMasked;
            SsaRelayMissingSettings = ssa.MissingSettingsDisplay;
            SsaRelayLastChecked = ssa.LastCheckedDisplay;

            var nc = await LoadRelaySummaryForAsync(http, "NC");
            NcRelayConfigured = nc.IsConfigured;
            NcRelayApiKeyMasked = nc.NcApiKeyMasked;
            NcRelayClientIdMasked = nc.NcClientIdMasked;
            NcRelayMissingSettings = nc.MissingSettingsDisplay;
            NcRelayLastChecked = nc.LastCheckedDisplay;
        }
        catch (Exception ex)
        {
            // On an exception all three groups are marked not configured with the error text.
            // Masked values keep whatever they held before.
            IrsRelayConfigured = false;
            IrsRelayMissingSettings = string.Format(
                zendeDex.Resources.Strings.AppResources.CredentialManager_RelaySummaryErrorFormat,
                ex.Message);
            // "g" is the general short date and time pattern in the current culture, in local
            // time.
            IrsRelayLastChecked = DateTime.UtcNow.ToLocalTime().ToString("g");

            SsaRelayConfigured = false;
            SsaRelayMissingSettings = string.Format(
                zendeDex.Resources.Strings.AppResources.CredentialManager_RelaySummaryErrorFormat,
                ex.Message);
            SsaRelayLastChecked = DateTime.UtcNow.ToLocalTime().ToString("g");

            NcRelayConfigured = false;
            NcRelayMissingSettings = string.Format(
                zendeDex.Resources.Strings.AppResources.CredentialManager_RelaySummaryErrorFormat,
                ex.Message);
            NcRelayLastChecked = DateTime.UtcNow.ToLocalTime().ToString("g");
        }
    }

    private async Task<RelaySummaryDisplay> LoadRelaySummaryForAsync(
        HttpClient http,
        string jurisdiction)
    {
        // The null-forgiving Value is covered by the caller's check that _companyId has a value.
        // "D" formats the Guid as 32 digits separated by hyphens.
        var response = await http.GetAsync(
            $"api/efile/relay/credential-summary?companyId={_companyId!.Value:D}&jurisdiction={jurisdiction}");
        // The body is read before the status check, but a failed response uses only its numeric
        // status code.
        var raw = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            return new RelaySummaryDisplay
            {
                IsConfigured = false,
                MissingSettingsDisplay = string.Format(
                    zendeDex.Resources.Strings.AppResources.CredentialManager_RelaySummaryFailedFormat,
                    (int)response.StatusCode),
                LastCheckedDisplay = DateTime.UtcNow.ToLocalTime().ToString("g")
            };
        }

        // Default serializer options match JSON property names case-sensitively. A literal null
        // body yields null and is handled below.
        var summary = JsonSerializer.Deserialize<RelayCredentialSummary>(raw);
        if (summary is null)
        {
            return new RelaySummaryDisplay
            {
                IsConfigured = false,
                MissingSettingsDisplay = zendeDex.Resources.Strings.AppResources.CredentialManager_RelaySummaryEmpty,
                LastCheckedDisplay = DateTime.UtcNow.ToLocalTime().ToString("g")
            };
        }

        // Each blank masked value becomes the not-set text. Missing settings are joined with "; ",
        // so ["A","B"] shows as "A; B", and none shows as empty. A default LastCheckedUtc falls
        // back to the current time.
        return new RelaySummaryDisplay
        {
            IsConfigured = summary.IsConfigured,
            EfinMasked = string.IsNullOrWhiteSpace(summary.EfinMasked)
                ? zendeDex.Resources.Strings.AppResources.CredentialManager_RelayValueNotSet
                : summary.EfinMasked,
            SoftwareIdMasked = string.IsNullOrWhiteSpace(summary.SoftwareIdMasked)
                ? zendeDex.Resources.Strings.AppResources.CredentialManager_RelayValueNotSet
                : summary.SoftwareIdMasked,
            MefUserIdMasked = string.IsNullOrWhiteSpace(summary.MefUserIdMasked)
                ? zendeDex.Resources.Strings.AppResources.CredentialManager_RelayValueNotSet
                : summary.MefUserIdMasked,
            SubmitterIdMasked = string.IsNullOrWhiteSpace(summary.SubmitterIdMasked)
                ? zendeDex.Resources.Strings.AppResources.CredentialManager_RelayValueNotSet
                : summary.SubmitterIdMasked,
            BsoUsernameMasked = string.IsNullOrWhiteSpace(summary.BsoUsernameMasked)
                ? zendeDex.Resources.Strings.AppResources.CredentialManager_RelayValueNotSet
                : summary.BsoUsernameMasked,
            NcApiKeyMasked = string.IsNullOrWhiteSpace(summary.NcApiKeyMasked)
                ? zendeDex.Resources.Strings.AppResources.CredentialManager_RelayValueNotSet
                : summary.NcApiKeyMasked,
            NcClientIdMasked = string.IsNullOrWhiteSpace(summary.NcClientIdMasked)
                ? zendeDex.Resources.Strings.AppResources.CredentialManager_RelayValueNotSet
                : summary.NcClientIdMasked,
            MissingSettingsDisplay = summary.MissingSettings.Count == 0
                ? string.Empty
                : string.Join("; ", summary.MissingSettings),
            LastCheckedDisplay = (summary.LastCheckedUtc == default
                ? DateTime.UtcNow
                : summary.LastCheckedUtc).ToLocalTime().ToString("g")
        };
    }
}
