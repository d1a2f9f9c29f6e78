/*
 * Holds one capability's allowed or blocked state for display and derives from it a status label
 * plus background and foreground hex colours. Changing IsAllowed raises change notices for all
 * three derived values, while RefreshLocalizedDisplay re-announces only the translated label.
 */
using zendeDex.Resources.Strings;

namespace zendeDex.ViewModels.Security;

/// <summary>UI row for role capability preview; refreshes when capability name or UI culture changes.</summary>
public sealed class RoleCapabilityPreviewRow : ViewModelBase
{
    private string _capabilityName;
    private bool _isAllowed;

    public RoleCapabilityPreviewRow(string capabilityName, bool isAllowed)
    {
        _capabilityName = capabilityName;
        _isAllowed = isAllowed;
    }

    public string CapabilityName => _capabilityName;

    public void UpdateCapabilityName(string name) => SetProperty(ref _capabilityName, name);

    /// <summary>Re-run after <see cref="AppResources.CurrentCultureChanged"/> so bindings pick up translated pill text.</summary>
    public void RefreshLocalizedDisplay() => OnPropertyChanged(nameof(StatusText));

    public bool IsAllowed
    {
        get => _isAllowed;
        set
        {
            // If SetProperty reports no change, the method returns early and the derived status
            // properties get no extra notices.
            if (!SetProperty(ref _isAllowed, value))
                return;
            OnPropertyChanged(nameof(StatusText));
            OnPropertyChanged(nameof(StatusBackground));
            OnPropertyChanged(nameof(StatusForeground));
        }
    }

    /// <summary>
    /// The label is read from AppResources on every get, so after a change notice it follows the
    /// current UI culture.
    /// </summary>
    public string StatusText => IsAllowed
        ? AppResources.UserManagement_CapabilityStatusAllowed
        : AppResources.UserManagement_CapabilityStatusBlocked;

    public string StatusBackground => IsAllowed ? "#E6F4EA" : "#FDECEC";

    public string StatusForeground => IsAllowed ? "#166534" : "#991B1B";
}
