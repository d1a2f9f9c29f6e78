namespace zendeDex.Services;
using zendeDex.Models;

/// <summary>
/// Company catalog operations; every method takes a company id except listing and adding.
/// </summary>
public interface ICompanyService
{
    Task<IReadOnlyList<Company>> GetAllAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a non-nullable Company, unlike IEmployeeService.GetByIdAsync, so a missing id cannot
    /// be signalled with null.
    /// </summary>
    Task<Company> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<Company> AddAsync(Company company, CancellationToken cancellationToken = default);
    Task UpdateAsync(Company company, CancellationToken cancellationToken = default);
    /// <summary>Optional embedded signature image for paper checks (empty clears).</summary>
    Task SaveCheckSignaturePngAsync(Guid companyId, byte[] signaturePngBytes, CancellationToken cancellationToken = default);
    /// <summary>Real writable check facsimile tuning (+/− around defaults in printing engines).</summary>
    Task UpdateCheckPrintAppearanceAsync(
        Guid companyId,
        int checkSignatureScalePercent,
        int checkFaceFontScalePercent,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns false when the passcode does not match the stored one for this company.
    /// </summary>
    Task<bool> ValidatePasscodeAsync(Guid id, string passcode, CancellationToken cancellationToken = default);
    /// <summary>
    /// requireOnOpen controls whether the passcode is asked for each time the company is opened.
    /// </summary>
    Task SetPasscodeAsync(Guid id, string passcode, bool requireOnOpen, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<CompanyDocument>> GetDocumentsAsync(Guid companyId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<CompanyAuditLog>> GetAuditLogsAsync(Guid companyId, CancellationToken cancellationToken = default);
    Task AddDocumentAsync(CompanyDocument document, CancellationToken cancellationToken = default);
    /// <summary>
    /// Audit entries are only added here; this interface has no way to edit or remove them.
    /// </summary>
    Task AddAuditLogAsync(CompanyAuditLog log, CancellationToken cancellationToken = default);
    /// <summary>Delete a company and its companion SQLite file.</summary>
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Re-parent a company record to the currently signed-in account.
    /// Useful for device-bootstrap flows where a store database was discovered
    /// but company rows must be owned by the current account before opening.
    /// </summary>
    Task<bool> AttachToCurrentAccountAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Adds a minimal <see cref="Company"/> row for an on-disk companion DB when the main catalog
    /// (e.g. <c>payroll_users.db</c>) no longer lists it (e.g. backup restore on a new <c>AppDataDirectory</c>).
    /// </summary>
    Task<Company> RegisterOrphanDatabaseAsync(Guid id, string displayName, CancellationToken cancellationToken = default);
}
