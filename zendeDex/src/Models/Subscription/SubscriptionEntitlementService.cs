using zendeDex.Models.Security;

namespace zendeDex.Models.Subscription;

/// <summary>
/// Denied, ReadOnly and Full are ordered from least to most access.
/// </summary>
public enum FeatureAccessMode
{
    Denied,
    ReadOnly,
    Full
}

/// <summary>
/// Shell can block mutations (e.g. past-due) while embedded workspaces (Claim Console, support tools) use their own security.
/// </summary>
public interface ISubscriptionGatedWorkspace
{
    /// <summary>
    /// When true, the workspace is expected to block changes while still allowing reads.
    /// </summary>
    bool IsSubscriptionReadOnly { get; }

    /// <summary>
    /// Text shown to the user while the workspace is read-only.
    /// </summary>
    string SubscriptionReadOnlyNotice { get; }
}
