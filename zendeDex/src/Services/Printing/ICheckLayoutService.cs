/*
 * Declares per-company check print layouts: load a template, read, seed and save layout snapshots,
 * apply a snapshot to a loaded root, and edit field position, text and visibility in a snapshot.
 */
using zendeDex.Models.Printing;

namespace zendeDex.Services.Printing;

public interface ICheckLayoutService
{
    /// <summary>
    /// LoadTemplate returns an untyped object, and ApplyLayout takes an object as its root.
    /// </summary>
    object LoadTemplate(string templateName);
    Task<bool> HasLayoutsAsync(Guid companyId, CancellationToken cancellationToken = default);
    Task<CheckLayoutSnapshot> GetLayoutAsync(Guid companyId, string templateName, string? printerName, CancellationToken cancellationToken = default);
    Task EnsureLayoutSeededAsync(Guid companyId, CheckLayoutSnapshot snapshot, CancellationToken cancellationToken = default);
    Task SaveLayoutAsync(Guid companyId, CheckLayoutSnapshot snapshot, CancellationToken cancellationToken = default);
    void ApplyLayout(object root, CheckLayoutSnapshot snapshot);
    void SetFieldPosition(CheckLayoutSnapshot snapshot, string fieldName, LayoutPoint point);
    void SetFieldText(CheckLayoutSnapshot snapshot, string fieldName, string text);
    void SetFieldHidden(CheckLayoutSnapshot snapshot, string fieldName, bool hidden);
}
