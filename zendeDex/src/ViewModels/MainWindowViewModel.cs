/*
 * Runs the app's outer shell. It decides whether the pre-shell (activation, onboarding, login and
 * legal screens) or the full shell with toolbar, menu flyout and status notices is shown, tracks
 * which menu entry matches the current screen, and sends menu commands through subscription and
 * feature checks before navigating. When a feature is locked, HandleLockedFeatureAsync sets an
 * upgrade notice and opens the billing portal. The onboarding state loaded from
 * OnboardingStateService is the shared record that the activation check, subscription refresh,
 * billing portal and debug resets read and rewrite. A UI culture change shows an overlay, keeps or
 * rebuilds the current screen, re-raises every localized shell label and keeps the overlay up for
 * at least 450 ms.
 */
using zendeDex.Services;
using zendeDex.Services.Backup;
using zendeDex.Services.Ui;
using zendeDex.Services.Localization;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Subscription;
using zendeDex.ViewModels.Onboarding;
using zendeDex.ViewModels.Accountant;
using zendeDex.ViewModels.Backup;
using zendeDex.ViewModels.Compliance;
using zendeDex.ViewModels.Landing;
using zendeDex.ViewModels.Settings;
using zendeDex.Resources.Strings;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace zendeDex.ViewModels;

public class MainWindowViewModel : ViewModelBase
{
    private readonly zendeDex.Services.INavigationService _navigation;
    private readonly FeatureGateService _featureGateService;
    private readonly OnboardingStateService _onboardingStateService;
    private readonly AccountSessionService _accountSessionService;
    private readonly IOnboardingApiService _onboardingApiService;
    private readonly zendeDex.Services.Ui.ILocalizationService _localizationService;
    private readonly zendeDex.Services.Backup.IRestoreService _restoreService;
    private readonly zendeDex.Services.Backup.ICloudBackupService _cloudBackupService;
    private readonly zendeDex.Services.ISettingsService _settingsService;
    private readonly Localizer _localizer;
    private object? _currentViewModel;
    /// <summary>
    /// Guards RefreshSubscriptionStatusAsync against overlapping runs. It is set before the first
    /// await and cleared in that method's finally block.
    /// </summary>
    private bool _isRefreshingSubscriptionStatus;
    /// <summary>
    /// Set while a culture change is being handled, so later UiCultureChanged events are ignored
    /// until CompleteCultureChangeOverlayAsync clears it after the overlay's minimum display time.
    /// </summary>
    private bool _isRefreshingForCultureChange;
    private bool _isCultureChangeInProgress;
    /// <summary>
    /// Moment the current culture change began; CompleteCultureChangeOverlayAsync measures elapsed
    /// time from it.
    /// </summary>
    private DateTime _cultureChangeStartedUtc;
    private bool _requiresWorkstationActivation;
    private bool _isMainMenuOpen = true;
    private string _upgradeNotice = string.Empty;
    private string _subscriptionStatusNotice = string.Empty;
    private string _currentAccountSummary = string.Empty;
    /// <summary>
    /// Both access flags start true and keep that value until the constructor's unawaited
    /// RefreshFeatureAccessAsync writes the gate service's answers.
    /// </summary>
    private bool _canAccessPayroll = true;
    private bool _canAccessAccounting = true;

    public MainWindowViewModel(
        zendeDex.Services.INavigationService navigation,
        FeatureGateService featureGateService,
        OnboardingStateService onboardingStateService,
        AccountSessionService accountSessionService,
        IOnboardingApiService onboardingApiService,
        zendeDex.Services.Ui.ILocalizationService localizationService,
        zendeDex.Services.Backup.IRestoreService restoreService,
        zendeDex.Services.Backup.ICloudBackupService cloudBackupService,
        zendeDex.Services.ISettingsService settingsService,
        Localizer localizer)
    {
        _navigation = navigation;
        _featureGateService = featureGateService;
        _onboardingStateService = onboardingStateService;
        _accountSessionService = accountSessionService;
        _onboardingApiService = onboardingApiService;
        _localizationService = localizationService;
        _restoreService = restoreService;
        _cloudBackupService = cloudBackupService;
        _settingsService = settingsService;
        _localizer = localizer;

        // Commands that run async work discard the returned task, so the command returns at once
        // and the work carries on by itself. Navigation-only commands call the navigation service
        // directly.
        MainCommand = new RelayCommand(() => _ = NavigatePayrollModuleAsync());
        ComplianceOverviewCommand = new RelayCommand(() => _ = NavigateAccountingModuleAsync(() => _navigation.NavigateTo<MultiCompanyComplianceDashboardViewModel>()));
        AccountantConsoleCommand = new RelayCommand(() => _ = NavigateAccountingModuleAsync(() => _navigation.NavigateTo<ClientConsoleViewModel>()));
        AddCompanyCommand = new RelayCommand(() => _ = NavigateAddCompanyAsync());
        RestoreOldCompanyCommand = new RelayCommand(OpenRestoreOldCompanyDialog);
        SyncTaxTableCommand = new RelayCommand(() => _ = NavigateAccountingModuleAsync(() => _navigation.NavigateTo<TaxSyncViewModel>()));
        SettingsCommand = new RelayCommand(() => _navigation.NavigateTo<SettingsViewModel>());
        SetupGuideCommand = new RelayCommand(() => _navigation.NavigateTo<EFilePayrollGuideViewModel>(EFilePayrollGuideContext.ForMainMenu()));
        RefreshSubscriptionStatusCommand = new RelayCommand(() => _ = RefreshSubscriptionStatusAsync());
        ResetSubscriptionStatusForTestingCommand = new RelayCommand(() => _ = ResetSubscriptionStatusForTestingAsync());
        ResetOnboardingForTestingCommand = new RelayCommand(() => _ = ResetOnboardingForTestingAsync());
        OpenBillingPortalCommand = new RelayCommand(() => _ = OpenBillingPortalAsync());
        BackToLandingCommand = new RelayCommand(() => _navigation.NavigateTo<LandingPageViewModel>());
        SwitchAccountCommand = new RelayCommand(() => _ = SwitchAccountAsync());
        ExitAppCommand = new RelayCommand(() => _ = ExitAppAsync());
        ToggleMainMenuCommand = new RelayCommand(() => IsMainMenuOpen = !IsMainMenuOpen);
        // Kept subscribed for the life of this view model, so OnUiCultureChanged handles every
        // later culture switch.
        _localizationService.UiCultureChanged += OnUiCultureChanged;
        // The three initial refreshes are not awaited. Until they finish, the shell shows the
        // field defaults: activation not required, both modules accessible and an empty account
        // summary.
        _ = RefreshFeatureAccessAsync();
        _ = RefreshCurrentAccountSummaryAsync();
        _ = RefreshWorkstationActivationStateAsync();
    }

