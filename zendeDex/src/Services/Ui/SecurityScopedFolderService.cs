/*
 * Opens access to a folder by passing its display path and optional Base64 bookmark to
 * SecurityScopedFolderAccess.TryOpen, which may return null.
 */
using zendeDex.Services.Ui;

namespace zendeDex.Services.Ui;

/// <summary>
/// Security-scoped folder helper.
/// </summary>
public sealed class SecurityScopedFolderService : ISecurityScopedFolderService
{
    public ISecurityScopedFolderAccess? BeginAccess(string displayPath, string? bookmarkBase64)
        => SecurityScopedFolderAccess.TryOpen(displayPath, bookmarkBase64);
}
