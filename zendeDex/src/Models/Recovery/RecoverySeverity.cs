/*
 * Three severity levels, rising from Info to Critical, for recovery findings.
 */
namespace zendeDex.Models.Recovery;

public enum RecoverySeverity
{
    Info,
    Warning,
    Critical
}
