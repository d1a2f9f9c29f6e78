using System.Text.Json;
using zendeDex.Models.Audit;
using zendeDex.Models.Security;

namespace zendeDex.Services.Security;

/// <summary>
/// Role-based capability checks for the workspace access role kept in settings
/// (<see cref="Models.AppSettings.ClientConsoleRole"/>), and the audit rows that record each check.
/// </summary>
public sealed class AppAuthorizationService
{
    /// <summary>Maps a stored role name (any case; "Administrator" is Admin) to a role; blank or unknown names give Unknown.</summary>
    public AppUserRole ResolveRole(string? role)
        => string.Equals((role ?? string.Empty).Trim(), "Administrator", StringComparison.OrdinalIgnoreCase) ? AppUserRole.Admin
           : Enum.TryParse<AppUserRole>((role ?? string.Empty).Trim(), ignoreCase: true, out var parsed)
           && Enum.IsDefined(parsed)
            ? parsed
            : AppUserRole.Unknown;

    public bool CanAccess(AppCapability capability, AppUserRole role)
        => capability switch
        {
            AppCapability.AskAiAssistant => role is AppUserRole.Owner or AppUserRole.Admin or AppUserRole.Manager or AppUserRole.Accountant,
            AppCapability.ManagementOperations => role is AppUserRole.Owner or AppUserRole.Admin or AppUserRole.Manager or AppUserRole.Accountant,
            AppCapability.ClientConsoleBulkActions => role is AppUserRole.Owner or AppUserRole.Admin or AppUserRole.Accountant,
            AppCapability.CompanySwitch => role is not (AppUserRole.Client or AppUserRole.Unknown),
            // Granted to the roles that may only look: reviewers, clients and unresolved roles.
            AppCapability.ReadOnlyWorkspace => role is AppUserRole.Reviewer or AppUserRole.Client or AppUserRole.Unknown,
            _ => false
        };

    public string ToDisplayLabel(AppUserRole role) => role.ToString();

    /// <summary>An audit row recording one allowed or denied policy check.</summary>
    public AuditTrailEntry BuildPolicyAuditEntry(
        Guid companyId,
        string module,
        string action,
        AppCapability capability,
        string? role,
        bool allowed)
    {
        var resolved = ResolveRole(role);
        return new AuditTrailEntry
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            TimestampUtc = DateTime.UtcNow,
            UserId = Environment.UserName,
            UserName = Environment.UserName,
            UserRole = role ?? string.Empty,
            Module = module,
            ActionType = "AuthorizationPolicy:" + action,
            EntityType = nameof(AppCapability),
            EntityId = capability.ToString(),
            StoreLocation = "Main",
            DeviceId = Environment.MachineName,
            IpAddress = "127.0.0.1",
            SessionId = string.Empty,
            RiskLevel = allowed ? "Low" : "High",
            RiskScore = allowed ? 0 : 60,
            Reference = allowed ? "Allowed" : "Denied",
            SourceTransactionId = string.Empty,
            SourceLedgerEntryId = string.Empty,
            OldValuesJson = "{}",
            NewValuesJson = JsonSerializer.Serialize(new { capability = capability.ToString(), role, resolvedRole = resolved.ToString(), allowed }),
            FieldChangesJson = "[]"
        };
    }
}