    public bool RequiresWorkstationActivation
    {
        get => _requiresWorkstationActivation;
        // The shell/pre-shell split and everything derived from it depend on this flag, so each
        // dependent property is re-raised when the value actually changes.
        private set
        {
            if (!SetProperty(ref _requiresWorkstationActivation, value))
            {
                return;
            }

            OnPropertyChanged(nameof(IsPreShellExperience));
            OnPropertyChanged(nameof(IsShellExperience));
            OnPropertyChanged(nameof(ShowShellToolbar));
            OnPropertyChanged(nameof(ShowMainMenuFlyout));
            OnPropertyChanged(nameof(ShowCurrentAccountSummary));
        }
    }

    /// <summary>
    /// Blocking variant for callers that cannot await. ConfigureAwait(false) lets the load complete
    /// without resuming on the calling context while that context waits in GetResult. Any
    /// exception, including one from the load, leaves activation not required.
    /// </summary>
    public void RefreshWorkstationActivationStateSync()
    {
        try
        {
            var state = _onboardingStateService.LoadAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            RequiresWorkstationActivation = OnboardingProgress.RequiresWorkstationActivation(state);
        }
        catch
        {
            RequiresWorkstationActivation = false;
        }
    }

    /// <summary>
    /// Awaitable variant with the same rule: the flag comes from
    /// OnboardingProgress.RequiresWorkstationActivation on the stored state, and any failure sets
    /// it to false. ConfigureAwait(true) resumes on the captured context before the setter raises
    /// its notifications.
    /// </summary>
    public async Task RefreshWorkstationActivationStateAsync()
    {
        try
        {
            var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
            RequiresWorkstationActivation = OnboardingProgress.RequiresWorkstationActivation(state);
        }
        catch
        {
            RequiresWorkstationActivation = false;
        }
    }

    /// <summary>
    /// User toggle for the menu flyout, starting open. The CurrentViewModel setter also overrides
    /// it on each screen change.
    /// </summary>
    public bool IsMainMenuOpen
    {
        get => _isMainMenuOpen;
        set
        {
            if (!SetProperty(ref _isMainMenuOpen, value))
            {
                return;
            }

            OnPropertyChanged(nameof(ShowMainMenuFlyout));
        }
    }

    /// <summary>
    /// Holds the screen the shell shows. On a real change, CompanyDetailViewModel closes the menu
    /// flyout and every other screen opens it. The setter then re-raises every selection and layout
    /// property computed from the screen type, and reloads the account summary without awaiting it.
    /// </summary>
    public object? CurrentViewModel
    {
        get => _currentViewModel;
        set
        {
            if (!SetProperty(ref _currentViewModel, value))
            {
                return;
            }

            if (value is CompanyDetailViewModel)
            {
                IsMainMenuOpen = false;
            }
            else
            {
                IsMainMenuOpen = true;
            }
            OnPropertyChanged(nameof(IsMainNavSelected));
            OnPropertyChanged(nameof(IsAddCompanyNavSelected));
            OnPropertyChanged(nameof(IsComplianceOverviewNavSelected));
            OnPropertyChanged(nameof(IsAccountantConsoleNavSelected));
            OnPropertyChanged(nameof(IsTaxUpdatesNavSelected));
            OnPropertyChanged(nameof(IsSettingsNavSelected));
            OnPropertyChanged(nameof(IsSetupGuideNavSelected));
            OnPropertyChanged(nameof(IsPreShellExperience));
            OnPropertyChanged(nameof(IsShellExperience));
            OnPropertyChanged(nameof(ShowShellToolbar));
            OnPropertyChanged(nameof(ShowMainMenuFlyout));
            OnPropertyChanged(nameof(ShowShellStatusNotice));
            OnPropertyChanged(nameof(ShellStatusNotice));
            _ = RefreshCurrentAccountSummaryAsync();
        }
    }

    public string CurrentAccountSummary
    {
        get => _currentAccountSummary;
        private set => SetProperty(ref _currentAccountSummary, value);
    }

