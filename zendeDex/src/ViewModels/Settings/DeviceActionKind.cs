namespace zendeDex.ViewModels.Settings;

/// <summary>Action to apply to a device.</summary>
public enum DeviceActionKind
{
    /// <summary>Remove from trusted list (will trigger full scan next time app starts on that device).</summary>
    Remove,
    /// <summary>Permanently block this device.</summary>
    Block,
    /// <summary>Reactivate a blocked device.</summary>
    Reactivate,
    /// <summary>Delete the device record entirely.</summary>
    Delete
}
