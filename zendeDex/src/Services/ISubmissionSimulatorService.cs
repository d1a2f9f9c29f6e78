/*
 * Contract for simulated submissions: two submit calls each take a zip path and return a result,
 * and submission history is recorded and listed per company.
 */
using zendeDex.Models;
using zendeDex.Models.EFile;

namespace zendeDex.Services;

public interface ISubmissionSimulatorService
{
    Task<SubmissionResult> SubmitIrsAsync(string zipPath);
    Task<SubmissionResult> SubmitNcAsync(string zipPath);
    Task RecordSubmissionAsync(SubmissionHistory history, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<SubmissionHistory>> GetSubmissionHistoryAsync(Guid companyId, CancellationToken cancellationToken = default);
}
