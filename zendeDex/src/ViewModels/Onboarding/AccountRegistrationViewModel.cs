/*
 * Runs the account step of onboarding. It checks the entered name, store, phone and matching
 * passcode, asks the onboarding API to send a one-time code, then verifies the code and stages the
 * account details in saved onboarding state. The send step stores the server's challenge id in a
 * field, and verification needs that id, so a send must succeed before verify can do anything.
 * After a successful verification the collected values and token are saved with
 * AccountRegisteredOnServer false, and navigation moves to device registration, which then creates
 * the account on the server. Saved state is reloaded at construction and on every UI culture
 * change, to prefill fields and to lock the form once onboarding has gone past this step.
 */
using System.Text.Json;
using System.Net;
using System.Net.Http;
using System.Windows.Input;
using zendeDex.Models.Onboarding;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Localization;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Ui;
using zendeDex.ViewModels.Landing;
using Microsoft.Maui.ApplicationModel;

namespace zendeDex.ViewModels.Onboarding;

public sealed partial class AccountRegistrationViewModel : ViewModelBase
{
    private readonly INavigationService _navigation;
    private readonly IOnboardingApiService _apiService;
    private readonly OnboardingStateService _stateService;
    private readonly DeviceIdentityService _deviceIdentityService;
    private readonly ILocalizationService _localizationService;
    private readonly Localizer _localizer;

    /// <summary>
    /// Set to true only after the server answers a code request with a usable challenge id; nothing
    /// in this class sets it back to false.
    /// </summary>
    private bool _isOtpSent;
    /// <summary>
    /// Recomputed from saved progress on each state load; both commands check it before doing
    /// anything else.
    /// </summary>
    private bool _registrationLocked;
    private string _username = string.Empty;
    /// <summary>
    /// Default store id, kept until saved state supplies a non-blank one.
    /// </summary>
    private string _storeId = "HQ";
    private string _phone = string.Empty;
    private string _passcode = string.Empty;
    private string _confirmPasscode = string.Empty;
    private string _otpCode = string.Empty;
    /// <summary>
    /// Challenge id from the latest code request, sent back with the code during verification. A
    /// new send replaces it, so a later unreadable response leaves it empty and verification asks
    /// for a new code.
    /// </summary>
    private string _challengeId = string.Empty;
    private string _statusMessage = string.Empty;

    public AccountRegistrationViewModel(
        INavigationService navigation,
        IOnboardingApiService apiService,
        OnboardingStateService stateService,
        DeviceIdentityService deviceIdentityService,
        ILocalizationService localizationService,
        Localizer localizer)
    {
        _navigation = navigation;
        _apiService = apiService;
        _stateService = stateService;
        _deviceIdentityService = deviceIdentityService;
        _localizationService = localizationService;
        _localizer = localizer;
        // On a culture change the localized label is re-raised and state is reloaded, so the lock
        // message is rebuilt in the new language.
        _localizationService.UiCultureChanged += OnUiCultureChanged;

        SendOtpCommand = new AsyncRelayCommand(SendOtpAsync);
        VerifyOtpCommand = new AsyncRelayCommand(VerifyOtpAsync);
        OpenLoginCommand = new RelayCommand(() => _navigation.NavigateTo<LoginViewModel>());
        BackCommand = new RelayCommand(() => _navigation.NavigateTo<LandingPageViewModel>());

        // Started without awaiting, so the constructor returns before the fields are prefilled;
        // the setters raise change notifications when the values arrive.
        LoadStateAsync();
    }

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

    public string Phone
    {
        get => _phone;
        set => SetProperty(ref _phone, value);
    }

    public string Passcode
    {
        get => _passcode;
        set => SetProperty(ref _passcode, value);
    }

