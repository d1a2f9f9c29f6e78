/*
 * Holds the user, role, store, device, address and session stamped onto audit entries. Unset
 * properties fall back to fixed system defaults, and each new instance gets its own session id.
 */
namespace zendeDex.Services.Audit;

public sealed class AuditContextInfo
{
    public string UserId { get; init; } = "System";
    public string UserName { get; init; } = "System";
    public string UserRole { get; init; } = "System";
    public string StoreLocation { get; init; } = "Main";
    public string DeviceId { get; init; } = Environment.MachineName;
    public string IpAddress { get; init; } = "127.0.0.1";
    public string SessionId { get; init; } = $"{Environment.ProcessId}-{Guid.NewGuid():N}";
}