    /// <summary>
    /// True only in the full shell with a non-blank summary. RefreshCurrentAccountSummaryAsync
    /// raises it by hand because the summary setter does not.
    /// </summary>
    public bool ShowCurrentAccountSummary => IsShellExperience
        && !string.IsNullOrWhiteSpace(CurrentAccountSummary);

    /// <summary>
    /// UpgradeNotice feeds ShellStatusNotice, so a change re-raises both computed notice
    /// properties.
    /// </summary>
    public string UpgradeNotice
    {
        get => _upgradeNotice;
        private set
        {
            if (!SetProperty(ref _upgradeNotice, value))
            {
                return;
            }

            NotifyShellStatusChanged();
        }
    }

    public bool CanAccessPayroll
    {
        get => _canAccessPayroll;
        private set => SetProperty(ref _canAccessPayroll, value);
    }

    public bool CanAccessAccounting
    {
        get => _canAccessAccounting;
        private set => SetProperty(ref _canAccessAccounting, value);
    }

    public string SubscriptionStatusNotice
    {
        get => _subscriptionStatusNotice;
        private set
        {
            if (!SetProperty(ref _subscriptionStatusNotice, value))
            {
                return;
            }

            NotifyShellStatusChanged();
        }
    }

    /// <summary>
    /// SubscriptionStatusNotice wins whenever it holds non-whitespace text. For example, a blank
    /// subscription notice with an upgrade notice of "Upgrade required" shows "Upgrade required",
    /// while any non-blank subscription notice hides the upgrade notice.
    /// </summary>
    public string ShellStatusNotice =>
        string.IsNullOrWhiteSpace(SubscriptionStatusNotice)
            ? UpgradeNotice
            : SubscriptionStatusNotice;

    public bool ShowShellStatusNotice => IsShellExperience
        && !string.IsNullOrWhiteSpace(ShellStatusNotice);

    /// <summary>
    /// Pre-shell hides the toolbar, flyout, notices and account summary. ManageDevicesViewModel
    /// counts as pre-shell only when FromRegistration is true; reached any other way, it is shown
    /// inside the full shell.
    /// </summary>
    public bool IsPreShellExperience =>
        RequiresWorkstationActivation
        || CurrentViewModel is LandingPageViewModel
        || CurrentViewModel is StartupUpdateGateViewModel
        || CurrentViewModel is LegalDocumentViewModel
        || CurrentViewModel is LoginViewModel
        || CurrentViewModel is ForgotPasscodeViewModel
        || CurrentViewModel is AccountRegistrationViewModel
        || CurrentViewModel is DeviceRegistrationViewModel
        || (CurrentViewModel is ManageDevicesViewModel manageDevices
            && manageDevices.FromRegistration);

    public bool IsShellExperience => !IsPreShellExperience;

    public bool ShowShellToolbar => IsShellExperience;

    /// <summary>
    /// The flyout needs both the full shell and an open toggle.
    /// </summary>
    public bool ShowMainMenuFlyout => IsShellExperience && IsMainMenuOpen;

    public bool IsCultureChangeInProgress
    {
        get => _isCultureChangeInProgress;
        private set => SetProperty(ref _isCultureChangeInProgress, value);
    }

    /// <summary>
    /// Read through the localizer on each get, like the Shell* labels, so re-raising it after a
    /// culture change yields text in the new language.
    /// </summary>
    public string CultureChangeMessage => L("Common_LanguageChangeInProgress");

    /// <summary>
    /// Each Is...NavSelected flag is a type test on CurrentViewModel that marks one menu entry as
    /// selected.
    /// </summary>
    public bool IsMainNavSelected =>
        CurrentViewModel is CompanyListViewModel;

    /// <summary>
    /// Add company stays selected on CompanyCardViewModel, the screen that NavigateAddCompanyAsync
    /// opens.
    /// </summary>
    public bool IsAddCompanyNavSelected =>
        CurrentViewModel is AddCompanyViewModel || CurrentViewModel is CompanyProfiles.CompanyCardViewModel;

    public bool IsComplianceOverviewNavSelected =>
        CurrentViewModel is Compliance.MultiCompanyComplianceDashboardViewModel;

    public bool IsAccountantConsoleNavSelected =>
        CurrentViewModel is ClientConsoleViewModel;

    public bool IsTaxUpdatesNavSelected =>
        CurrentViewModel is TaxSyncViewModel;

    public bool IsSettingsNavSelected =>
        CurrentViewModel is SettingsViewModel;

    public bool IsSetupGuideNavSelected =>
        CurrentViewModel is EFilePayrollGuideViewModel;

    public bool IsLandingNavSelected =>
        CurrentViewModel is LandingPageViewModel;

