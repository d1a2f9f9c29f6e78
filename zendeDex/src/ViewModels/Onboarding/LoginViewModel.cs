using System.Collections.ObjectModel;
using System.Net;
using System.Text.Json;
using System.Windows.Input;
using zendeDex.Models.Onboarding;
using zendeDex.Resources.Strings;
using zendeDex.Services.Localization;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Subscription;
using zendeDex.Services.Ui;
using zendeDex.ViewModels.Landing;

namespace zendeDex.ViewModels.Onboarding;

/// <summary>
/// Sign-in for a known account: username, store ID and passcode (online, or offline against the
/// cached passcode hash), or a one-time code sent to the account phone. A successful sign-in saves
/// the session, registers this device and opens the company list.
/// </summary>
public sealed class LoginViewModel : ViewModelBase
{
    private readonly INavigationService _navigation;
    private readonly IOnboardingApiService _onboardingApiService;
    private readonly OnboardingStateService _onboardingStateService;
    private readonly DeviceIdentityService _deviceIdentityService;
    private readonly Localizer _localizer;

    private string _username = string.Empty;
    private string _storeId = string.Empty;
    private string _passcode = string.Empty;
    private string _phone = string.Empty;
    private string _otpCode = string.Empty;
    private string _statusMessage = string.Empty;
    private bool _isOtpMode;
    private bool _isOtpSent;
    private bool _usePhoneAccountLookup;
    private bool _showAccountPicker;
    private PosLoginStoreOption? _selectedStoreOption;

    public LoginViewModel(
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
        _localizer = localizer;
        // Every label is read from the current culture, so one change notification for all
        // properties refreshes the page after a language change.
        localizationService.UiCultureChanged += (_, _) => OnPropertyChanged(string.Empty);

        SelectPasscodeModeCommand = new RelayCommand(() => SetOtpMode(false));
        SelectOtpModeCommand = new RelayCommand(() => SetOtpMode(true));
        PasscodeLoginCommand = new AsyncRelayCommand(PasscodeLoginAsync);
        ForgotPasscodeCommand = new RelayCommand(() => _navigation.NavigateTo<ForgotPasscodeViewModel>());
        UsePhoneAccountLookupCommand = new RelayCommand(() => SetPhoneAccountLookup(true));
        EnterAccountManuallyCommand = new RelayCommand(() => SetPhoneAccountLookup(false));
        SendOtpCommand = new AsyncRelayCommand(SendOtpAsync);
        LoginCommand = new AsyncRelayCommand(VerifyOtpAsync);
        OpenRegisterCommand = new RelayCommand(() => _navigation.NavigateTo<LandingPageViewModel>());

        StoreOptions = new ObservableCollection<PosLoginStoreOption>();
        // This call is not awaited. The constructor returns at once, and the saved values replace
        // whatever was typed before the load finishes.
        _ = LoadIdentityAsync();
    }

    public ICommand SelectPasscodeModeCommand { get; }
    public ICommand SelectOtpModeCommand { get; }
    public ICommand PasscodeLoginCommand { get; }
    public ICommand ForgotPasscodeCommand { get; }
    public ICommand UsePhoneAccountLookupCommand { get; }
    public ICommand EnterAccountManuallyCommand { get; }
    public ICommand SendOtpCommand { get; }
    public ICommand LoginCommand { get; }
    public ICommand OpenRegisterCommand { get; }

    public ObservableCollection<PosLoginStoreOption> StoreOptions { get; }

    public string Username
    {
        get => _username;
        set => SetProperty(ref _username, value);
    }

    public string StoreId
    {
        get => _storeId;
        set => SetProperty(ref _storeId, value);
    }

    public string Passcode
    {
        get => _passcode;
        set => SetProperty(ref _passcode, value);
    }

    public string Phone
    {
        get => _phone;
        set => SetProperty(ref _phone, value);
    }

