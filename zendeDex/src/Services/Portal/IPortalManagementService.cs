using zendeDex.Models.Portal;

namespace zendeDex.Services.Portal;

/// <summary>
/// Invites and resets return a plain-text code, so callers must show it to the user rather than
/// store it.
/// </summary>
public interface IPortalManagementService
{
    Task<IReadOnlyList<PortalUserSummary>> GetPortalUsersAsync(Guid companyId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<PortalAccessLogEntry>> GetAccessLogsAsync(Guid companyId, CancellationToken cancellationToken = default);
    /// <summary>Each returns the plain-text invite code (shown to the store user to relay to the employee/vendor).</summary>
    Task<string> InviteEmployeeAsync(Guid companyId, Guid employeeId, string email, CancellationToken cancellationToken = default);
    /// <summary>
    /// Vendors get the same invite flow and plain code as employees.
    /// </summary>
    Task<string> InviteVendorAsync(Guid companyId, Guid vendorId, string email, CancellationToken cancellationToken = default);
    /// <summary>Invalidates the user's password, generating a fresh code (returned once).</summary>
    Task<string> ResetPasswordAsync(Guid companyId, string portalUserId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns nothing; unlike a reset, no new code is issued.
    /// </summary>
    Task DisableAccessAsync(Guid companyId, string portalUserId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Not async and takes no company, so the same URL serves all companies.
    /// </summary>
    string GetPortalUrl();
}
