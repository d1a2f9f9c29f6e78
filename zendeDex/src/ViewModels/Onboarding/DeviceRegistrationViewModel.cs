/*
 * Runs the device step of onboarding. It builds this machine's identity from saved state; then, on
 * Continue, it finishes any pending account creation, registers the device with the session token,
 * saves the result and opens the company list. The constructor starts identity loading without
 * awaiting it, and the Continue command stays disabled until that load leaves a non-blank
 * DeviceId. RegisterAsync reads and updates one OnboardingState object through the state service.
 * It first turns the pending passcode into a registered account with AuthToken set, then stores
 * the device fields and token and marks onboarding completed. After saving, subscription status is
 * fetched on a best-effort basis, then workspace access and the main window's activation state are
 * refreshed.
 */
using System.Text.Json;
using System.Net;
using System.Net.Http;
using System.Windows.Input;
using zendeDex.Models.Onboarding;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Subscription;
using Microsoft.Extensions.DependencyInjection;

namespace zendeDex.ViewModels.Onboarding;

public sealed class DeviceRegistrationViewModel : ViewModelBase
{
    private readonly INavigationService _navigation;
    private readonly IOnboardingApiService _apiService;
    private readonly OnboardingStateService _stateService;
    private readonly DeviceIdentityService _deviceIdentityService;

    private StationType _stationType;
    private bool _showManageDevicesLink;
    /// <summary>
    /// Becomes true only when identity loading ends with a non-blank DeviceId; both the Continue
    /// command and RegisterAsync check it.
    /// </summary>
    private bool _identityReady;
    private string _deviceId = string.Empty;
    /// <summary>
    /// Starts with values from the running machine; identity loading replaces them with what the
    /// identity service returns.
    /// </summary>
    private string _machineName = Environment.MachineName;
    private string _osVersion = Environment.OSVersion.VersionString;
    private string _hardwareHash = string.Empty;
    /// <summary>
    /// Same "HQ" fallback as the identity loader applies when saved state has no store id.
    /// </summary>
    private string _storeSelection = "HQ";
    private string _statusMessage = string.Empty;

    public DeviceRegistrationViewModel(
        INavigationService navigation,
        IOnboardingApiService apiService,
        OnboardingStateService stateService,
        DeviceIdentityService deviceIdentityService)
    {
        _navigation = navigation;
        _apiService = apiService;
        _stateService = stateService;
        _deviceIdentityService = deviceIdentityService;

        StationTypes = Enum.GetValues<StationType>().ToList();
        // The can-execute check reads the field directly, so the button only updates when a
        // requery is requested, as the identity loader does when it finishes.
        ContinueCommand = new AsyncRelayCommand(RegisterAsync, _ => _identityReady);
        BackCommand = new RelayCommand(NavigateBack);
        // Only raises the event; the subscriber decides what managing devices does.
        ManageDevicesCommand = new RelayCommand(() => ManageDevicesRequested?.Invoke(this, EventArgs.Empty));

        // Not awaited; the view model is usable at once, and the identity fields fill in as the
        // load completes.
        InitializeIdentityAsync();
    }

    private void NavigateBack()
    {
        // The command delegate is synchronous, so the async lookup is started and its task
        // discarded.
        _ = NavigateBackAsync();
    }

    private async Task NavigateBackAsync()
    {
        var state = await _stateService.LoadAsync();
        // Any sign of an existing account (a previous login method, a known identity or a saved
        // store id) leads to sign-in. Because the registration screen saves a store id on
        // verification, Back from here normally goes to sign-in and not to that screen.
        if (!string.IsNullOrWhiteSpace(state.LastLoginMethod) ||
            OnboardingProgress.HasKnownAccountIdentity(state) ||
            !string.IsNullOrWhiteSpace(state.StoreId))
        {
            _navigation.NavigateTo<LoginViewModel>();
            return;
        }

        _navigation.NavigateTo<AccountRegistrationViewModel>();
    }

    public IReadOnlyList<StationType> StationTypes { get; }

    public string DeviceId
    {
        get => _deviceId;
        set => SetProperty(ref _deviceId, value);
    }

    public string MachineName
    {
        get => _machineName;
        set => SetProperty(ref _machineName, value);
    }

    public string OsVersion
    {
        get => _osVersion;
        set => SetProperty(ref _osVersion, value);
    }

    public string HardwareHash
    {
        get => _hardwareHash;
        set => SetProperty(ref _hardwareHash, value);
    }

    public string StoreSelection
    {
        get => _storeSelection;
        set => SetProperty(ref _storeSelection, value);
    }

