/*
 * Collects store details, prefilled from the stored onboarding state, and on Continue creates the
 * store and adds this device as a station through the onboarding API. It then marks onboarding
 * complete and opens the company list. Both API calls use the auth token from the stored state,
 * and the state is saved only after both succeed. Errors appear in StatusMessage and a message
 * box.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using zendeDex.Models.Onboarding;
using zendeDex.Services;
using zendeDex.Services.Onboarding;
using zendeDex.ViewModels.Landing;
using zendeDex.ViewModels.Onboarding;
using zendeDex.ViewModels.Subscription;

namespace zendeDex.ViewModels.Onboarding;

public sealed class StoreSetupViewModel : ViewModelBase
{
    private readonly INavigationService _navigation;
    private readonly IOnboardingApiService _apiService;
    private readonly OnboardingStateService _stateService;

    private string _storeName = string.Empty;
    private string _storeCode = string.Empty;
    private string _address = string.Empty;
    /// <summary>
    /// Default station name, trimmed and sent with the store request unless edited.
    /// </summary>
    private string _stationName = "Main Station";
    private string _statusMessage = string.Empty;

    public StoreSetupViewModel(
        INavigationService navigation,
        IOnboardingApiService apiService,
        OnboardingStateService stateService)
    {
        _navigation = navigation;
        _apiService = apiService;
        _stateService = stateService;

        ContinueCommand = new AsyncRelayCommand(ContinueAsync);
        BackCommand = new Services.RelayCommand(() => _navigation.NavigateTo<SubscriptionSelectionViewModel>());

        // Not awaited; when it completes, stored non-blank business name and store id replace the
        // corresponding fields.
        _ = PrefillAsync();
    }

    public string StoreName
    {
        get => _storeName;
        set => SetProperty(ref _storeName, value);
    }

    public string StoreCode
    {
        get => _storeCode;
        set => SetProperty(ref _storeCode, value);
    }

    public string Address
    {
        get => _address;
        set => SetProperty(ref _address, value);
    }

    public string StationName
    {
        get => _stationName;
        set => SetProperty(ref _stationName, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public ICommand ContinueCommand { get; }
    public ICommand BackCommand { get; }

    private async Task PrefillAsync()
    {
        var state = await _stateService.LoadAsync().ConfigureAwait(true);

        if (!string.IsNullOrWhiteSpace(state.BusinessName))
        {
            StoreName = state.BusinessName;
        }

        if (!string.IsNullOrWhiteSpace(state.StoreId))
        {
            StoreCode = state.StoreId;
        }
    }

    private async Task ContinueAsync()
    {
        // Both required fields are checked before any state load or network call; address and
        // station name may be empty.
        if (string.IsNullOrWhiteSpace(StoreName) || string.IsNullOrWhiteSpace(StoreCode))
        {
            StatusMessage = "Store name and code are required.";
            return;
        }

        try
        {
            var state = await _stateService.LoadAsync().ConfigureAwait(true);
            // Without a token from account registration neither API call can be made, so the
            // method stops with a message instead of calling the API.
            if (string.IsNullOrWhiteSpace(state.AuthToken))
            {
                StatusMessage = "Missing auth session. Please restart onboarding.";
                return;
            }

            var storeRequest = new StoreSetupRequest
            {
                StoreName = StoreName.Trim(),
                StoreCode = StoreCode.Trim(),
                Address = Address.Trim(),
                StationName = StationName.Trim()
            };

            // Device data comes from the stored registration; the store code entered here becomes
            // the device's StoreId.
            var deviceRequest = new DeviceRegistrationRequest
            {
                DeviceId = state.DeviceId,
                MachineName = state.MachineName,
                OsVersion = state.OsVersion,
                HardwareHash = state.HardwareHash,
                StoreId = storeRequest.StoreCode,
                StationType = state.StationType
            };

            // Sequential: the station is added only after the store is created, and a failure in
            // either skips the save below, so Completed stays false.
            await _apiService.CreateStoreAsync(storeRequest, state.AuthToken).ConfigureAwait(true);
            await _apiService.AddStationAsync(storeRequest, deviceRequest, state.AuthToken).ConfigureAwait(true);

            state.StoreId = storeRequest.StoreCode;
            // Completed is set only here, after both API calls succeed.
            state.Completed = true;
            await _stateService.SaveAsync(state).ConfigureAwait(true);

            _navigation.NavigateTo<CompanyListViewModel>();
        }
        catch (Exception ex)
        {
            StatusMessage = "Store setup failed: " + ex.Message;
            // The message box repeats the status text; the earlier ConfigureAwait(true) calls keep
            // this on the UI context.
            MessageBox.Show(StatusMessage, "Store Setup", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }
}
