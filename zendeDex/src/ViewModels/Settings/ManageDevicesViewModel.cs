/*
 * Lists the account's devices and lets the user deactivate, block, reactivate, delete or rename
 * them. Each load or action reads the saved onboarding state for its auth token, calls the
 * onboarding API, then updates the Devices rows, a locally tracked usage count and StatusMessage.
 * IsBusy is checked on entry, so a new load or action returns early while one is already running.
 * Confirm and rename prompts come from host-set delegates when present, and otherwise from the app
 * dialog service or the topmost page. Removing or blocking this device ends the session, and a
 * navigation context can keep the user on the page until this device is active again, with
 * outcomes reported through its OnClosed callback.
 */
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using zendeDex.Models.Onboarding;
using DeviceInfo = zendeDex.Models.Onboarding.DeviceInfo;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Ui;
using zendeDex.ViewModels.Onboarding;

namespace zendeDex.ViewModels.Settings;

public sealed class ManageDevicesViewModel : ViewModelBase
{
    private readonly IOnboardingApiService _apiService;
    private readonly OnboardingStateService _stateService;
    /// <summary>
    /// Optional. Without it BackCommand is null, ShowBackButton is false and NavigateBack does
    /// nothing.
    /// </summary>
    private readonly INavigationService? _navigation;
    private readonly ManageDevicesNavigationContext? _navigationContext;
    private bool _isBusy;
    /// <summary>
    /// Starts from the server's count, or the count of active rows, in LoadAsync. It is then
    /// adjusted locally after each mutation, so UsageLabel changes without a reload.
    /// </summary>
    private int _devicesUsed;
    /// <summary>
    /// Null when the server reports no cap. FormatUsageLabel treats null or any value ≤ 0 as
    /// unlimited.
    /// </summary>
    private int? _devicesAllowed;
    private string _statusMessage = string.Empty;
    private string _usageLabel = string.Empty;
    private string _storeLabel = string.Empty;

    public ManageDevicesViewModel(
        IOnboardingApiService apiService,
        OnboardingStateService stateService,
        INavigationService? navigation = null,
        ManageDevicesNavigationContext? navigationContext = null)
    {
        _apiService = apiService;
        _stateService = stateService;
        _navigation = navigation;
        _navigationContext = navigationContext;

        Devices = new ObservableCollection<DeviceRowViewModel>();

        RefreshCommand = new AsyncRelayCommand(LoadAsync, _ => !IsBusy);
        BackCommand = navigation is null ? null : new RelayCommand(NavigateBack);

        // The load is started without being awaited, so construction returns while rows are still
        // loading. LoadAsync catches its own exceptions, and IsBusy stays true until it finishes.
        LoadAsync();
    }

    public ObservableCollection<DeviceRowViewModel> Devices { get; }

    public System.Windows.Input.ICommand RefreshCommand { get; }

    public System.Windows.Input.ICommand? BackCommand { get; }

    /// <summary>Post-registration / server device-cap flow: must activate this device before leaving.</summary>
    public bool BlockBackUntilThisDeviceActive =>
        _navigationContext?.BlockBackUntilThisDeviceActive == true;

    /// <summary>
    /// Hidden when there is no navigation. In the blocking flow it appears only once
    /// CanLeaveManageDevices holds. It is re-raised after every load and after this device is
    /// reactivated, because it depends on Devices and ThisDeviceReactivated.
    /// </summary>
    public bool ShowBackButton
    {
        get
        {
            if (BackCommand is null)
            {
                return false;
            }

            return !BlockBackUntilThisDeviceActive || CanLeaveManageDevices();
        }
    }

    public bool FromRegistration => _navigationContext?.FromRegistration == true;

