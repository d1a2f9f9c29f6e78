/*
 * Runs the forgot-passcode screen, where a user gets back in by receiving a one-time code on a
 * phone and then verifying it. The constructor starts in phone-first mode and restores the saved
 * phone, which leads to an account lookup. That lookup may fill Username and StoreId directly or
 * offer an account picker. SendOtpAsync checks the form and asks for the code. VerifyOtpAsync
 * trades the code for a token and hands it to CompleteLoginAsync, which updates and saves the
 * onboarding state, registers the device and chooses the next screen. The flags
 * UsePhoneAccountLookup, ShowAccountPicker and IsOtpSent are shared by every step, and the Show*
 * visibility properties are computed from them.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Models.Onboarding;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Localization;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Subscription;
using zendeDex.Services.Ui;

namespace zendeDex.ViewModels.Onboarding;

public sealed class ForgotPasscodeViewModel : ViewModelBase
{
    private readonly INavigationService _navigation;
    private readonly IOnboardingApiService _onboardingApiService;
    private readonly OnboardingStateService _onboardingStateService;
    private readonly DeviceIdentityService _deviceIdentityService;
    private readonly ILocalizationService _localizationService;
    private readonly Localizer _localizer;

    public ForgotPasscodeViewModel(
        INavigationService navigation,
        IOnboardingApiService onboardingApiService,
        OnboardingStateService onboardingStateService,
        DeviceIdentityService deviceIdentityService,
        ILocalizationService localizationService,
        Localizer localizer)
    {
        _navigation = navigation;
        _onboardingApiService = onboardingApiService;
        _onboardingStateService = onboardingStateService;
        _deviceIdentityService = deviceIdentityService;
        _localizationService = localizationService;
        _localizer = localizer;
        // Every time the UI culture changes, the handler raises change notifications for all the
        // localized label properties so bindings read them again.
        _localizationService.UiCultureChanged += OnUiCultureChanged;

        SendOtpCommand = new AsyncRelayCommand(SendOtpAsync);
        VerifyOtpCommand = new AsyncRelayCommand(VerifyOtpAsync);
        BackToLoginCommand = new RelayCommand(() => _navigation.NavigateTo<LoginViewModel>());
        UsePhoneAccountLookupCommand = new RelayCommand(EnablePhoneAccountLookup);
        EnterAccountManuallyCommand = new RelayCommand(DisablePhoneAccountLookup);

        StoreOptions = new ObservableCollection<PosLoginStoreOption>();
        // This runs before any phone is loaded, so no lookup starts here. It also clears StoreId,
        // which means the "HQ" initializer is replaced with an empty string during construction.
        BeginPhoneFirstOtpFlow();
        // The task is started but not awaited, so the constructor returns before the saved phone
        // is applied and looked up.
        LoadIdentityAsync();
    }

    private string _username = string.Empty;
    public string Username
    {
        get => _username;
        set => SetProperty(ref _username, value);
    }

    private string _storeId = "HQ";
    public string StoreId
    {
        get => _storeId;
        set => SetProperty(ref _storeId, value);
    }

    private string _phone = string.Empty;
    public string Phone
    {
        get => _phone;
        set
        {
            // SetProperty returns false when the value is unchanged, so assigning the same phone
            // again does not start a new lookup.
            if (!SetProperty(ref _phone, value))
                return;

            // A lookup starts only in phone-first mode, before a code is sent, and not while
            // LoadIdentityAsync is restoring the phone. The task is discarded, so each change
            // starts its own lookup, and each one applies its result whenever it finishes.
            if (!_suppressPhoneLookup && UsePhoneAccountLookup && !IsOtpSent)
                _ = LookupAccountsForPhoneAsync();
        }
    }

    private string _otpCode = string.Empty;
    public string OtpCode
    {
        get => _otpCode;
        set => SetProperty(ref _otpCode, value);
    }

    private string _statusMessage = string.Empty;
    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    private bool _isOtpSent;
    public bool IsOtpSent
    {
        get => _isOtpSent;
        private set
        {
            if (!SetProperty(ref _isOtpSent, value))
                return;

            // Both links depend on IsOtpSent, so they must be re-notified whenever it flips.
            OnPropertyChanged(nameof(ShowForgotUsernameStoreLink));
            OnPropertyChanged(nameof(ShowEnterAccountManuallyLink));
        }
    }

    private bool _usePhoneAccountLookup = true;
    public bool UsePhoneAccountLookup
    {
        get => _usePhoneAccountLookup;
        private set
        {
            if (!SetProperty(ref _usePhoneAccountLookup, value))
                return;

            // All three derived visibility properties read this flag, so each one is re-notified.
            OnPropertyChanged(nameof(ShowManualAccountFields));
            OnPropertyChanged(nameof(ShowForgotUsernameStoreLink));
            OnPropertyChanged(nameof(ShowEnterAccountManuallyLink));
        }
    }

    private bool _showAccountPicker;
    public bool ShowAccountPicker
    {
        get => _showAccountPicker;
        private set
        {
            if (!SetProperty(ref _showAccountPicker, value))
                return;

            OnPropertyChanged(nameof(ShowManualAccountFields));
            OnPropertyChanged(nameof(ShowForgotUsernameStoreLink));
            OnPropertyChanged(nameof(ShowEnterAccountManuallyLink));
        }
    }

    /// <summary>
    /// For example, after DisablePhoneAccountLookup both flags are false, so this is true and the
    /// typed username and store fields appear.
    /// </summary>
    public bool ShowManualAccountFields => !UsePhoneAccountLookup && !ShowAccountPicker;

    public bool ShowForgotUsernameStoreLink => !UsePhoneAccountLookup && !ShowAccountPicker && !IsOtpSent;

    /// <summary>
    /// For example, with lookup on and no code sent this is true. Once IsOtpSent becomes true the
    /// link is hidden in every mode.
    /// </summary>
    public bool ShowEnterAccountManuallyLink => (UsePhoneAccountLookup || ShowAccountPicker) && !IsOtpSent;

    public ObservableCollection<PosLoginStoreOption> StoreOptions { get; }

    /// <summary>
    /// This is set only inside LoadIdentityAsync so the Phone setter does not start a lookup of its
    /// own while the saved phone is restored.
    /// </summary>
    private bool _suppressPhoneLookup;

    private PosLoginStoreOption? _selectedStoreOption;
    public PosLoginStoreOption? SelectedStoreOption
    {
        get => _selectedStoreOption;
        set
        {
            if (!SetProperty(ref _selectedStoreOption, value))
                return;

            // Clearing the selection keeps whatever StoreId and Username are already in the
            // fields.
            if (value is null)
                return;

            // Choosing an account copies its store and username into the fields that SendOtpAsync
            // and VerifyOtpAsync send.
            StoreId = value.StoreId;
            Username = value.Username;
        }
    }

    public ICommand SendOtpCommand { get; }
    public ICommand VerifyOtpCommand { get; }
    public ICommand BackToLoginCommand { get; }
    public ICommand UsePhoneAccountLookupCommand { get; }
    public ICommand EnterAccountManuallyCommand { get; }

    public string Title => L("Login_ForgotPasscode");
    public string Subtitle => L("Login_ForgotPasscodeHint");

    public string RecoveryTitle => L("Login_ModeOtp");
    public string RecoveryHint => L("Login_OtpModeNoPasscodeNote");
    public string UsernameLabel => L("Login_Username");
    public string StoreIdLabel => L("Login_StoreId");
    public string PhoneLabel => L("Login_Phone");
    public string OtpCodeLabel => L("Login_OtpCode");
    public string OtpCodeHint => L("Login_OtpCodeHint");
    public string ForgotUsernameStoreIdText => L("Login_ForgotUsernameStoreId");
    public string AccountPickerLabel => L("Login_AccountPickerLabel");
    public string EnterAccountManuallyText => L("Login_EnterAccountManually");
    public string SendOtpText => L("Login_SendOtp");
    public string VerifyOtpText => L("Login_VerifyOtpSignIn");
    public string BackToSignInText => L("Login_BackToSignIn");

    private async Task LoadIdentityAsync()
    {
        // ConfigureAwait(true) resumes on the captured context, so the property changes below
        // notify on the same thread as the UI.
        var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
        _suppressPhoneLookup = true;
        try
        {
            if (!string.IsNullOrWhiteSpace(state.AccountPhone))
                Phone = state.AccountPhone;
        }
        finally
        {
            // The finally block clears the flag even if the Phone setter throws, so later typing
            // still triggers lookups.
            _suppressPhoneLookup = false;
        }

        // Exactly one awaited lookup runs for the restored phone, in place of the one the setter
        // would have started.
        if (!string.IsNullOrWhiteSpace(Phone))
            await LookupAccountsForPhoneAsync().ConfigureAwait(true);
    }

    private async Task SendOtpAsync()
    {
        // A phone is required in every mode, because both the lookup and the code request are
        // keyed by it.
        if (string.IsNullOrWhiteSpace(Phone))
        {
            StatusMessage = L("Login_Status_PhoneRequired");
            return;
        }

        // PosLoginOtpFlow decides from the fields and the mode whether the account must be found
        // by phone. When it need not be, both manual fields must be filled.
        var needsLookup = PosLoginOtpFlow.NeedsAccountLookup(Username, StoreId, UsePhoneAccountLookup);

        if (!needsLookup)
        {
            if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(StoreId))
            {
                StatusMessage = L("Login_Status_OtpRequiredFields");
                return;
            }
        }

        if (!needsLookup)
        {
            // The manual entries must agree with the stored identity, ignoring case and
            // surrounding spaces. For example, a stored "Cashier1 " matches a typed "cashier1". A
            // blank stored value skips its check.
            var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
            if (!string.IsNullOrWhiteSpace(state.AccountFullName)
                && !string.Equals(state.AccountFullName.Trim(), Username.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                StatusMessage = L("Login_Status_UsernameMismatch");
                return;
            }

            if (!string.IsNullOrWhiteSpace(state.StoreId)
                && !string.Equals(state.StoreId.Trim(), StoreId.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                StatusMessage = L("Login_Status_StoreMismatch");
                return;
            }
        }

        try
        {
            // The current selection, picker visibility and mode are passed along so the flow can
            // work out which account to send the code for.
            var result = await PosLoginOtpFlow.SendOtpAsync(
                _onboardingApiService,
                Phone,
                Username,
                StoreId,
                SelectedStoreOption,
                ShowAccountPicker,
                UsePhoneAccountLookup).ConfigureAwait(true);

            // Error codes from the flow are turned into localized text by MapSendOtpError. Unknown
            // codes are shown as they are.
            if (!string.IsNullOrWhiteSpace(result.ErrorMessage))
            {
                StatusMessage = MapSendOtpError(result.ErrorMessage);
                return;
            }

            // When the phone matches several accounts, the picker is filled and the form stays in
            // the not-sent state. The user picks an account and sends again.
            if (result.RequiresAccountSelection)
            {
                ApplyLookupResult(result.StoreOptions);
                IsOtpSent = false;
                StatusMessage = L("Login_Status_SelectAccount");
                return;
            }

            // Resolved values overwrite the fields only when they are not blank.
            if (!string.IsNullOrWhiteSpace(result.ResolvedStoreId))
                StoreId = result.ResolvedStoreId;
            if (!string.IsNullOrWhiteSpace(result.ResolvedUsername))
                Username = result.ResolvedUsername;

            ShowAccountPicker = false;
            StoreOptions.Clear();
            // Because of the null guard in the setter, clearing the selection here leaves the
            // resolved StoreId and Username in place.
            SelectedStoreOption = null;
            // VerifyOtpAsync refuses to run until this flag is true.
            IsOtpSent = result.OtpSent;
            StatusMessage = L("Login_Status_OtpSent");
        }
        catch (OnboardingApiException ex)
        {
            // The catches run from most specific to least: API failures are mapped by HTTP status,
            // network failures get the no-network text, and anything else is shown with its
            // exception message.
            StatusMessage = MapOtpRequestError(ex, _localizer);
        }
        catch (HttpRequestException)
        {
            StatusMessage = L("Login_Error_NoNetwork");
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(L("Login_Status_OtpRequestFailedFormat"), ex.Message);
        }
    }

    private async Task VerifyOtpAsync()
    {
        // A code must have been requested first, because verification relies on the StoreId and
        // Username that were settled while sending.
        if (!IsOtpSent)
        {
            StatusMessage = L("Login_Status_RequestOtpFirst");
            return;
        }

        if (string.IsNullOrWhiteSpace(OtpCode))
        {
            StatusMessage = L("Login_Status_EnterOtpCode");
            return;
        }

        try
        {
            // All fields are trimmed, and a blank username is sent as null rather than as an empty
            // string.
            var responsePayload = await _onboardingApiService.VerifyPosLoginOtpAsync(new PosLoginOtpVerifyRequest
            {
                StoreId = StoreId.Trim(),
                PhoneNumber = Phone.Trim(),
                Otp = OtpCode.Trim(),
                Username = string.IsNullOrWhiteSpace(Username) ? null : Username.Trim()
            }).ConfigureAwait(true);

            // If the token is missing, an InvalidOperationException is raised. The general catch
            // below turns it into the verification-failed message.
            var token = ExtractVerificationToken(responsePayload);
            if (string.IsNullOrWhiteSpace(token))
                throw new InvalidOperationException(L("Login_Status_LoginTokenMissing"));

            // When the form had no username, this fills it from the token before
            // CompleteLoginAsync writes it into the state.
            EnsureUsernameFromToken(token);
            await CompleteLoginAsync(token);
        }
        catch (OnboardingApiException ex)
        {
            StatusMessage = MapOtpVerifyError(ex, _localizer);
        }
        catch (HttpRequestException)
        {
            StatusMessage = L("Login_Error_NoNetwork");
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(L("Login_Status_OtpVerificationFailedFormat"), ex.Message);
        }
    }

    private void EnablePhoneAccountLookup()
    {
        // Passing showStatus makes the reset prompt for a phone rather than look one up at once,
        // even if a phone is already entered.
        BeginPhoneFirstOtpFlow(showStatus: true);
    }

    private void DisablePhoneAccountLookup()
    {
        // Switching to manual entry drops the picker and any pending code, but keeps Username,
        // StoreId and Phone as typed.
        UsePhoneAccountLookup = false;
        ShowAccountPicker = false;
        StoreOptions.Clear();
        SelectedStoreOption = null;
        IsOtpSent = false;
        OtpCode = string.Empty;
        StatusMessage = string.Empty;
    }

    private void BeginPhoneFirstOtpFlow(bool showStatus = false)
    {
        // Resetting to phone-first clears the account fields but keeps Phone, so a lookup can
        // restore them.
        UsePhoneAccountLookup = true;
        ShowAccountPicker = false;
        StoreOptions.Clear();
        SelectedStoreOption = null;
        Username = string.Empty;
        StoreId = string.Empty;
        IsOtpSent = false;
        OtpCode = string.Empty;

        if (showStatus)
        {
            StatusMessage = L("Login_Status_EnterPhoneForLookup");
            return;
        }

        // In a silent reset, such as the one the constructor does, a lookup starts at once when a
        // phone is already present.
        if (!string.IsNullOrWhiteSpace(Phone))
            _ = LookupAccountsForPhoneAsync();
    }

    private async Task LookupAccountsForPhoneAsync()
    {
        if (string.IsNullOrWhiteSpace(Phone))
            return;

        // Any exception from the lookup is swallowed, which leaves the form and the status message
        // as they were.
        try
        {
            var lookup = await PosLoginOtpFlow.LookupAccountsAsync(_onboardingApiService, Phone).ConfigureAwait(true);
            if (!string.IsNullOrWhiteSpace(lookup.ErrorCode))
            {
                // A lookup error code goes through the same mapping as send errors.
                StatusMessage = MapSendOtpError(lookup.ErrorCode);
                return;
            }

            UsePhoneAccountLookup = true;
            ApplyLookupResult(
                lookup.Options,
                lookup.ResolvedStoreId,
                lookup.ResolvedUsername);

            // Both of these required actions show MapSendOtpError("billing_required"). Since that
            // code has no arm there, the fallback returns the code text itself.
            if (lookup.RequiredAction is "open_billing" or "contact_support")
                StatusMessage = MapSendOtpError("billing_required");
            else
                StatusMessage = string.Empty;
        }
        catch
        {
        }
    }

    private void ApplyLookupResult(
        System.Collections.Generic.IReadOnlyList<PosLoginStoreOption> options,
        string? resolvedStoreId = null,
        string? resolvedUsername = null)
    {
        PosLoginStoreOption? selected;
        string? suggestedStore;
        string? suggestedUsername;
        bool showPicker;

        // PosLoginOtpFlow fills StoreOptions from the options and reports the chosen entry, the
        // suggested store and username, and whether the picker should show.
        PosLoginOtpFlow.ApplyAccountOptions(
            StoreOptions,
            options,
            out selected,
            out suggestedStore,
            out suggestedUsername,
            out showPicker);

        ShowAccountPicker = showPicker;
        UsePhoneAccountLookup = true;
        // Setting the selection can copy that option's store and username into the fields before
        // the values below are applied.
        SelectedStoreOption = selected;

        // Explicit resolved values win over suggestions. For example, if resolvedStoreId is null
        // and suggestedStore is "S2", StoreId becomes "S2"; if resolvedStoreId is "S1", it becomes
        // "S1". If the winning value is blank, the field is left alone.
        if (!string.IsNullOrWhiteSpace(resolvedStoreId ?? suggestedStore))
            StoreId = resolvedStoreId ?? suggestedStore!;
        if (!string.IsNullOrWhiteSpace(resolvedUsername ?? suggestedUsername))
            Username = resolvedUsername ?? suggestedUsername!;
    }

    private void EnsureUsernameFromToken(string token)
    {
        // A username the user typed or picked is never replaced by the one in the token.
        if (!string.IsNullOrWhiteSpace(Username))
            return;

        // If the token cannot be read, Username stays blank.
        if (PosJwtExpiryHelper.TryReadUsername(token, out var username))
            Username = username!;
    }

    /// <summary>
    /// Known codes map to localized text. Any other code, including one with no case here, is
    /// returned unchanged.
    /// </summary>
    private string MapSendOtpError(string? code) => code switch
    {
        "phone_required" => L("Login_Status_PhoneRequired"),
        "select_account" => L("Login_Status_SelectAccount"),
        "required_fields" => L("Login_Status_OtpRequiredFields"),
        "server_error" => L("Login_Error_OtpServerError"),
        _ => code!
    };

    private async Task CompleteLoginAsync(string token)
    {
        // The saved state is reloaded so that only the fields below change and everything else in
        // it is kept.
        var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
        state.AuthToken = token;
        state.AccountFullName = Username.Trim();
        state.StoreId = StoreId.Trim();
        // The email is built from the trimmed username plus a fixed local domain. For example,
        // "cashier1" becomes "cashier1@" followed by that domain.
        state.AccountEmail = $"{Username.Trim()}@brametia.local";
        if (!string.IsNullOrWhiteSpace(Phone))
            state.AccountPhone = Phone.Trim();
        state.LastLoginMethod = "otp";
        state.SuggestPasscodeReset = true;
        state.LastLoginAtUtc = DateTime.UtcNow;

        // The order matters. A device identity must exist before registration, which returns
        // RequiresManualStep when DeviceId is blank. The subscription sync needs the StoreId and
        // AuthToken set above. Saving comes after registration so the device token and flags are
        // stored, and the feature gate is refreshed only after the save.
        await EnsureWorkstationDeviceIdentityAsync(state).ConfigureAwait(true);
        await SyncSubscriptionFromServerAsync(state).ConfigureAwait(true);
        var registerOutcome = await TryEnsureDeviceRegisteredAsync(state).ConfigureAwait(true);
        await _onboardingStateService.SaveAsync(state).ConfigureAwait(true);
        await App.FeatureGate.RefreshWorkspaceAccessAsync().ConfigureAwait(true);
        try
        {
            // If the heartbeat fails to start, the error is ignored so navigation below still
            // happens.
            App.DeviceHeartbeat?.Start();
        }
        catch
        {
        }

        // DeviceLimitReached shows the limit message and opens device registration.
        // RequiresManualStep opens device registration without a message. Registered opens the
        // company list.
        switch (registerOutcome)
        {
            case DeviceRegistrationOutcome.DeviceLimitReached:
                StatusMessage = AppResources.DeviceRegistration_Error_LimitReached;
                _navigation.NavigateTo<DeviceRegistrationViewModel>();
                break;
            case DeviceRegistrationOutcome.RequiresManualStep:
                _navigation.NavigateTo<DeviceRegistrationViewModel>();
                break;
            default:
                _navigation.NavigateTo<CompanyListViewModel>();
                break;
        }
    }

    private async Task<bool> SyncSubscriptionFromServerAsync(OnboardingState state)
    {
        // Without a store or token there is nothing to query, so the call is skipped.
        if (string.IsNullOrWhiteSpace(state.StoreId) || string.IsNullOrWhiteSpace(state.AuthToken))
            return false;

        try
        {
            var statusJson = await _onboardingApiService.GetSubscriptionStatusAsync(
                state.StoreId,
                state.AuthToken,
                "payroll").ConfigureAwait(true);
            // The mapper writes the subscription payload into the state. Any exception, including
            // one from the API call, yields false.
            return SubscriptionPayloadMapper.Apply(state, statusJson);
        }
        catch
        {
            return false;
        }
    }

    private async Task EnsureWorkstationDeviceIdentityAsync(OnboardingState state)
    {
        // An existing identity is kept, and only a missing machine name is filled in from the
        // environment.
        if (!string.IsNullOrWhiteSpace(state.DeviceId))
        {
            if (string.IsNullOrWhiteSpace(state.MachineName))
                state.MachineName = Environment.MachineName;
            return;
        }

        // The stored store id is used first, and the trimmed form value is the fallback.
        var storeId = string.IsNullOrWhiteSpace(state.StoreId) ? StoreId.Trim() : state.StoreId.Trim();
        var request = _deviceIdentityService.CreateDeviceRegistration(storeId, state.StationType);
        state.DeviceId = request.DeviceId;
        state.MachineName = request.MachineName;
        state.OsVersion = request.OsVersion;
        state.HardwareHash = request.HardwareHash;
    }

    private async Task<DeviceRegistrationOutcome> TryEnsureDeviceRegisteredAsync(OnboardingState state)
    {
        // Registration needs both the auth token and a device id. Without either, the user must
        // finish it by hand.
        if (string.IsNullOrWhiteSpace(state.AuthToken) || string.IsNullOrWhiteSpace(state.DeviceId))
            return DeviceRegistrationOutcome.RequiresManualStep;

        var request = new DeviceRegistrationRequest
        {
            DeviceId = state.DeviceId,
            MachineName = state.MachineName,
            OsVersion = state.OsVersion,
            HardwareHash = state.HardwareHash,
            StoreId = state.StoreId,
            StationType = state.StationType
        };

        try
        {
            var registerPayload = await _onboardingApiService.RegisterDeviceAsync(
                request,
                state.AuthToken).ConfigureAwait(true);

            // ExtractDeviceToken never returns blank, so a registered state always has a device
            // token.
            state.DeviceToken = ExtractDeviceToken(registerPayload);
            state.AccountRegisteredOnServer = true;
            state.Completed = true;
            return DeviceRegistrationOutcome.Registered;
        }
        catch (OnboardingApiException ex) when ((int)ex.StatusCode == 403 &&
                                                string.Equals(TryReadReasonCode(ex.ResponseBody), "device_limit_reached", StringComparison.OrdinalIgnoreCase))
        {
            // A 403 whose body has code "device_limit_reached" still marks the account as
            // registered on the server, but Completed stays as it was.
            state.AccountRegisteredOnServer = true;
            return DeviceRegistrationOutcome.DeviceLimitReached;
        }
        catch (HttpRequestException)
        {
            // When offline, an earlier completed registration with a stored device token counts as
            // registered.
            if (state.Completed && !string.IsNullOrWhiteSpace(state.DeviceToken))
                return DeviceRegistrationOutcome.Registered;

            return DeviceRegistrationOutcome.RequiresManualStep;
        }
        catch
        {
            // Any other failure sends the user to the manual registration step.
            return DeviceRegistrationOutcome.RequiresManualStep;
        }
    }

    /// <summary>
    /// For example, 429 maps to rate limited, and 502, 503 or 504 map to delivery unavailable.
    /// Every other status, 401 included, gets the generic server error.
    /// </summary>
    internal static string MapOtpRequestError(OnboardingApiException ex, Localizer localizer)
    {
        return ex.StatusCode switch
        {
            HttpStatusCode.BadRequest => localizer["Login_Error_OtpInvalidInput"],
            HttpStatusCode.NotFound => localizer["Login_Error_OtpAccountNotFound"],
            HttpStatusCode.TooManyRequests => localizer["Login_Error_OtpRateLimited"],
            HttpStatusCode.BadGateway or HttpStatusCode.ServiceUnavailable or HttpStatusCode.GatewayTimeout
                => localizer["Login_Error_OtpDeliveryUnavailable"],
            _ => localizer["Login_Error_OtpServerError"]
        };
    }

    /// <summary>
    /// Verification treats 400 as a wrong code, 429 as rate limited, and everything else as a
    /// server error.
    /// </summary>
    internal static string MapOtpVerifyError(OnboardingApiException ex, Localizer localizer)
    {
        return ex.StatusCode switch
        {
            HttpStatusCode.BadRequest => localizer["Login_Error_OtpInvalidCode"],
            HttpStatusCode.TooManyRequests => localizer["Login_Error_OtpRateLimited"],
            _ => localizer["Login_Error_OtpServerError"]
        };
    }

    /// <summary>
    /// Property names are tried in order: verificationToken, then token, then accessToken. For
    /// example, {"token":"a","accessToken":"b"} yields "a". Invalid JSON, a root that is not an
    /// object, or a value that is not a string is caught and yields an empty string.
    /// </summary>
    internal static string ExtractVerificationToken(string payload)
    {
        if (string.IsNullOrWhiteSpace(payload))
            return string.Empty;

        try
        {
            using var document = JsonDocument.Parse(payload);
            var root = document.RootElement;
            if (root.TryGetProperty("verificationToken", out var tokenElement))
                return tokenElement.GetString() ?? string.Empty;
            if (root.TryGetProperty("token", out var altToken))
                return altToken.GetString() ?? string.Empty;
            if (root.TryGetProperty("accessToken", out var accessToken))
                return accessToken.GetString() ?? string.Empty;
        }
        catch
        {
        }

        return string.Empty;
    }

    /// <summary>
    /// Reads the string "code" from a JSON error body. A blank body, invalid JSON or a missing or
    /// non-string code yields an empty string.
    /// </summary>
    private static string TryReadReasonCode(string responseBody)
    {
        if (string.IsNullOrWhiteSpace(responseBody))
            return string.Empty;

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

    /// <summary>
    /// The result is never blank. A blank or invalid payload, a missing deviceToken or a null value
    /// all fall back to a new GUID as 32 hex digits in "N" format.
    /// </summary>
    private static string ExtractDeviceToken(string payload)
    {
        if (string.IsNullOrWhiteSpace(payload))
            return Guid.NewGuid().ToString("N");

        try
        {
            using var document = JsonDocument.Parse(payload);
            if (document.RootElement.TryGetProperty("deviceToken", out var tokenElement))
                return tokenElement.GetString() ?? Guid.NewGuid().ToString("N");
        }
        catch
        {
        }

        return Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Every label and status text is looked up through the localizer at the moment it is read, so
    /// a culture change takes effect on the next read.
    /// </summary>
    private string L(string key) => _localizer[key];

    private void OnUiCultureChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Subtitle));
        OnPropertyChanged(nameof(RecoveryTitle));
        OnPropertyChanged(nameof(RecoveryHint));
        OnPropertyChanged(nameof(UsernameLabel));
        OnPropertyChanged(nameof(StoreIdLabel));
        OnPropertyChanged(nameof(PhoneLabel));
        OnPropertyChanged(nameof(OtpCodeLabel));
        OnPropertyChanged(nameof(OtpCodeHint));
        OnPropertyChanged(nameof(ForgotUsernameStoreIdText));
        OnPropertyChanged(nameof(AccountPickerLabel));
        OnPropertyChanged(nameof(EnterAccountManuallyText));
        OnPropertyChanged(nameof(SendOtpText));
        OnPropertyChanged(nameof(VerifyOtpText));
        OnPropertyChanged(nameof(BackToSignInText));
    }

    /// <summary>
    /// These are the results of TryEnsureDeviceRegisteredAsync, and CompleteLoginAsync uses them to
    /// choose the next screen.
    /// </summary>
    private enum DeviceRegistrationOutcome
    {
        Registered,
        DeviceLimitReached,
        RequiresManualStep
    }
}
