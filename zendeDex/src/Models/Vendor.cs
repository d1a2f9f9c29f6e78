using zendeDex.Models.Portal;

namespace zendeDex.Models;

/// <summary>
/// A payee that can receive 1099 forms; Tin and Address are non-null but start empty.
/// </summary>
public class Vendor
{
    public Guid Id { get; set; }
    public string Address { get; set; } = string.Empty;
    public string? Email { get; set; }
    public bool IsContractor { get; set; }
    public DateTime? LastPortalAccess { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public string? Phone { get; set; }
    public PortalInviteStatus PortalInviteStatus { get; set; }
    public string? PortalUserId { get; set; }
    public string? StateIdNumber { get; set; }
    /// <summary>
    /// Required, unlike the optional contact and portal fields.
    /// </summary>
    public string Tin { get; set; } = string.Empty;
}