    public StationType SelectedStationType
    {
        get => _stationType;
        set => SetProperty(ref _stationType, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public bool ShowManageDevicesLink
    {
        get => _showManageDevicesLink;
        private set => SetProperty(ref _showManageDevicesLink, value);
    }

    public string ManageDevicesText => AppResources.Settings_ManageDevices;

    public string Title => AppResources.Device_Title;
    public string Subtitle => AppResources.Device_Subtitle;
    public string DeviceIdLabel => AppResources.Device_DeviceId;
    public string MachineNameLabel => AppResources.Device_MachineName;
    public string OsVersionLabel => AppResources.Device_OsVersion;
    public string HardwareHashLabel => AppResources.Device_HardwareHash;
    public string StoreSelectionLabel => AppResources.Device_StoreSelection;
    public string StationTypeLabel => AppResources.Device_StationType;
    public string BackText => AppResources.Common_Back;
    public string ContinueText => AppResources.Common_Continue;

    public ICommand ContinueCommand { get; }
    public ICommand BackCommand { get; }
    public ICommand ManageDevicesCommand { get; }

    public event EventHandler? ManageDevicesRequested;

    /// <summary>Re-attempt registration after an update prompt or device slot change.</summary>
    public Task RetryRegistrationAsync() => RegisterAsync();

    /// <summary>
    /// Clears the signed-in session and device identity, then returns to sign-in.
    /// </summary>
    public async Task HandleSelfDeviceDeactivatedAsync()
    {
        // The cleared state is saved before navigating, so the sign-in screen reads the emptied
        // session.
        var state = await _stateService.LoadAsync();
        OnboardingProgress.ClearSignedInSession(state, alsoClearDeviceIdentity: true);
        await _stateService.SaveAsync(state);
        _navigation.NavigateTo<LoginViewModel>();
    }

    private async Task InitializeIdentityAsync()
    {
        try
        {
            // Only transient file-lock errors are retried, waiting 100 ms times the attempt
            // number: 100, 200, then 300 ms. On the fourth attempt the transient filter no longer
            // matches, so any error there goes to the general handler.
            const int maxAttempts = 4;
            for (var attempt = 1; attempt <= maxAttempts; attempt++)
            {
                try
                {
                    var state = await _stateService.LoadAsync();
                    // A blank saved store id falls back to "HQ", matching the field's default.
                    var storeIdentity = string.IsNullOrWhiteSpace(state.StoreId) ? "HQ" : state.StoreId;
                    var identity = _deviceIdentityService.CreateDeviceRegistration(
                        storeIdentity,
                        state.StationType,
                        state.DeviceId);

                    DeviceId = identity.DeviceId;
                    MachineName = identity.MachineName;
                    OsVersion = identity.OsVersion;
                    HardwareHash = identity.HardwareHash;
                    StoreSelection = identity.StoreId;
                    SelectedStationType = identity.StationType;

                    // Runs before the status check below, so a device-limit message set here is
                    // kept.
                    ApplyDeviceLimitHelpState(state);

                    if (string.IsNullOrWhiteSpace(StatusMessage))
                    {
                        StatusMessage = string.Empty;
                    }

                    return;
                }
                catch (Exception ex) when (attempt < maxAttempts && IsTransientSecretsIo(ex))
                {
                    StatusMessage = "Preparing device identity...";
                    await Task.Delay(100 * attempt);
                }
                catch (Exception ex)
                {
                    StatusMessage = "Could not prepare device identity: " + ex.Message;
                    return;
                }
            }

            StatusMessage = "Could not prepare device identity: user secrets file is busy. Close other zendeDex windows and try again.";
        }
        finally
        {
            // Runs on every exit path, including the error returns, so Continue is enabled exactly
            // when a non-blank DeviceId was set, and the UI is asked to re-check command state.
            _identityReady = !string.IsNullOrWhiteSpace(DeviceId);
            CommandManager.InvalidateRequerySuggested();
        }
    }

    private static bool IsTransientSecretsIo(Exception ex)
    {
        // Walks the whole inner-exception chain; for example, an InvalidOperationException that
        // wraps an IOException counts as transient.
        for (var current = ex; current is not null; current = current.InnerException)
        {
            if (current is IOException)
            {
                return true;
            }

            if (current.Message.Contains("being used by another process", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private async Task RegisterAsync()
    {
        // Reset on every attempt, so the link reflects only the latest failure.
        ShowManageDevicesLink = false;

        if (!_identityReady || string.IsNullOrWhiteSpace(DeviceId))
        {
            StatusMessage = "Device identity is still loading. Please wait a moment and try again.";
            return;
        }

        var request = new DeviceRegistrationRequest
        {
            DeviceId = DeviceId,
            MachineName = MachineName,
            OsVersion = OsVersion,
            HardwareHash = HardwareHash,
            StoreId = StoreSelection,
            StationType = SelectedStationType
        };

        // Declared outside the try so the API-error handler can read it. It is the same object
        // that is changed below, so a token assigned during this attempt is visible there.
        OnboardingState? registrationState = null;

        try
        {
            var state = await _stateService.LoadAsync();
            registrationState = state;
            var sessionToken = OnboardingProgress.ResolveSessionToken(state);
            // A blank token stops the attempt here, before any network call.
            if (string.IsNullOrWhiteSpace(sessionToken))
            {
                StatusMessage = "Account session token missing. Please complete account registration first.";
                return;
            }

            // First pass after verification: the account is created on the server here, using the
            // passcode the registration screen left pending.
            if (!state.AccountRegisteredOnServer)
            {
                var passcode = state.PendingRegistrationPasscode?.Trim() ?? string.Empty;
                if (string.IsNullOrWhiteSpace(passcode))
                {
                    StatusMessage = AppResources.DeviceRegistration_Error_RestartRegistration;
                    return;
                }

                // Checked before account creation, so no account is created when this device could
                // not be added anyway.
                if (!await OnboardingProgress.HasAvailableDeviceSlotAsync(_apiService, sessionToken, DeviceId))
                {
                    StatusMessage = AppResources.DeviceRegistration_Error_LimitReached;
                    return;
                }

                try
                {
                    await _apiService.RegisterAccountAsync(new AccountRegistrationRequest
                    {
                        Username = state.AccountFullName.Trim(),
                        StoreId = state.StoreId.Trim(),
                        Phone = state.AccountPhone.Trim(),
                        Passcode = passcode,
                    });
                }
                catch (OnboardingApiException ex) when (ex.StatusCode == HttpStatusCode.Conflict)
                {
                    // Username or phone already exists — account was created earlier; continue with device onboarding.
                }
                catch (OnboardingApiException ex)
                {
                    // Returns without saving, so the pending passcode and token remain for another
                    // attempt.
                    StatusMessage = MapRegisterAccountError(ex);
                    return;
                }

                // Reached on success or on a 409. The session token becomes AuthToken, the
                // passcode is captured for offline login, and the pending values are cleared, so
                // later attempts skip this whole block.
                state.AccountRegisteredOnServer = true;
                state.AuthToken = sessionToken;
                OfflinePasscodeLoginCache.Capture(state, passcode);
                state.PendingRegistrationPasscode = string.Empty;
                state.PendingVerificationToken = string.Empty;
                await _stateService.SaveAsync(state);
            }

            // Read after the block above, so an account registered in an earlier run uses its
            // saved token.
            var authToken = state.AuthToken;
            if (string.IsNullOrWhiteSpace(authToken))
            {
                StatusMessage = "Account session token missing. Please complete account registration first.";
                return;
            }

            // If this throws, the device fields are not saved; only the account changes above may
            // already be stored.
            var response = await _apiService.RegisterDeviceAsync(request, authToken);

            state.DeviceId = request.DeviceId;
            state.MachineName = request.MachineName;
            state.OsVersion = request.OsVersion;
            state.HardwareHash = request.HardwareHash;
            state.StoreId = request.StoreId;
            state.StationType = request.StationType;
            // A response without a usable token still yields a locally generated one.
            state.DeviceToken = ExtractDeviceToken(response);
            state.Completed = true;
            await _stateService.SaveAsync(state);

            // Subscription and access are refreshed from the saved, completed state before leaving
            // the screen.
            await SyncSubscriptionAndRefreshAccessAsync(state);
            await RefreshWorkstationActivationStateAsync();
            _navigation.NavigateTo<CompanyListViewModel>();
        }
        catch (OnboardingApiException ex)
        {
            StatusMessage = MapRegisterDeviceError(ex);
            // The manage-devices link appears only for a 403 whose body code is
            // "device_limit_reached", and only when the loaded state has an auth token.
            if (ex.StatusCode == HttpStatusCode.Forbidden &&
                TryReadReasonCode(ex.ResponseBody) == "device_limit_reached")
            {
                ShowManageDevicesLink = !string.IsNullOrWhiteSpace(registrationState?.AuthToken);
            }
        }
        catch (HttpRequestException)
        {
            StatusMessage = AppResources.Login_Error_NoNetwork;
        }
        catch (Exception ex)
        {
            StatusMessage = "Device registration failed: " + ex.Message;
        }
    }

    private async Task SyncSubscriptionAndRefreshAccessAsync(OnboardingState state)
    {
        // Skipped without both a store id and an auth token; any error from the fetch, the mapping
        // or the save is swallowed.
        if (!string.IsNullOrWhiteSpace(state.StoreId) && !string.IsNullOrWhiteSpace(state.AuthToken))
        {
            try
            {
                var payload = await _apiService.GetSubscriptionStatusAsync(state.StoreId, state.AuthToken, "payroll");
                SubscriptionPayloadMapper.Apply(state, payload);
                await _stateService.SaveAsync(state);
            }
            catch
            {
                // Subscription sync is best effort; access is refreshed below either way.
            }
        }

        // Workspace access is refreshed whether or not the sync ran or succeeded.
        await App.FeatureGate.RefreshWorkspaceAccessAsync();
    }

    private static string MapRegisterDeviceError(OnboardingApiException ex)
    {
        // Every 403 gets a device-registration message. "subscription_blocked" and
        // "subscription_expired" get the blocked text, while any other or missing code, such as
        // "other", gets the limit message.
        if (ex.StatusCode == HttpStatusCode.Forbidden)
        {
            var reason = TryReadReasonCode(ex.ResponseBody);
            return reason switch
            {
                "device_limit_reached" => AppResources.DeviceRegistration_Error_LimitReached,
                "subscription_blocked" or "subscription_expired" => AppResources.DeviceRegistration_Error_SubscriptionBlocked,
                _ => AppResources.DeviceRegistration_Error_LimitReached
            };
        }

        if (ex.StatusCode == HttpStatusCode.Unauthorized)
        {
            return AppResources.DeviceRegistration_Error_NotAuthorized;
        }

        // A 400 with a body shows that body, shortened by TrimApiError; anything else falls back
        // to the exception message.
        if (ex.StatusCode == HttpStatusCode.BadRequest && !string.IsNullOrWhiteSpace(ex.ResponseBody))
        {
            return "Device registration failed: " + TrimApiError(ex.ResponseBody);
        }

        return "Device registration failed: " + ex.Message;
    }

    private static string MapRegisterAccountError(OnboardingApiException ex)
    {
        // Only a 400 maps to the validation message; every other status gets the generic server
        // error.
        return ex.StatusCode switch
        {
            HttpStatusCode.BadRequest => AppResources.Register_Error_RegisterValidation,
            _ => AppResources.Register_Error_RegisterServerError,
        };
    }

    private static string TrimApiError(string responseBody)
    {
        var trimmed = responseBody.Trim();
        // Caps the text at 400 characters plus "..."; a 450-character body becomes its first 400
        // characters followed by the ellipsis.
        return trimmed.Length > 400 ? trimmed[..400] + "..." : trimmed;
    }

    /// <summary>
    /// Returns the root "code" string. Blank input, unparseable JSON, a non-object root, a missing
    /// property or a non-string value all give empty.
    /// </summary>
    private static string TryReadReasonCode(string responseBody)
    {
        if (string.IsNullOrWhiteSpace(responseBody))
        {
            return string.Empty;
        }

        try
        {
            using var doc = JsonDocument.Parse(responseBody);
            return doc.RootElement.TryGetProperty("code", out var code)
                ? code.GetString() ?? string.Empty
                : string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    private static string ExtractDeviceToken(string payload)
    {
        // A blank body, unparseable JSON, a missing property, a JSON null or a non-string value
        // all produce a new GUID in "N" form: 32 hex digits with no hyphens.
        if (string.IsNullOrWhiteSpace(payload))
        {
            return Guid.NewGuid().ToString("N");
        }

        try
        {
            using var doc = JsonDocument.Parse(payload);
            if (doc.RootElement.TryGetProperty("deviceToken", out var tokenValue))
            {
                return tokenValue.GetString() ?? Guid.NewGuid().ToString("N");
            }
        }
        catch
        {
            // Keep fallback token for local-first onboarding.
        }

        return Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Shows the manage-devices help when a session exists for an account but this device is not yet registered.
    /// </summary>
    private void ApplyDeviceLimitHelpState(OnboardingState state)
    {
        // No help is shown without a session or once onboarding has completed.
        if (string.IsNullOrWhiteSpace(state.AuthToken) || state.Completed)
        {
            return;
        }

        // An account not yet on the server gets no help unless the user has signed in before. In
        // practice, a returning signed-in user whose device is not completed sees the link and, if
        // no status was set, the limit message.
        if (!state.AccountRegisteredOnServer && string.IsNullOrWhiteSpace(state.LastLoginMethod))
        {
            return;
        }

        ShowManageDevicesLink = true;
        if (string.IsNullOrWhiteSpace(StatusMessage))
        {
            StatusMessage = AppResources.DeviceRegistration_Error_LimitReached;
        }
    }

    private static async Task RefreshWorkstationActivationStateAsync()
    {
        // Resolved from the app-wide service provider; if it is not available, the refresh is
        // skipped without an error.
        var mainWindow = App.Services?.GetService<MainWindowViewModel>();
        if (mainWindow != null)
        {
            await mainWindow.RefreshWorkstationActivationStateAsync();
        }
    }
}