    public ICommand MainCommand { get; }
    public ICommand AddCompanyCommand { get; }
    public ICommand RestoreOldCompanyCommand { get; }
    public ICommand ComplianceOverviewCommand { get; }
    public ICommand AccountantConsoleCommand { get; }
    public ICommand ToggleMainMenuCommand { get; }
    public ICommand SyncTaxTableCommand { get; }
    public ICommand SettingsCommand { get; }
    public ICommand SetupGuideCommand { get; }
    public ICommand RefreshSubscriptionStatusCommand { get; }
    public ICommand ResetSubscriptionStatusForTestingCommand { get; }
    public ICommand ResetOnboardingForTestingCommand { get; }
    public ICommand OpenBillingPortalCommand { get; }
    public ICommand BackToLandingCommand { get; }
    public ICommand SwitchAccountCommand { get; }
    public ICommand ExitAppCommand { get; }
    /// <summary>
    /// Menu labels are looked up by resource key on every read; RefreshShellLocalizedStrings
    /// re-raises each one after a culture change.
    /// </summary>
    public string ShellAppTitle => L("MainMenu_AppTitle");
    public string ShellToggleMainMenuTooltip => L("MainMenu_ToggleMainMenuTooltip");
    public string ShellToggleMainMenuAutomationName => L("MainMenu_ToggleMainMenuAutomationName");
    public string ShellHelpLine => L("MainMenu_HelpLine");
    public string ShellCompanies => L("MainMenu_Companies");
    public string ShellAddCompany => L("MainMenu_AddCompany");
    public string ShellRestoreOldCompany => L("MainMenu_RestoreOldCompany");
    public string ShellComplianceOverview => L("MainMenu_ComplianceOverview");
    public string ShellClientConsole => L("MainMenu_ClientConsole");
    public string ShellTaxUpdates => L("MainMenu_TaxUpdates");
    public string ShellSettings => L("MainMenu_Settings");
    public string ShellSetupGuide => L("MainMenu_SetupGuide");
    public string ShellRefreshPackageStatus => L("MainMenu_RefreshPackageStatus");
    public string ShellOpenBillingPortal => L("MainMenu_OpenBillingPortal");
    public string ShellDebugResetPackageStatus => L("MainMenu_DebugResetPackageStatus");
    public string ShellDebugResetOnboarding => L("MainMenu_DebugResetOnboarding");
    public string ShellBackToLanding => L("MainMenu_BackToLanding");
    public string ShellSwitchAccount => L("MainMenu_SwitchAccount");
    public string ShellExitApp => L("MainMenu_ExitApp");
    public string ShellCurrentAccountLabel => L("MainMenu_CurrentAccountLabel");

    /// <summary>
    /// Fixed by the build, so it does not change at run time, yet it is re-raised along with the
    /// localized labels.
    /// </summary>
    public bool ShowDeveloperMenuItems => BuildFlags.IncludeDeveloperDiagnostics;

    /// <summary>
    /// Refreshes workspace access from the gate service before asking whether payroll may be
    /// viewed. If allowed, any earlier upgrade notice is cleared and the company list opens. If
    /// refused, HandleLockedFeatureAsync sets the notices and opens the billing portal instead.
    /// </summary>
    private async Task NavigatePayrollModuleAsync()
    {
        await _featureGateService.RefreshWorkspaceAccessAsync();
        if (await _featureGateService.CanViewPayrollAsync())
        {
            UpgradeNotice = string.Empty;
            _navigation.NavigateTo<CompanyListViewModel>();
            return;
        }

        await HandleLockedFeatureAsync();
    }

    /// <summary>
    /// SubscriptionUiGate decides, given the localized Add company label, whether payroll data may
    /// be changed; on false nothing is opened. Otherwise a company card opens with no navigation
    /// argument.
    /// </summary>
    public async Task NavigateAddCompanyAsync()
    {
        if (!await zendeDex.Services.Subscription.SubscriptionUiGate.EnsurePayrollMutationAsync(ShellAddCompany))
        {
            return;
        }

        _navigation.NavigateTo<CompanyProfiles.CompanyCardViewModel>();
    }

    /// <summary>
    /// Public entry to the same restore dialog that RestoreOldCompanyCommand opens.
    /// </summary>
    public void OpenStandaloneRestoreDialog() => OpenRestoreOldCompanyDialog();

    /// <summary>
    /// A summary is built only when the stored session has a non-blank auth token; a blank token or
    /// any load failure leaves the summary empty. ShowCurrentAccountSummary is raised by hand
    /// because it is computed.
    /// </summary>
    public async Task RefreshCurrentAccountSummaryAsync()
    {
        try
        {
            var state = await _accountSessionService.LoadAsync();
            CurrentAccountSummary = string.IsNullOrWhiteSpace(state.AuthToken)
                ? string.Empty
                : AccountSessionService.BuildAccountSummary(state);
            OnPropertyChanged(nameof(ShowCurrentAccountSummary));
        }
        catch
        {
            CurrentAccountSummary = string.Empty;
            OnPropertyChanged(nameof(ShowCurrentAccountSummary));
        }
    }

    /// <summary>
    /// Does nothing unless the user confirms.
    /// </summary>
    public async Task SwitchAccountAsync()
    {
        var confirm = await UiServiceLocator.Dialog.ShowConfirmAsync(
            AppResources.AccountSwitch_ConfirmTitle,
            AppResources.AccountSwitch_ConfirmBody);
        if (!confirm)
        {
            return;
        }

        // The session is cleared first, so the summary refresh at the end reads the signed-out
        // session. Notices are then emptied so no text from the previous account remains. The
        // cached shell view models are dropped before login opens, so the next sign-in does not
        // get screens built for the old account.
        await _accountSessionService.ClearSignedInSessionAsync().ConfigureAwait(true);
        await RefreshWorkstationActivationStateAsync();
        UpgradeNotice = string.Empty;
        SubscriptionStatusNotice = string.Empty;
        _navigation.ClearShellViewModelCache();
        _navigation.NavigateTo<LoginViewModel>();
        await RefreshCurrentAccountSummaryAsync();
    }

    /// <summary>
    /// onAllowed holds the navigation to run. It is invoked only after CanAccessAccountingAsync
    /// returns true, and only once the upgrade notice has been cleared. A refusal takes the same
    /// locked-feature path as payroll.
    /// </summary>
    private async Task NavigateAccountingModuleAsync(Action onAllowed)
    {
        if (await _featureGateService.CanAccessAccountingAsync())
        {
            UpgradeNotice = string.Empty;
            onAllowed();
            return;
        }

        await HandleLockedFeatureAsync();
    }