    public string ConfirmPasscode
    {
        get => _confirmPasscode;
        set => SetProperty(ref _confirmPasscode, value);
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

    public bool IsOtpSent
    {
        get => _isOtpSent;
        private set => SetProperty(ref _isOtpSent, value);
    }

    public bool RegistrationLocked
    {
        get => _registrationLocked;
        private set => SetProperty(ref _registrationLocked, value);
    }

    public ICommand SendOtpCommand { get; }
    public ICommand VerifyOtpCommand { get; }
    public ICommand OpenLoginCommand { get; }
    public ICommand BackCommand { get; }

    /// <summary>
    /// Looked up on each get, so raising a change notification for it is enough to show the new
    /// language.
    /// </summary>
    public string HaveAccountLoginText => L("Registration_HaveAccountLogin");

    private void OnUiCultureChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(HaveAccountLoginText));
        // Besides the status text, this also overwrites typed name and store values whenever saved
        // state holds non-blank ones.
        LoadStateAsync();
    }

    private async Task LoadStateAsync()
    {
        var state = await _stateService.LoadAsync();
        // Blank saved values leave the current field as it is, so a fresh state keeps the "HQ"
        // default and an empty name.
        if (!string.IsNullOrWhiteSpace(state.StoreId)) StoreId = state.StoreId;
        if (!string.IsNullOrWhiteSpace(state.AccountFullName)) Username = state.AccountFullName;
        RegistrationLocked = OnboardingProgress.ShouldBlockAccountRegistration(state);
        if (RegistrationLocked)
        {
            // Points the user to the pending device step if one is outstanding; otherwise it says
            // the account already exists and they should sign in.
            StatusMessage = OnboardingProgress.HasPendingDeviceRegistration(state)
                ? L("Register_Status_ContinueDeviceSetup")
                : L("Landing_AccountRegisteredSignIn") + ".";
        }
    }

    /// <summary>
    /// Asks the server to text a code to the phone; the challenge id it answers is what the
    /// verification step sends back.
    /// </summary>
    private async Task SendOtpAsync()
    {
        if (RegistrationLocked)
        {
            StatusMessage = L("Register_Status_Locked");
            return;
        }

        // All four fields must be non-blank, and the passcode must equal its confirmation after
        // both are trimmed; for example "abcd " and "abcd" match, while "abcd" and "abce" fail.
        if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(StoreId) || string.IsNullOrWhiteSpace(Phone)
            || string.IsNullOrWhiteSpace(Passcode) || Passcode.Trim() != ConfirmPasscode.Trim())
        {
            StatusMessage = L("Register_Error_RegisterValidation");
            return;
        }

        try
        {
            // Only the trimmed name, store and phone are sent; the passcode stays local until
            // verification stages it in state.
            var response = await _apiService.RequestActivationOtpAsync(new ActivationOtpRequest
            {
                Username = Username.Trim(),
                StoreId = StoreId.Trim(),
                Phone = Phone.Trim()
            });

            // Assigned before the check, so a response with no readable id also clears any id from
            // an earlier send.
            _challengeId = ExtractChallengeId(response);
            if (string.IsNullOrWhiteSpace(_challengeId))
            {
                StatusMessage = L("Register_Error_OtpServerError");
                return;
            }

            IsOtpSent = true;
            StatusMessage = string.Format(L("Registration_OtpRequestedFormat"), Phone.Trim());
        }
        catch (OnboardingApiException ex)
        {
            // API errors carry a status code and get specific messages, transport failures get the
            // no-network text, and anything else gets the generic server error.
            StatusMessage = MapOtpRequestError(ex);
        }
        catch (HttpRequestException)
        {
            StatusMessage = L("Login_Error_NoNetwork");
        }
        catch
        {
            StatusMessage = L("Register_Error_OtpServerError");
        }
    }

    private async Task VerifyOtpAsync()
    {
        if (RegistrationLocked)
        {
            StatusMessage = L("Register_Status_Locked");
            return;
        }
        if (string.IsNullOrWhiteSpace(_challengeId))
        {
            StatusMessage = L("Register_Status_OtpRequestFirst");
            return;
        }

        if (string.IsNullOrWhiteSpace(OtpCode))
        {
            StatusMessage = L("Register_Status_EnterOtp");
            return;
        }

        try
        {
            // The typed code is trimmed; the challenge id is sent exactly as the server returned
            // it.
            var verifyResponse = await _apiService.VerifyActivationOtpAsync(new ActivationOtpVerifyRequest
            {
                ChallengeId = _challengeId,
                Code = OtpCode.Trim()
            });

            var verificationToken = ExtractVerificationToken(verifyResponse);
            if (string.IsNullOrWhiteSpace(verificationToken))
            {
                StatusMessage = L("Register_Status_TokenMissing");
                return;
            }

            // State is loaded fresh rather than cached, so values saved elsewhere are kept and
            // only the fields below change.
            var state = await _stateService.LoadAsync();
            state.AccountFullName = Username.Trim();
            // The email is the trimmed username plus a fixed local suffix; for example "clerk1"
            // becomes "clerk1" followed by that suffix.
            state.AccountEmail = Username.Trim() + "@brametia.local";
            state.AccountPhone = Phone.Trim();
            // The store id is also stored as the business name.
            state.BusinessName = StoreId.Trim();
            state.StoreId = StoreId.Trim();
            state.PendingVerificationToken = verificationToken;
            // The passcode and token stay pending. Clearing AuthToken and marking the account as
            // not registered makes the device step create the account on the server before it
            // registers the device.
            state.PendingRegistrationPasscode = Passcode.Trim();
            state.AuthToken = string.Empty;
            state.AccountRegisteredOnServer = false;
            await _stateService.SaveAsync(state);

            _navigation.NavigateTo<DeviceRegistrationViewModel>();
        }
        catch (OnboardingApiException ex)
        {
            StatusMessage = MapOtpVerifyError(ex);
        }
        catch (HttpRequestException)
        {
            StatusMessage = L("Login_Error_NoNetwork");
        }
        catch
        {
            StatusMessage = L("Register_Error_OtpServerError");
        }
    }

    private string MapOtpRequestError(OnboardingApiException ex)
    {
        // 400 means the input was rejected and 429 means throttling; 502, 503 and 504 mean code
        // delivery is unavailable. Any other status, such as 401 or 500, gets the generic server
        // message.
        return ex.StatusCode switch
        {
            HttpStatusCode.BadRequest => L("Register_Error_OtpInvalidInput"),
            HttpStatusCode.TooManyRequests => L("Register_Error_OtpRateLimited"),
            HttpStatusCode.BadGateway or HttpStatusCode.ServiceUnavailable or HttpStatusCode.GatewayTimeout =>
                L("Register_Error_OtpDeliveryUnavailable"),
            _ => L("Register_Error_OtpServerError")
        };
    }

    private string MapOtpVerifyError(OnboardingApiException ex)
    {
        // Here a 400 means a wrong code; gateway statuses are not singled out and get the generic
        // message.
        return ex.StatusCode switch
        {
            HttpStatusCode.BadRequest => L("Register_Error_OtpVerifyBadCode"),
            HttpStatusCode.TooManyRequests => L("Register_Error_OtpRateLimited"),
            _ => L("Register_Error_OtpServerError")
        };
    }

    /// <summary>
    /// Returns the root "challengeId" string. Blank input, unparseable JSON, a non-object root, a
    /// missing property, a JSON null or a non-string value all give empty; for example "[]" or
    /// {"challengeId":5} both return empty.
    /// </summary>
    private static string ExtractChallengeId(string payload)
    {
        if (string.IsNullOrWhiteSpace(payload))
        {
            return string.Empty;
        }

        try
        {
            using var doc = JsonDocument.Parse(payload);
            if (doc.RootElement.TryGetProperty("challengeId", out var id))
            {
                return id.GetString() ?? string.Empty;
            }
        }
        catch
        {
            // Keep empty.
        }

        return string.Empty;
    }

    /// <summary>
    /// Prefers "verificationToken" and falls back to "token", so {"token":"t1"} gives "t1". If
    /// "verificationToken" is present but null, the fallback is not tried and the result is empty.
    /// </summary>
    private static string ExtractVerificationToken(string payload)
    {
        if (string.IsNullOrWhiteSpace(payload))
        {
            return string.Empty;
        }

        try
        {
            using var doc = JsonDocument.Parse(payload);
            if (doc.RootElement.TryGetProperty("verificationToken", out var tokenValue))
            {
                return tokenValue.GetString() ?? string.Empty;
            }

            if (doc.RootElement.TryGetProperty("token", out var fallbackValue))
            {
                return fallbackValue.GetString() ?? string.Empty;
            }
        }
        catch
        {
            // Keep empty.
        }

        return string.Empty;
    }

    private string L(string key) => _localizer[key];
}
