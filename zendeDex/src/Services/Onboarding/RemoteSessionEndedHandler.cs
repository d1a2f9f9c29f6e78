using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using zendeDex.Resources.Strings;
using zendeDex.Services.Ui;
using zendeDex.ViewModels;
using zendeDex.ViewModels.Onboarding;
using zendeDex.ViewModels.Settings;

namespace zendeDex.Services.Onboarding;

/// <summary>
/// Ends the local session after the heartbeat found this device deactivated or signed in elsewhere:
/// releases edit locks, tells the user why, and leaves the workspace.
/// </summary>
public static class RemoteSessionEndedHandler
{
    public static async Task HandleAsync(DeviceHeartbeatService heartbeat)
    {
        try
        {
            if (App.LockService != null)
                await App.LockService.ReleaseAllActiveLocksAsync(CancellationToken.None).ConfigureAwait(false);
        }
        catch
        {
            // best-effort
        }

        var deactivated = heartbeat.LastSessionEndReason != SessionEndReason.SignedInElsewhere;
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await UiServiceLocator.Dialog.ShowAlertAsync(
                deactivated ? AppResources.ManageDevices_RemoteDeactivatedTitle : AppResources.SessionEnded_SignedInElsewhereTitle,
                deactivated ? AppResources.ManageDevices_RemoteDeactivatedBody : AppResources.SessionEnded_SignedInElsewhereBody,
                "OK").ConfigureAwait(true);

            var mainWindow = App.Services?.GetService<MainWindowViewModel>();
            if (mainWindow != null)
                await mainWindow.RefreshWorkstationActivationStateAsync().ConfigureAwait(true);

            // A deactivated device keeps its sign-in, so its owner can reactivate it from the device list.
            if (deactivated && App.Navigation != null)
            {
                App.Navigation.ClearShellViewModelCache();
                App.Navigation.NavigateTo<ManageDevicesViewModel>(ManageDevicesNavigationContexts.ForRemoteDeactivation(App.Navigation));
                return;
            }

            ReturnToSignIn();
        }).ConfigureAwait(false);
    }

    /// <summary>Drops the cached workspace views and shows the sign-in page.</summary>
    public static void ReturnToSignIn()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (App.Navigation == null)
                return;

            App.Navigation.ClearShellViewModelCache();
            App.Navigation.NavigateTo<LoginViewModel>();
        });
    }
}
