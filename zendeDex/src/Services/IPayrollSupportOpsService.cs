/*
 * Records support operations per company and exports a support bundle for a date range.
 */
namespace zendeDex.Services;

public interface IPayrollSupportOpsService
{
    /// <summary>
    /// Context is optional and untyped, so any object can go with the logged operation and result.
    /// </summary>
    Task LogOperationAsync(
        Guid companyId,
        string operation,
        string result,
        object? context = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a string for the exported bundle.
    /// </summary>
    Task<string> ExportSupportBundleAsync(
        Guid companyId,
        DateTime periodStart,
        DateTime periodEnd,
        CancellationToken cancellationToken = default);
}