    public string OtpCode
    {
        get => _otpCode;
        set => SetProperty(ref _otpCode, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public bool IsOtpMode
    {
        get => _isOtpMode;
        private set
        {
            // Dependent properties are raised only when the value actually changes.
            if (!SetProperty(ref _isOtpMode, value))
                return;

            OnPropertyChanged(nameof(IsPasscodeMode));
            OnPropertyChanged(nameof(ShowUsernameStoreFields));
        }
    }

    public bool IsPasscodeMode => !IsOtpMode;

    public bool IsOtpSent
    {
        get => _isOtpSent;
        private set
        {
            if (!SetProperty(ref _isOtpSent, value))
                return;

            OnPropertyChanged(nameof(ShowForgotUsernameStoreLink));
            OnPropertyChanged(nameof(ShowEnterAccountManuallyLink));
        }
    }

    public bool UsePhoneAccountLookup
    {
        get => _usePhoneAccountLookup;
        private set
        {
            if (!SetProperty(ref _usePhoneAccountLookup, value))
                return;

            OnPropertyChanged(nameof(ShowUsernameStoreFields));
            OnPropertyChanged(nameof(ShowForgotUsernameStoreLink));
            OnPropertyChanged(nameof(ShowEnterAccountManuallyLink));
        }
    }

    public bool ShowAccountPicker
    {
        get => _showAccountPicker;
        private set
        {
            if (!SetProperty(ref _showAccountPicker, value))
                return;

            OnPropertyChanged(nameof(ShowUsernameStoreFields));
            OnPropertyChanged(nameof(ShowForgotUsernameStoreLink));
            OnPropertyChanged(nameof(ShowEnterAccountManuallyLink));
        }
    }

    /// <summary>
    /// The passcode sign-in always needs username and store; the code sign-in only when the account
    /// is typed in rather than looked up from the phone number.
    /// </summary>
    public bool ShowUsernameStoreFields => IsPasscodeMode || (!UsePhoneAccountLookup && !ShowAccountPicker);

    public bool ShowForgotUsernameStoreLink => !UsePhoneAccountLookup && !ShowAccountPicker && !IsOtpSent;

    /// <summary>
    /// Before a code is sent exactly one of these two links is visible; after it is sent, neither
    /// is.
    /// </summary>
    public bool ShowEnterAccountManuallyLink => (UsePhoneAccountLookup || ShowAccountPicker) && !IsOtpSent;

    public PosLoginStoreOption? SelectedStoreOption
    {
        get => _selectedStoreOption;
        set
        {
            // Only a real selection copies its store and username into the fields. Clearing the
            // selection to null leaves the fields as they are.
            if (!SetProperty(ref _selectedStoreOption, value) || value is null)
                return;

            StoreId = value.StoreId;
            Username = value.Username;
        }
    }

    public string SecureTitle => L("Login_SecureTitle");
    public string SecureSubtitle => L("Login_SecureSubtitle");
    public string SignInTitle => L("Login_SignInTitle");
    public string SignInSubtitle => L("Login_SignInSubtitle");
    public string ModeTitle => L("Login_ModeTitle");
    public string ModePasscode => L("Login_ModePasscode");
    public string ModeOtp => L("Login_ModeOtp");
    public string UsernameLabel => L("Login_Username");
    public string StoreIdLabel => L("Login_StoreId");
    public string PhoneLabel => L("Login_Phone");
    public string PasscodeModeHint => L("Login_ModePasscodeHint");
    public string PasscodeLabel => L("Login_Passcode");
    public string SignInWithPasscodeText => L("Login_SignInWithPasscode");
    public string ForgotPasscodeText => L("Login_ForgotPasscode");
    public string OtpModeHint => L("Login_ModeOtpHint");
    public string OtpModeNoPasscodeNote => L("Login_OtpModeNoPasscodeNote");
    public string ForgotUsernameStoreIdText => L("Login_ForgotUsernameStoreId");
    public string EnterAccountManuallyText => L("Login_EnterAccountManually");
    public string AccountPickerLabel => L("Login_AccountPickerLabel");
    public string OtpCodeHint => L("Login_OtpCodeHint");
    public string OtpCodeLabel => L("Login_OtpCode");
    public string SendOtpText => L("Login_SendOtp");
    public string VerifyOtpSignInText => L("Login_VerifyOtpSignIn");
    public string BackToLandingText => L("Login_BackToLanding");

    /// <summary>The saved account fills the fields, so a known user only types the passcode.</summary>
    private async Task LoadIdentityAsync()
    {
        var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
        // Null saved values become empty strings, so the fields and the blank checks never see
        // null.
        Username = state.AccountFullName?.Trim() ?? string.Empty;
        StoreId = state.StoreId?.Trim() ?? string.Empty;
        Phone = state.AccountPhone?.Trim() ?? string.Empty;
    }

    private void SetOtpMode(bool otp)
    {
        IsOtpMode = otp;
        // Switching modes drops any sent code, so a code sent earlier cannot be verified after
        // switching back.
        IsOtpSent = false;
        OtpCode = string.Empty;
        StatusMessage = string.Empty;
    }

    private void SetPhoneAccountLookup(bool enabled)
    {
        UsePhoneAccountLookup = enabled;
        ShowAccountPicker = false;
        // Setting the selection to null keeps Username and StoreId, so values from an earlier
        // lookup stay in the fields.
        StoreOptions.Clear();
        SelectedStoreOption = null;
        IsOtpSent = false;
        OtpCode = string.Empty;
        StatusMessage = enabled ? L("Login_Status_EnterPhoneForLookup") : string.Empty;
    }

    private async Task PasscodeLoginAsync()
    {
        // Input is checked before anything is loaded or sent to the server.
        if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(StoreId) || string.IsNullOrWhiteSpace(Passcode))
        {
            StatusMessage = L("Login_Error_PasscodeInvalid");
            return;
        }

        // The state is loaded before the server call because the offline fallback and the offline
        // cache both need it.
        var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
        string token;
        try
        {
            var payload = await _onboardingApiService.LoginAccountAsync(new AccountLoginRequest
            {
                Username = Username.Trim(),
                StoreId = StoreId.Trim(),
                Passcode = Passcode.Trim()
            }).ConfigureAwait(true);
            token = ForgotPasscodeViewModel.ExtractVerificationToken(payload);
            if (string.IsNullOrWhiteSpace(token))
            {
                StatusMessage = L("Login_Status_LoginTokenMissing");
                return;
            }

            // The hash of a passcode the server accepted lets the same account sign in offline.
            OfflinePasscodeLoginCache.Capture(state, Passcode);
        }
        catch (OnboardingApiException ex)
        {
            // The server answered, so the cached passcode is not tried. Status 400, 401, 403 and
            // 404 all show the same message and do not say which field was wrong.
            StatusMessage = ex.StatusCode switch
            {
                HttpStatusCode.BadRequest or HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden or HttpStatusCode.NotFound
                    => L("Login_Error_PasscodeInvalid"),
                HttpStatusCode.TooManyRequests => L("Login_Error_PasscodeRateLimited"),
                _ => L("Login_Error_PasscodeServerError")
            };
            return;
        }
        catch (HttpRequestException)
        {
            // Without the server, only the passcode cached by an earlier online sign-in of the
            // same account opens the saved session.
            if (!OfflinePasscodeLoginCache.TryLogin(state, Username, StoreId, Passcode, out var offlineToken))
            {
                StatusMessage = L("Login_Error_NoNetwork");
                return;
            }

            token = offlineToken;
        }

        // Both the online token and the offline token reach this point. The method name is saved
        // as LastLoginMethod and decides the passcode-reset suggestion.
        await CompleteLoginAsync(state, token, "passcode").ConfigureAwait(true);
    }

    private async Task SendOtpAsync()
    {
        if (string.IsNullOrWhiteSpace(Phone))
        {
            StatusMessage = L("Login_Status_PhoneRequired");
            return;
        }

        // When no account lookup is needed, the code can only go to a typed account, so both
        // username and store are required.
        if (!PosLoginOtpFlow.NeedsAccountLookup(Username, StoreId, UsePhoneAccountLookup)
            && (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(StoreId)))
        {
            StatusMessage = L("Login_Status_OtpRequiredFields");
            return;
        }

        try
        {
            var result = await PosLoginOtpFlow.SendOtpAsync(
                _onboardingApiService,
                Phone,
                Username,
                StoreId,
                SelectedStoreOption,
                ShowAccountPicker,
                UsePhoneAccountLookup).ConfigureAwait(true);

            if (!string.IsNullOrWhiteSpace(result.ErrorMessage))
            {
                // Known error codes are turned into localized text, and any other error text is
                // shown as it stands.
                StatusMessage = result.ErrorMessage switch
                {
                    "phone_required" => L("Login_Status_PhoneRequired"),
                    "select_account" => L("Login_Status_SelectAccount"),
                    "required_fields" => L("Login_Status_OtpRequiredFields"),
                    "server_error" => L("Login_Error_OtpServerError"),
                    _ => result.ErrorMessage
                };
                return;
            }

            // Several accounts share the phone number: the user picks one before a code is sent.
            if (result.RequiresAccountSelection)
            {
                // Returns before any code is sent, so IsOtpSent stays false until an account is
                // picked and sending is repeated.
                PosLoginOtpFlow.ApplyAccountOptions(StoreOptions, result.StoreOptions, out var selected, out _, out _, out var showPicker);
                ShowAccountPicker = showPicker;
                // A non-null selection also copies its store and username into the fields through
                // the setter.
                SelectedStoreOption = selected;
                StatusMessage = L("Login_Status_SelectAccount");
                return;
            }

            // Values resolved by the server replace typed ones only when the server returns them.
            if (!string.IsNullOrWhiteSpace(result.ResolvedStoreId))
                StoreId = result.ResolvedStoreId;
            if (!string.IsNullOrWhiteSpace(result.ResolvedUsername))
                Username = result.ResolvedUsername;

            ShowAccountPicker = false;
            // VerifyOtpAsync refuses to run until this is true.
            IsOtpSent = result.OtpSent;
            StatusMessage = L("Login_Status_OtpSent");
        }
        catch (OnboardingApiException ex)
        {
            StatusMessage = ForgotPasscodeViewModel.MapOtpRequestError(ex, _localizer);
        }
        catch (HttpRequestException)
        {
            StatusMessage = L("Login_Error_NoNetwork");
        }
        catch (Exception ex)
        {
            // Unexpected failures are shown with their own message instead of being thrown out of
            // the command.
            StatusMessage = string.Format(L("Login_Status_OtpRequestFailedFormat"), ex.Message);
        }
    }

    private async Task VerifyOtpAsync()
    {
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
            var payload = await _onboardingApiService.VerifyPosLoginOtpAsync(new PosLoginOtpVerifyRequest
            {
                StoreId = StoreId.Trim(),
                PhoneNumber = Phone.Trim(),
                Otp = OtpCode.Trim(),
                Username = string.IsNullOrWhiteSpace(Username) ? null : Username.Trim()
            }).ConfigureAwait(true);

            var token = ForgotPasscodeViewModel.ExtractVerificationToken(payload);
            if (string.IsNullOrWhiteSpace(token))
            {
                StatusMessage = L("Login_Status_LoginTokenMissing");
                return;
            }

            // Without a typed username, the name is read from the token so the saved session still
            // has one.
            if (string.IsNullOrWhiteSpace(Username) && PosJwtExpiryHelper.TryReadUsername(token, out var username))
                Username = username!;

            var state = await _onboardingStateService.LoadAsync().ConfigureAwait(true);
            await CompleteLoginAsync(state, token, "otp").ConfigureAwait(true);
        }
        catch (OnboardingApiException ex)
        {
            StatusMessage = ForgotPasscodeViewModel.MapOtpVerifyError(ex, _localizer);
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

    /// <summary>
    /// Saves the session after the device identity, the subscription status and the device
    /// registration are known, then opens the company list, or device registration when this
    /// device could not be registered.
    /// </summary>
    private async Task CompleteLoginAsync(OnboardingState state, string token, string method)
    {
        state.AuthToken = token;
        state.AccountFullName = Username.Trim();
        state.StoreId = StoreId.Trim();
        if (!string.IsNullOrWhiteSpace(Phone))
            state.AccountPhone = Phone.Trim();
        state.LastLoginMethod = method;
        // The flag is only ever raised here: once an OTP sign-in sets it, a later passcode sign-in
        // leaves it set.
        state.SuggestPasscodeReset |= method == "otp";
        state.LastLoginAtUtc = DateTime.UtcNow;

        // The device identity is created only once, and later sign-ins reuse the saved DeviceId.
        if (string.IsNullOrWhiteSpace(state.DeviceId))
        {
            var request = _deviceIdentityService.CreateDeviceRegistration(state.StoreId, state.StationType);
            state.DeviceId = request.DeviceId;
            state.MachineName = request.MachineName;
            state.OsVersion = request.OsVersion;
            state.HardwareHash = request.HardwareHash;
        }

        try
        {
            // The subscription status is fetched with the new token before the save, so a single
            // save holds the session and the subscription together.
            var statusJson = await _onboardingApiService.GetSubscriptionStatusAsync(state.StoreId, token, "payroll").ConfigureAwait(true);
            SubscriptionPayloadMapper.Apply(state, statusJson);
        }
        catch
        {
            // Offline or no subscription record: the subscription already saved stays in force.
        }

        // Registration runs before the save so that DeviceToken, Completed and
        // AccountRegisteredOnServer end up in the saved state.
        var registered = await TryRegisterDeviceAsync(state).ConfigureAwait(true);
        await _onboardingStateService.SaveAsync(state).ConfigureAwait(true);
        await App.FeatureGate.RefreshWorkspaceAccessAsync().ConfigureAwait(true);
        try
        {
            // The heartbeat may be absent, and its failures are ignored so they never block
            // navigation after a completed sign-in.
            App.DeviceHeartbeat?.Start();
        }
        catch
        {
        }

        // The passcode and code are cleared only after the session is saved, so they are not kept
        // in the view model.
        Passcode = string.Empty;
        OtpCode = string.Empty;
        if (registered)
        {
            _navigation.NavigateTo<CompanyListViewModel>();
            return;
        }

        _navigation.NavigateTo<DeviceRegistrationViewModel>();
    }

    private async Task<bool> TryRegisterDeviceAsync(OnboardingState state)
    {
        try
        {
            var payload = await _onboardingApiService.RegisterDeviceAsync(new DeviceRegistrationRequest
            {
                DeviceId = state.DeviceId,
                MachineName = state.MachineName,
                OsVersion = state.OsVersion,
                HardwareHash = state.HardwareHash,
                StoreId = state.StoreId,
                StationType = state.StationType
            }, state.AuthToken).ConfigureAwait(true);

            // An empty or blank response body is parsed as "{}", so a success without a body still
            // counts as registered, only with no device token.
            using var document = JsonDocument.Parse(string.IsNullOrWhiteSpace(payload) ? "{}" : payload);
            if (document.RootElement.TryGetProperty("deviceToken", out var deviceToken) && !string.IsNullOrWhiteSpace(deviceToken.GetString()))
                state.DeviceToken = deviceToken.GetString()!;
            state.AccountRegisteredOnServer = true;
            state.Completed = true;
            return true;
        }
        catch (OnboardingApiException ex) when (ex.StatusCode == HttpStatusCode.Forbidden)
        {
            // The account exists; the device limit is handled on the registration screen.
            state.AccountRegisteredOnServer = true;
            StatusMessage = AppResources.DeviceRegistration_Error_LimitReached;
            return false;
        }
        catch (HttpRequestException)
        {
            // Offline, a device that finished onboarding before keeps working.
            return state.Completed && !string.IsNullOrWhiteSpace(state.DeviceToken);
        }
        catch
        {
            // Any other failure leads to the device registration screen.
            return false;
        }
    }

    private string L(string key) => _localizer[key];
}