    public bool BackToLogin => _navigationContext?.BackToLogin == true;

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
            {
                OnPropertyChanged(nameof(IsNotBusy));
            }
        }
    }

    public bool IsNotBusy => !_isBusy;

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public string UsageLabel
    {
        get => _usageLabel;
        private set => SetProperty(ref _usageLabel, value);
    }

    public string StoreLabel
    {
        get => _storeLabel;
        private set
        {
            if (SetProperty(ref _storeLabel, value))
            {
                OnPropertyChanged(nameof(ShowStoreLabel));
            }
        }
    }

    public bool ShowStoreLabel => !string.IsNullOrWhiteSpace(StoreLabel);

    public string Title => AppResources.ManageDevices_Title;

    public string Subtitle => AppResources.ManageDevices_Subtitle;

    public string ColumnName => AppResources.ManageDevices_ColumnName;

    public string ColumnStatus => AppResources.ManageDevices_ColumnStatus;

    public string ColumnLastSeen => AppResources.ManageDevices_ColumnLastSeen;

    public string ColumnActions => AppResources.ManageDevices_ColumnActions;

    public string RefreshText => AppResources.ManageDevices_Refresh;

    public string BackText => AppResources.Common_Back;

    public Func<DeviceActionConfirmationRequest, Task<bool>>? ConfirmActionAsync { get; set; }

    public Func<RenameRequest, Task>? PromptRenameAsync { get; set; }

    /// <summary>Raised when this machine's device was remotely deactivated and session ended.</summary>
    public Func<Task>? SelfDeviceDeactivatedAsync { get; set; }

    /// <summary>
    /// Set once any Remove or Block succeeds without deleting the row, and never reset. It is
    /// reported through ManageDevicesCloseResult.
    /// </summary>
    public bool AnyDeviceDeactivated { get; private set; }

    /// <summary>
    /// Set when this device's own Remove or Block succeeds, just before the self-deactivation
    /// handling runs.
    /// </summary>
    public bool CurrentDeviceDeactivated { get; private set; }

    public bool ThisDeviceReactivated { get; private set; }

    /// <summary>
    /// Reloads everything from scratch: the store label, all rows, the usage count and the status.
    /// Failures only change StatusMessage, and the rows from the previous load are left in place.
    /// </summary>
    public async Task LoadAsync()
    {
        if (IsBusy)
        {
            return;
        }

        try
        {
            IsBusy = true;
            StatusMessage = AppResources.ManageDevices_LoadingStatus;

            var state = await _stateService.LoadAsync().ConfigureAwait(true);
            // With no token, the rows and store label are cleared so no stale data stays on screen
            // beside the error.
            if (string.IsNullOrWhiteSpace(state.AuthToken))
            {
                StatusMessage = AppResources.ManageDevices_Error_NoToken;
                Devices.Clear();
                StoreLabel = string.Empty;
                return;
            }

            StoreLabel = string.IsNullOrWhiteSpace(state.StoreId)
                ? string.Empty
                : string.Format(
                    System.Globalization.CultureInfo.CurrentCulture,
                    AppResources.ManageDevices_StoreLabel,
                    state.StoreId.Trim());

            var response = await _apiService.GetDevicesAsync(state.AuthToken, state.DeviceId).ConfigureAwait(true);
            // Rows are rebuilt rather than merged, so row view models from earlier loads are
            // dropped.
            Devices.Clear();
            foreach (var device in response.Devices ?? Enumerable.Empty<DeviceInfo>())
            {
                Devices.Add(new DeviceRowViewModel(device, this));
            }

            // When the server omits DevicesUsed, rows are counted by status, ignoring case. For
            // example, three rows with statuses "Active", "active" and "blocked" give 2.
            _devicesUsed = response.DevicesUsed
                ?? (response.Devices ?? Enumerable.Empty<DeviceInfo>()).Count(d =>
                    string.Equals(d.Status, "active", StringComparison.OrdinalIgnoreCase));
            _devicesAllowed = response.DevicesAllowed;
            UsageLabel = FormatUsageLabel(_devicesUsed, _devicesAllowed);
            // An empty list with a nonzero usage count gets its own message, separate from the
            // plain empty one.
            StatusMessage = Devices.Count == 0
                ? _devicesUsed > 0
                    ? AppResources.ManageDevices_EmptyButInUseStatus
                    : AppResources.ManageDevices_EmptyStatus
                : string.Empty;
        }
        catch (OnboardingApiException apiEx) when (apiEx.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            // A 401 from the API is shown the same way as a missing token.
            StatusMessage = AppResources.ManageDevices_Error_NoToken;
        }
        catch (HttpRequestException)
        {
            StatusMessage = AppResources.ManageDevices_Error_LoadFailed;
        }
        catch (Exception)
        {
            StatusMessage = AppResources.ManageDevices_Error_LoadFailed;
        }
        finally
        {
            // ShowBackButton is re-raised here because a load may have brought in an active row
            // for this device.
            IsBusy = false;
            OnPropertyChanged(nameof(ShowBackButton));
        }
    }

    /// <summary>
    /// True outside the blocking flow. Inside it, true once this device was reactivated here, or
    /// when a loaded row for this device has status "active", ignoring case.
    /// </summary>
    private bool CanLeaveManageDevices()
    {
        if (!BlockBackUntilThisDeviceActive)
        {
            return true;
        }

        if (ThisDeviceReactivated)
        {
            return true;
        }

        return Devices.Any(d =>
            d.IsThisDevice
            && string.Equals(d.Status, "active", StringComparison.OrdinalIgnoreCase));
    }

    private void NavigateBack()
    {
        if (_navigation is null)
        {
            return;
        }

        // Back stays blocked with a hint until this device is active. ShowBackButton normally
        // hides the button first, but the command can still be executed.
        if (BlockBackUntilThisDeviceActive && !CanLeaveManageDevices())
        {
            StatusMessage = AppResources.ManageDevices_MustReactivateThisDevice;
            return;
        }

        var closeResult = new ManageDevicesCloseResult(
            CurrentDeviceDeactivated,
            AnyDeviceDeactivated,
            ThisDeviceReactivated);

        // Registration and login flows return to LoginViewModel, and all others return to
        // SettingsViewModel. OnClosed is invoked after navigating in both cases.
        if (_navigationContext?.FromRegistration == true || _navigationContext?.BackToLogin == true)
        {
            _navigation.NavigateTo<LoginViewModel>();
            _navigationContext?.OnClosed?.Invoke(closeResult);
            return;
        }

        _navigation.NavigateTo<SettingsViewModel>();
        _navigationContext?.OnClosed?.Invoke(closeResult);
    }

    /// <summary>
    /// Each of these wrappers passes the matching API call to MutateDeviceAsync. The
    /// DeviceActionKind picks the confirmation text and the local count bookkeeping.
    /// </summary>
    internal async Task DeactivateAsync(DeviceRowViewModel row)
    {
        await MutateDeviceAsync(row, DeviceActionKind.Remove, _apiService.DeactivateDeviceAsync).ConfigureAwait(true);
    }

    internal async Task BlockAsync(DeviceRowViewModel row)
    {
        await MutateDeviceAsync(row, DeviceActionKind.Block, _apiService.BlockDeviceAsync).ConfigureAwait(true);
    }

    internal async Task ReactivateAsync(DeviceRowViewModel row)
    {
        await MutateDeviceAsync(row, DeviceActionKind.Reactivate, _apiService.ReactivateDeviceAsync).ConfigureAwait(true);
    }

    internal async Task DeleteAsync(DeviceRowViewModel row)
    {
        await MutateDeviceAsync(row, DeviceActionKind.Delete, _apiService.DeleteDeviceAsync).ConfigureAwait(true);
    }

    /// <summary>
    /// The prompt runs before IsBusy is set, and a null, empty or whitespace answer cancels the
    /// rename without any API call.
    /// </summary>
    internal async Task RenameAsync(DeviceRowViewModel row)
    {
        if (IsBusy || row is null)
        {
            return;
        }

        var renameRequest = new RenameRequest(row);
        await PromptRenameInternalAsync(renameRequest).ConfigureAwait(true);

        var newName = (renameRequest.NewName ?? string.Empty).Trim();
        if (string.IsNullOrEmpty(newName))
        {
            return;
        }

        try
        {
            IsBusy = true;
            var state = await _stateService.LoadAsync().ConfigureAwait(true);
            if (string.IsNullOrWhiteSpace(state.AuthToken))
            {
                StatusMessage = AppResources.ManageDevices_Error_NoToken;
                return;
            }

            var response = await _apiService.RenameDeviceAsync(state.AuthToken, row.DeviceId, newName).ConfigureAwait(true);
            // An unsuccessful response leaves the row unchanged and shows no message.
            if (response.Success)
            {
                row.UpdateFromMutation(response);
            }
        }
        catch (OnboardingApiException apiEx)
        {
            StatusMessage = MapApiError(apiEx);
        }
        catch (HttpRequestException)
        {
            StatusMessage = AppResources.ManageDevices_Error_LoadFailed;
        }
        catch (Exception)
        {
            StatusMessage = AppResources.ManageDevices_Error_Generic;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Removes the row from the list only. No API call is made and the usage count is unchanged.
    /// </summary>
    internal void RemoveRow(DeviceRowViewModel row)
    {
        Devices.Remove(row);
    }

    /// <summary>
    /// Checks busy, asks for confirmation, loads the token, runs apiCall, then updates the row,
    /// usage and flags. Follow-up work for this device runs after the finally block, so IsBusy is
    /// already false when the sign-out or reactivation handling starts.
    /// </summary>
    private async Task MutateDeviceAsync(
        DeviceRowViewModel row,
        DeviceActionKind action,
        Func<string, string, CancellationToken, Task<DeviceMutationResponse>> apiCall)
    {
        if (IsBusy || row is null)
        {
            return;
        }

        var confirmRequest = new DeviceActionConfirmationRequest(row, action);
        if (!await ConfirmActionInternalAsync(confirmRequest).ConfigureAwait(true))
        {
            return;
        }

        // These flags carry the outcome out of the try block. Any exception, an unsuccessful
        // response or a missing token leaves both false.
        var notifyCurrentDeviceDeactivated = false;
        var mutationSucceeded = false;
        try
        {
            IsBusy = true;
            var state = await _stateService.LoadAsync().ConfigureAwait(true);
            if (string.IsNullOrWhiteSpace(state.AuthToken))
            {
                StatusMessage = AppResources.ManageDevices_Error_NoToken;
                return;
            }

            var response = await apiCall(state.AuthToken, row.DeviceId, CancellationToken.None).ConfigureAwait(true);
            // A response without success changes nothing locally and sets no status text.
            if (!response.Success)
            {
                return;
            }

            // A deleted row is dropped from the list, and _devicesUsed is not adjusted in this
            // branch.
            if (response.Deleted)
            {
                Devices.Remove(row);
                StatusMessage = AppResources.ManageDevices_StatusDeleted;
            }
            else
            {
                row.UpdateFromMutation(response);
                if (action is DeviceActionKind.Remove or DeviceActionKind.Block)
                {
                    // The count is clamped at zero, so 3 becomes 2 but 0 stays 0.
                    // AnyDeviceDeactivated is set only on this non-deleted path.
                    _devicesUsed = Math.Max(0, _devicesUsed - 1);
                    AnyDeviceDeactivated = true;
                }
                else if (action == DeviceActionKind.Reactivate)
                {
                    // Reactivation adds one without checking _devicesAllowed. For example, 5 used
                    // of 5 allowed becomes 6.
                    _devicesUsed++;
                }

                UsageLabel = FormatUsageLabel(_devicesUsed, _devicesAllowed);
            }

            // The or-pattern binds to action alone, so this means IsThisDevice and (Remove or
            // Block). It also holds when the response reported the row as deleted.
            notifyCurrentDeviceDeactivated = row.IsThisDevice
                && action is DeviceActionKind.Remove or DeviceActionKind.Block;
            mutationSucceeded = true;
        }
        catch (OnboardingApiException apiEx)
        {
            StatusMessage = MapApiError(apiEx);
        }
        catch (HttpRequestException)
        {
            StatusMessage = AppResources.ManageDevices_Error_LoadFailed;
        }
        catch (Exception)
        {
            StatusMessage = AppResources.ManageDevices_Error_Generic;
        }
        finally
        {
            IsBusy = false;
        }

        if (notifyCurrentDeviceDeactivated)
        {
            await HandleSelfDeviceDeactivatedAsync().ConfigureAwait(true);
        }

        // This applies only in the blocking flow, and only when this device's own reactivation
        // succeeded.
        if (mutationSucceeded
            && action == DeviceActionKind.Reactivate
            && row.IsThisDevice
            && BlockBackUntilThisDeviceActive)
        {
            await CompleteThisDeviceReactivationAsync().ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Unblocks the back button and reports reactivation through OnClosed without navigating.
    /// OnClosed can therefore fire here and again when the user later goes back.
    /// </summary>
    private Task CompleteThisDeviceReactivationAsync()
    {
        ThisDeviceReactivated = true;
        OnPropertyChanged(nameof(ShowBackButton));
        StatusMessage = AppResources.ManageDevices_ThisDeviceReactivatedHint;
        _navigationContext?.OnClosed?.Invoke(new ManageDevicesCloseResult(
            CurrentDeviceDeactivated: false,
            AnyDeviceDeactivated: false,
            ThisDeviceReactivated: true));
        return Task.CompletedTask;
    }

    /// <summary>
    /// A host-supplied ConfirmActionAsync replaces the default dialog entirely. The fallback uses
    /// the strings from GetConfirmStrings with fixed "Yes" and "No" buttons.
    /// </summary>
    private async Task<bool> ConfirmActionInternalAsync(DeviceActionConfirmationRequest request)
    {
        if (ConfirmActionAsync is not null)
        {
            return await ConfirmActionAsync(request).ConfigureAwait(true);
        }

        var (title, message) = GetConfirmStrings(request);
        return await UiServiceLocator.Dialog.ShowConfirmAsync(title, message, "Yes", "No").ConfigureAwait(true);
    }

    /// <summary>
    /// The host delegate, when set, must write NewName itself. The fallback prompt is limited to
    /// 100 characters and prefilled with the current machine name. If there is no topmost page, or
    /// the answer is blank, NewName stays null and the rename is cancelled.
    /// </summary>
    private async Task PromptRenameInternalAsync(RenameRequest request)
    {
        if (PromptRenameAsync is not null)
        {
            await PromptRenameAsync(request).ConfigureAwait(true);
            return;
        }

        var page = MauiNavigationHelper.GetTopmostPage();
        if (page is null)
        {
            return;
        }

        var value = await page.DisplayPromptAsync(
            AppResources.ManageDevices_RenamePrompt,
            request.Device.MachineName,
            "OK",
            "Cancel",
            maxLength: 100,
            keyboard: Microsoft.Maui.Keyboard.Text,
            initialValue: request.Device.MachineName).ConfigureAwait(true);
        if (!string.IsNullOrWhiteSpace(value))
        {
            request.NewName = value.Trim();
        }
    }

    /// <summary>
    /// Marks this device as deactivated. A host-supplied SelfDeviceDeactivatedAsync then replaces
    /// the rest of this method, so no alert, navigation or local sign-out happens here in that
    /// case.
    /// </summary>
    private async Task HandleSelfDeviceDeactivatedAsync()
    {
        CurrentDeviceDeactivated = true;

        if (SelfDeviceDeactivatedAsync is not null)
        {
            await SelfDeviceDeactivatedAsync().ConfigureAwait(true);
            return;
        }

        // The blocking flow shows a remote-deactivation alert, and every other flow shows a
        // signed-out alert.
        if (BlockBackUntilThisDeviceActive)
        {
            await UiServiceLocator.Dialog.ShowAlertAsync(
                AppResources.ManageDevices_RemoteDeactivatedTitle,
                AppResources.ManageDevices_RemoteDeactivatedBody,
                "OK").ConfigureAwait(true);
        }
        else
        {
            await UiServiceLocator.Dialog.ShowAlertAsync(
                AppResources.ManageDevices_SignedOutTitle,
                AppResources.ManageDevices_SignedOutBody,
                "OK").ConfigureAwait(true);
        }

        // Registration and login flows only navigate to login and report through OnClosed,
        // skipping the local sign-out below. Without navigation nothing is reported.
        if (_navigationContext?.FromRegistration == true || _navigationContext?.BackToLogin == true)
        {
            if (_navigation is not null)
            {
                _navigation.NavigateTo<LoginViewModel>();
                _navigationContext?.OnClosed?.Invoke(new ManageDevicesCloseResult(
                    CurrentDeviceDeactivated: true,
                    AnyDeviceDeactivated,
                    ThisDeviceReactivated: false));
            }

            return;
        }

        // The local session is cleared and saved, and the heartbeat is stopped. Each step ignores
        // its own failure, so the return to sign-in always runs.
        try
        {
            var state = await _stateService.LoadAsync().ConfigureAwait(true);
            OnboardingProgress.ClearSignedInSession(state, true);
            await _stateService.SaveAsync(state).ConfigureAwait(true);
        }
        catch
        {
            // Best-effort local sign-out
        }

        try
        {
            App.DeviceHeartbeat?.Stop();
        }
        catch
        {
            // Best-effort
        }

        RemoteSessionEndedHandler.ReturnToSignIn();
    }

    /// <summary>
    /// Handed to ConfirmActionAsync so the host can word its prompt by device and action.
    /// </summary>
    public sealed class DeviceActionConfirmationRequest
    {
        public DeviceActionConfirmationRequest(DeviceRowViewModel device, DeviceActionKind action)
        {
            Device = device;
            Action = action;
        }

        public DeviceRowViewModel Device { get; }

        public DeviceActionKind Action { get; }
    }

    /// <summary>
    /// Passed to PromptRenameAsync. The handler sets NewName, and RenameAsync trims it and treats
    /// null or blank as cancel.
    /// </summary>
    public sealed class RenameRequest
    {
        public RenameRequest(DeviceRowViewModel device)
        {
            Device = device;
        }

        public DeviceRowViewModel Device { get; }

        public string? NewName { get; set; }
    }

    /// <summary>
    /// Remove and Block have separate wording when the target is this device, while Reactivate and
    /// Delete use the same text for any device. Any other kind falls back to the deactivate text.
    /// </summary>
    internal static (string Title, string Message) GetConfirmStrings(DeviceActionConfirmationRequest request)
    {
        return request.Action switch
        {
            DeviceActionKind.Remove => request.Device.IsThisDevice
                ? (AppResources.ManageDevices_ConfirmDeactivateTitle, AppResources.ManageDevices_ConfirmDeactivateSelfBody)
                : (AppResources.ManageDevices_ConfirmDeactivateTitle, AppResources.ManageDevices_ConfirmDeactivateBody),
            DeviceActionKind.Block => request.Device.IsThisDevice
                ? (AppResources.ManageDevices_ConfirmBlockTitle, AppResources.ManageDevices_ConfirmBlockSelfBody)
                : (AppResources.ManageDevices_ConfirmBlockTitle, AppResources.ManageDevices_ConfirmBlockBody),
            DeviceActionKind.Reactivate => (AppResources.ManageDevices_ConfirmReactivateTitle, AppResources.ManageDevices_ConfirmReactivateBody),
            DeviceActionKind.Delete => (AppResources.ManageDevices_ConfirmDeleteTitle, AppResources.ManageDevices_ConfirmDeleteBody),
            _ => (AppResources.ManageDevices_ConfirmDeactivateTitle, AppResources.ManageDevices_ConfirmDeactivateBody)
        };
    }

    /// <summary>
    /// 403 is shown as the device-limit message. Status codes other than 404, 401 and 403 fall back
    /// to the generic error.
    /// </summary>
    private static string MapApiError(OnboardingApiException apiEx)
    {
        return apiEx.StatusCode switch
        {
            System.Net.HttpStatusCode.NotFound => AppResources.ManageDevices_Error_NotFound,
            System.Net.HttpStatusCode.Unauthorized => AppResources.ManageDevices_Error_NoToken,
            System.Net.HttpStatusCode.Forbidden => AppResources.ManageDevices_Error_DeviceLimit,
            _ => AppResources.ManageDevices_Error_Generic
        };
    }

    /// <summary>
    /// For example, used 2 with allowed 5 formats the usage label with 2 and 5. Allowed null or 0
    /// uses the unlimited format with only 2.
    /// </summary>
    private static string FormatUsageLabel(int used, int? allowed)
    {
        if (allowed is null or <= 0)
        {
            return string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                AppResources.ManageDevices_UsageUnlimited,
                used);
        }

        return string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            AppResources.ManageDevices_UsageLabel,
            used,
            allowed.Value);
    }
}
