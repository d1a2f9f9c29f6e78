/*
 * Contract for a payroll batch's payment file: generate one for a company's batch, read a summary
 * back from a file path, and mark the batch sent with that path.
 */
using zendeDex.Models;
using zendeDex.Models.DirectDeposit;

namespace zendeDex.Services.DirectDeposit;

public interface INachaFileGenerator
{
    Task<NachaGenerationResult> GenerateFileAsync(Guid companyId, Guid payrollBatchId, CancellationToken cancellationToken = default);
    Task<NachaFileSummary> ReadSummaryAsync(string filePath, CancellationToken cancellationToken = default);
    Task MarkBatchSentAsync(Guid companyId, Guid payrollBatchId, string filePath, CancellationToken cancellationToken = default);
}
