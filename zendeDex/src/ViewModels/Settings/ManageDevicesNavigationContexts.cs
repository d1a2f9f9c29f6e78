namespace zendeDex.ViewModels.Settings;

/// <summary>
/// Ready-made Manage devices setups for the two entry points that end at device registration.
/// </summary>
public static class ManageDevicesNavigationContexts
{
    /// <summary>
    /// Wired into Manage devices from the device-limit signed-in prompt. When another device has been
    /// deactivated, closing the page takes the user back to the device registration screen so they can
    /// try signing in again.
    /// </summary>
    public static ManageDevicesNavigationContext ForSignedInDeviceLimit(zendeDex.Services.INavigationService navigation) =>
        new(
            BlockBackUntilThisDeviceActive: true,
            OnClosed: result =>
            {
                // Deactivating a device opens a slot, so send the user back to registration
                // for a fresh chance to sign in.
                if (result.AnyDeviceDeactivated)
                {
                    navigation.NavigateTo<zendeDex.ViewModels.Onboarding.DeviceRegistrationViewModel>();
                }
            });

    /// <summary>
    /// Wired into Manage devices from the onboarding stage when this device has been deactivated remotely.
    /// When this device was reactivated or any device was deactivated, closing the page sends the user back
    /// to the device registration screen so they can re-enter the company ID and submit a new registration request.
    /// </summary>
    public static ManageDevicesNavigationContext ForRemoteDeactivation(zendeDex.Services.INavigationService navigation) =>
        new(
            BackToLogin: true,
            OnClosed: result =>
            {
                // Either outcome can let this device register again. Closing with no change leaves
                // the user where they are.
                if (result.ThisDeviceReactivated || result.AnyDeviceDeactivated)
                {
                    navigation.NavigateTo<zendeDex.ViewModels.Onboarding.DeviceRegistrationViewModel>();
                }
            });
}
