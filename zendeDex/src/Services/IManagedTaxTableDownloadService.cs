/*
 * Downloads managed tax tables for a year, stages them, and reports the last download status.
 */
namespace zendeDex.Services;

public interface IManagedTaxTableDownloadService
{
    /// <summary>
    /// Null for the state code leaves the scope to the implementation.
    /// </summary>
    Task<ManagedTaxDownloadResult> DownloadAndStageAsync(
        int year,
        string? stateCodeOrFederal = null,
        CancellationToken cancellationToken = default);

    Task<ManagedTaxDownloadStatus> ReadLastStatusAsync(CancellationToken cancellationToken = default);
}
