namespace zendeDex.ViewModels.Settings;

/// <summary>
/// How Manage devices was opened: from registration or sign-in (back returns to login), whether this
/// device must be active before leaving, and who hears the outcome when the page closes.
/// </summary>
public sealed record ManageDevicesNavigationContext(
    bool FromRegistration = false,
    bool BackToLogin = false,
    bool BlockBackUntilThisDeviceActive = false,
    Action<ManageDevicesCloseResult>? OnClosed = null);

/// <summary>What changed on Manage devices before it closed.</summary>
public sealed record ManageDevicesCloseResult(
    bool CurrentDeviceDeactivated,
    bool AnyDeviceDeactivated,
    bool ThisDeviceReactivated);