    /// <summary>
    /// The dialog is opened without awaiting. Its factory receives the dialog's close callback and
    /// passes it to BackupRestoreHubViewModel together with the cloud backup, settings and restore
    /// services.
    /// </summary>
    private void OpenRestoreOldCompanyDialog()
    {
        _ = ModalModuleHost.ShowDialogAsync(
            zendeDex.Resources.Strings.AppResources.BackupRestore_WindowTitle,
            close => new BackupRestoreHubViewModel(
                null,
                _cloudBackupService,
                null,
                _settingsService,
                _restoreService,
                close));
    }

    /// <summary>
    /// Shared refusal path. Access flags are refreshed first so the menu reflects the latest gate
    /// state. UpgradeNotice then gets the gate's message, and SubscriptionStatusNotice gets that
    /// message plus the tier and a pointer to the billing portal. Because ShellStatusNotice prefers
    /// the subscription notice, the shell shows the combined text. Finally the billing portal opens
    /// with the same URL that OpenBillingPortalAsync builds.
    /// </summary>
    private async Task HandleLockedFeatureAsync()
    {
        await RefreshFeatureAccessAsync();
        var state = await _onboardingStateService.LoadAsync();
        var upgradeMessage = await _featureGateService.BuildUpgradeMessageAsync();
        UpgradeNotice = upgradeMessage;
        // The tier is written by its enum name, so a Starter tier renders as "Current tier:
        // Starter.".
        var tier = state.Subscription.Tier.ToString();
        SubscriptionStatusNotice = $"{UpgradeNotice}\n\nCurrent tier: {tier}.\nOpen Billing portal below to upgrade your package.";
        var portal = BuildPayrollBillingPortalUrl(state);
        _navigation.NavigateTo<Billing.BillingPortalViewModel>(portal);
    }

    /// <summary>
    /// Workspace access is refreshed before either flag is read, so both answers follow the latest
    /// refresh.
    /// </summary>
    public async Task RefreshFeatureAccessAsync()
    {
        await _featureGateService.RefreshWorkspaceAccessAsync();
        CanAccessPayroll = await _featureGateService.CanAccessPayrollAsync();
        CanAccessAccounting = await _featureGateService.CanAccessAccountingAsync();
    }

    /// <summary>
    /// A second request while a refresh is running returns at once instead of starting another
    /// server call.
    /// </summary>
    private async Task RefreshSubscriptionStatusAsync()
    {
        if (_isRefreshingSubscriptionStatus)
        {
            return;
        }

        _isRefreshingSubscriptionStatus = true;
        try
        {
            var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
            // The store id is checked before the auth token, so a machine missing both shows the
            // store message.
            if (string.IsNullOrWhiteSpace(state.StoreId))
            {
                SubscriptionStatusNotice = "Store not set yet. Complete onboarding before refreshing package status.";
                return;
            }
            if (string.IsNullOrWhiteSpace(state.AuthToken))
            {
                SubscriptionStatusNotice = "No account session found. Please register/login again.";
                return;
            }

            // Fetches the payroll subscription status and applies it to the loaded state. That
            // state is saved before any of the refreshes below read from it.
            var payload = await _onboardingApiService.GetSubscriptionStatusAsync(state.StoreId, state.AuthToken, "payroll");
            SubscriptionPayloadMapper.Apply(state, payload);

            await _onboardingStateService.SaveAsync(state).ConfigureAwait(true);
            await RefreshFeatureAccessAsync().ConfigureAwait(true);
            // The app-wide workspace subscription is updated only when it exists. Of the screens,
            // only CompanyDetailViewModel and CompanyListViewModel get their subscription
            // indicator or banner refreshed here.
            App.WorkspaceSubscription?.Apply(state.Subscription);
            if (CurrentViewModel is CompanyDetailViewModel detailVm)
            {
                await detailVm.RefreshSubscriptionStatusIndicatorAsync().ConfigureAwait(true);
            }

            if (CurrentViewModel is CompanyListViewModel companyListVm)
            {
                await companyListVm.RefreshSubscriptionBannerAsync().ConfigureAwait(true);
            }

            // The success summary becomes the status notice and is also shown in an alert; the
            // upgrade notice is cleared so only the fresh status remains.
            var successMessage = SubscriptionPayloadMapper.BuildRefreshSummary(state.Subscription);
            SubscriptionStatusNotice = successMessage;

            UpgradeNotice = string.Empty;
            await UiServiceLocator.Dialog.ShowAlertAsync(ShellRefreshPackageStatus, successMessage);
        }
        catch (InvalidOperationException ex) when (LooksLikeServerRuntimeFailure(ex))
        {
            // The exception filters are tried in order: server failure, then missing record (404),
            // then unauthorized (401), then any other exception. A message that matches several
            // filters is handled by the first one.
            SubscriptionStatusNotice =
                "Subscription service is reachable but returned a server error (500). Please apply API DB migrations and retry.";
        }
        catch (InvalidOperationException ex) when (LooksLikeMissingSubscriptionStatusRoute(ex))
        {
            // Reloads the state because the try block's copy is out of scope here. LastSyncUtc is
            // stamped with the current time and saved, so the attempt is recorded locally even
            // though the server returned no record.
            var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
            state.Subscription.LastSyncUtc = DateTime.UtcNow;
            await _onboardingStateService.SaveAsync(state).ConfigureAwait(true);
            await RefreshFeatureAccessAsync().ConfigureAwait(true);
            if (CurrentViewModel is CompanyDetailViewModel detailVm)
            {
                await detailVm.RefreshSubscriptionStatusIndicatorAsync().ConfigureAwait(true);
            }

            SubscriptionStatusNotice =
                "No subscription record was found for this store yet. If you just renewed on the website, wait a minute and try again—or sign out and sign back in, then refresh.";
        }
        catch (InvalidOperationException ex) when (LooksLikeUnauthorized(ex))
        {
            SubscriptionStatusNotice =
                "Your sign-in session expired or was signed out elsewhere. Exit the app, sign in again with your store ID and passcode, then refresh package status.";
        }
        catch (Exception ex)
        {
            // Any other failure puts the exception message in the notice.
            SubscriptionStatusNotice = $"Subscription refresh failed: {ex.Message}";
        }
        finally
        {
            // Cleared in finally so that a failed refresh does not block later ones.
            _isRefreshingSubscriptionStatus = false;
        }
    }

    /// <summary>
    /// Matches on the message text: "(404)" plus either "subscription" or "verify", ignoring case.
    /// For example, "Request failed (404) at /verify" matches, while a message with "(404)" alone
    /// does not.
    /// </summary>
    private static bool LooksLikeMissingSubscriptionStatusRoute(Exception ex)
    {
        var message = ex.Message;
        return message.Contains("(404)", StringComparison.OrdinalIgnoreCase) &&
               (message.Contains("subscription", StringComparison.OrdinalIgnoreCase) ||
                message.Contains("verify", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Either the "(500)" marker or the phrase about a server endpoint failing at runtime counts as
    /// a server failure.
    /// </summary>
    private static bool LooksLikeServerRuntimeFailure(Exception ex)
    {
        var message = ex.Message;
        return message.Contains("(500)", StringComparison.OrdinalIgnoreCase) ||
               message.Contains("server endpoint but failed at runtime", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// An OnboardingApiException is judged by its status code alone and its message is ignored. Any
    /// other exception is matched on the "(401)" text.
    /// </summary>
    private static bool LooksLikeUnauthorized(Exception ex)
    {
        if (ex is OnboardingApiException api)
        {
            return (int)api.StatusCode == 401;
        }

        return ex.Message.Contains("(401)", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Needs a non-blank auth token that the expiry check, given a two-minute margin, does not
    /// report as expired. Either refusal sets a notice and opens nothing.
    /// </summary>
    private async Task OpenBillingPortalAsync()
    {
        try
        {
            var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
            if (string.IsNullOrWhiteSpace(state.AuthToken))
            {
                SubscriptionStatusNotice = "No account session found. Sign in again before opening the billing portal.";
                return;
            }

            if (PosJwtExpiryHelper.IsAccessTokenExpired(state.AuthToken, TimeSpan.FromMinutes(2)))
            {
                SubscriptionStatusNotice =
                    "Your sign-in expired. Exit the app and sign in again, then open the billing portal.";
                return;
            }

            // On success the portal opens in the in-app billing view, and the notice says what to
            // do if sign-in fails there.
            var url = BuildPayrollBillingPortalUrl(state);
            _navigation.NavigateTo<Billing.BillingPortalViewModel>(url);
            SubscriptionStatusNotice = "Opened subscription site in the in-app browser. If you see a sign-in error, exit the app and sign in again.";
        }
        catch (Exception ex)
        {
            SubscriptionStatusNotice = $"Could not open billing portal: {ex.Message}";
        }
    }

    /// <summary>
    /// Starts from the payroll subscribe page derived from the stored billing portal URL, with a
    /// null token passed as empty. When TryBuildBridgedUrl succeeds its bridged URL is returned;
    /// otherwise the plain payroll page is.
    /// </summary>
    private static string BuildPayrollBillingPortalUrl(Models.Onboarding.OnboardingState state)
    {
        var payrollUrl = PosWebBridgeLaunchUrls.PayrollSubscribePageUrl(state.Subscription.BillingPortalUrl);
        var token = state.AuthToken ?? string.Empty;
        return PosWebBridgeLaunchUrls.TryBuildBridgedUrl(payrollUrl, token, out var bridged)
            ? bridged
            : payrollUrl;
    }

    /// <summary>
    /// Developer reset. After confirmation it rewrites only the local subscription profile: Starter
    /// tier, a fresh feature set with Payroll on, unverified and unacknowledged, a trial ending 30
    /// days from now, and LastSyncUtc set to now.
    /// </summary>
    private async Task ResetSubscriptionStatusForTestingAsync()
    {
        var confirm = await UiServiceLocator.Dialog.ShowConfirmAsync(
            "Debug Reset Package Status",
            "Reset local package status for testing?\n\nThis only changes local onboarding/subscription flags on this machine.");
        if (!confirm)
        {
            return;
        }

        var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
        state.Subscription.Tier = Models.Onboarding.SubscriptionTier.Starter;
        state.Subscription.Features = new Models.Onboarding.SubscriptionFeatureFlags
        {
            Payroll = true
        };
        state.Subscription.IsPackageAcknowledged = false;
        state.Subscription.IsVerified = false;
        state.Subscription.LastAcknowledgedUtc = null;
        state.Subscription.LastSyncUtc = DateTime.UtcNow;
        state.Subscription.TrialEndsAtUtc = DateTime.UtcNow.AddDays(30);
        // An existing billing portal URL is kept; a fixed value is written only when the URL is
        // blank.
        if (string.IsNullOrWhiteSpace(state.Subscription.BillingPortalUrl))
        {
            state.Subscription.BillingPortalUrl = "https://vendor.example";
        }

        // The state is saved before the access flags and the detail screen's indicator are
        // refreshed.
        await _onboardingStateService.SaveAsync(state).ConfigureAwait(true);
        await RefreshFeatureAccessAsync().ConfigureAwait(true);
        if (CurrentViewModel is CompanyDetailViewModel detailVm)
        {
            await detailVm.RefreshSubscriptionStatusIndicatorAsync().ConfigureAwait(true);
        }

        SubscriptionStatusNotice = "Debug reset complete. Local status set to Starter 30-day trial (not acknowledged).";
    }

    /// <summary>
    /// Developer reset. After confirmation it blanks the stored device, account, session and
    /// pending-registration values, marks onboarding incomplete, sets the station type to Payroll
    /// and replaces the subscription profile with a new one.
    /// </summary>
    private async Task ResetOnboardingForTestingAsync()
    {
        var confirm = await UiServiceLocator.Dialog.ShowConfirmAsync(
            "Debug Reset Onboarding",
            "Reset local onboarding account/device state for testing?\n\nThis clears local login, device token, and registration progress on this machine only.");
        if (!confirm)
        {
            return;
        }

        var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
        state.Completed = false;
        state.DeviceToken = string.Empty;
        state.DeviceId = string.Empty;
        state.MachineName = string.Empty;
        state.OsVersion = string.Empty;
        state.HardwareHash = string.Empty;
        state.StoreId = string.Empty;
        state.AccountEmail = string.Empty;
        state.AccountFullName = string.Empty;
        state.AccountPhone = string.Empty;
        state.BusinessName = string.Empty;
        state.AuthToken = string.Empty;
        state.AccountRegisteredOnServer = false;
        state.PendingVerificationToken = string.Empty;
        state.PendingRegistrationPasscode = string.Empty;
        // Offline passcode login data is cleared through OfflinePasscodeLoginCache rather than
        // field by field.
        OfflinePasscodeLoginCache.Clear(state);
        state.SubscriptionOfflineCredentialMarker = string.Empty;
        state.StationType = Models.Onboarding.StationType.Payroll;
        state.Subscription = new Models.Onboarding.SubscriptionProfile();

        // The state is saved, access re-read and notices updated before the landing page opens.
        await _onboardingStateService.SaveAsync(state).ConfigureAwait(true);
        await RefreshFeatureAccessAsync().ConfigureAwait(true);
        SubscriptionStatusNotice = "Debug reset complete. Onboarding is cleared; you can register a fresh account.";
        UpgradeNotice = string.Empty;
        _navigation.NavigateTo<LandingPageViewModel>();
    }

    /// <summary>
    /// Nothing happens unless the user confirms. Active locks are released when a lock service
    /// exists. The heartbeat is then stopped with any exception ignored, so a failure there does
    /// not block shutdown.
    /// </summary>
    private async Task ExitAppAsync()
    {
        var confirm = await UiServiceLocator.Dialog.ShowConfirmAsync(
            AppResources.MainMenu_ExitAppConfirmTitle,
            AppResources.MainMenu_ExitAppConfirmBody);
        if (!confirm)
        {
            return;
        }

        if (App.LockService is not null)
        {
            await App.LockService.ReleaseAllActiveLocksAsync();
        }

        try
        {
            App.DeviceHeartbeat?.Stop();
        }
        catch
        {
            /* best-effort */
        }

        // Shutdown is invoked on the main thread.
        await MainThread.InvokeOnMainThreadAsync(() => zendeDex.Services.Ui.Compat.WpfApplication.Current.Shutdown());
    }

    /// <summary>
    /// Runs on each UI culture change; the guard flag ignores changes that arrive while one is
    /// still being handled, including the overlay's minimum display time. Screens that
    /// TryRefreshCurrentViewInPlace accepts are kept. The others are cleared and reopened through
    /// navigation with the arguments the old instance carried, so they are rebuilt under the new
    /// culture.
    /// </summary>
    private void OnUiCultureChanged(object? sender, EventArgs e)
    {
        if (_isRefreshingForCultureChange)
        {
            return;
        }

        _isRefreshingForCultureChange = true;
        _cultureChangeStartedUtc = DateTime.UtcNow;
        // Shows the language-change overlay; CompleteCultureChangeOverlayAsync hides it again.
        IsCultureChangeInProgress = true;

        try
        {
            var current = CurrentViewModel;
            if (current is LegalDocumentViewModel legal)
            {
                // The old legal document view stops listening for culture changes before it is
                // replaced.
                legal.DetachCultureListener();
            }

            // Returning here still runs the finally block, so kept screens also get refreshed
            // shell labels and the overlay is completed.
            if (TryRefreshCurrentViewInPlace(current))
            {
                return;
            }

            // The current screen is cleared before one of the cases below reopens it.
            CurrentViewModel = null;
            switch (current)
            {
                case AddCompanyViewModel:
                    _navigation.NavigateTo<AddCompanyViewModel>();
                    return;
                case CompanyProfiles.CompanyCardViewModel editCompany:
                    // An unsaved company (Id equal to Guid.Empty) reopens with a null argument, as
                    // a new card does; a saved one reopens by its Id.
                    _navigation.NavigateTo<CompanyProfiles.CompanyCardViewModel>(
                        editCompany.Company.Id == Guid.Empty ? null : editCompany.Company.Id);
                    return;
                case SettingsViewModel:
                    _navigation.NavigateTo<SettingsViewModel>();
                    return;
                case TaxSyncViewModel:
                    _navigation.NavigateTo<TaxSyncViewModel>();
                    return;
                case ClientConsoleViewModel:
                    _navigation.NavigateTo<ClientConsoleViewModel>();
                    return;
                case MultiCompanyComplianceDashboardViewModel:
                    _navigation.NavigateTo<MultiCompanyComplianceDashboardViewModel>();
                    return;
                case LegalDocumentViewModel legalDoc:
                    // The legal document keeps its kind and whether it returns to settings;
                    // further down, the e-file guide keeps its guide context.
                    _navigation.NavigateTo<LegalDocumentViewModel>(
                        new LegalDocumentNavigation(legalDoc.Kind, legalDoc.ReturnToSettings));
                    return;
                case AccountRegistrationViewModel:
                    _navigation.NavigateTo<AccountRegistrationViewModel>();
                    return;
                case DeviceRegistrationViewModel:
                    _navigation.NavigateTo<DeviceRegistrationViewModel>();
                    return;
                case StoreSetupViewModel:
                    _navigation.NavigateTo<StoreSetupViewModel>();
                    return;
                case Billing.BillingPortalViewModel:
                    _navigation.NavigateTo<Billing.BillingPortalViewModel>();
                    return;
                case EFilePayrollGuideViewModel guide:
                    _navigation.NavigateTo<EFilePayrollGuideViewModel>(guide.GuideContext);
                    return;
            }
        }
        finally
        {
            // Runs on every path: the shell labels are re-raised and the overlay completion starts
            // without being awaited.
            RefreshShellLocalizedStrings();
            _ = CompleteCultureChangeOverlayAsync();
        }
    }

    /// <summary>
    /// Keeps the overlay visible for at least 450 ms from the start of the change; the value held
    /// in remaining is the elapsed time. For example, 120 ms elapsed gives a 330 ms delay, while
    /// 600 ms elapsed gives none. The finally block hides the overlay and reopens the guard for
    /// later changes.
    /// </summary>
    private async Task CompleteCultureChangeOverlayAsync()
    {
        try
        {
            var remaining = DateTime.UtcNow - _cultureChangeStartedUtc;
            var minVisible = TimeSpan.FromMilliseconds(450);
            if (remaining < minVisible)
            {
                await Task.Delay(minVisible - remaining).ConfigureAwait(true);
            }
        }
        finally
        {
            IsCultureChangeInProgress = false;
            _isRefreshingForCultureChange = false;
        }
    }

    /// <summary>
    /// Returns true for the company list, landing, login, forgot-passcode and company detail
    /// screens, which stay in place during a culture change. Every other screen, including null,
    /// returns false and is re-navigated.
    /// </summary>
    private bool TryRefreshCurrentViewInPlace(object? current)
    {
        if (current is CompanyListViewModel)
        {
            return true;
        }

        if (current is LandingPageViewModel
            || current is LoginViewModel
            || current is ForgotPasscodeViewModel)
        {
            return true;
        }

        if (current is CompanyDetailViewModel)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Each Shell* label and the overlay message are computed on read, so raising their names makes
    /// bindings fetch the text in the new culture.
    /// </summary>
    private void RefreshShellLocalizedStrings()
    {
        OnPropertyChanged(nameof(ShellAppTitle));
        OnPropertyChanged(nameof(ShellToggleMainMenuTooltip));
        OnPropertyChanged(nameof(ShellToggleMainMenuAutomationName));
        OnPropertyChanged(nameof(ShellHelpLine));
        OnPropertyChanged(nameof(ShellCompanies));
        OnPropertyChanged(nameof(ShellAddCompany));
        OnPropertyChanged(nameof(ShellRestoreOldCompany));
        OnPropertyChanged(nameof(ShellComplianceOverview));
        OnPropertyChanged(nameof(ShellClientConsole));
        OnPropertyChanged(nameof(ShellTaxUpdates));
        OnPropertyChanged(nameof(ShellSettings));
        OnPropertyChanged(nameof(ShellSetupGuide));
        OnPropertyChanged(nameof(ShellRefreshPackageStatus));
        OnPropertyChanged(nameof(ShellOpenBillingPortal));
        OnPropertyChanged(nameof(ShellDebugResetPackageStatus));
        OnPropertyChanged(nameof(ShellDebugResetOnboarding));
        OnPropertyChanged(nameof(ShowDeveloperMenuItems));
        OnPropertyChanged(nameof(ShellBackToLanding));
        OnPropertyChanged(nameof(ShellSwitchAccount));
        OnPropertyChanged(nameof(ShellExitApp));
        OnPropertyChanged(nameof(ShellCurrentAccountLabel));
        OnPropertyChanged(nameof(CultureChangeMessage));
    }

    /// <summary>
    /// Both computed notice properties depend on UpgradeNotice and SubscriptionStatusNotice, so
    /// both setters call this.
    /// </summary>
    private void NotifyShellStatusChanged()
    {
        OnPropertyChanged(nameof(ShellStatusNotice));
        OnPropertyChanged(nameof(ShowShellStatusNotice));
    }

    /// <summary>
    /// Looks up a localized string by resource key through the injected Localizer.
    /// </summary>
    private string L(string key) => _localizer[key];
}
