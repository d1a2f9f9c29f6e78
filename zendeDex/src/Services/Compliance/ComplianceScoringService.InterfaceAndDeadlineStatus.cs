/*
 * Declares the four deadline statuses and the contract that scores one company's compliance as of
 * a date the caller gives.
 */
using zendeDex.Models.Compliance;

namespace zendeDex.Services.Compliance;

public enum ComplianceDeadlineStatus
{
    Scheduled,
    DueSoon,
    Overdue,
    Filed
}

public interface IComplianceScoringService
{
    Task<ComplianceScore> CalculateComplianceScoreAsync(
        Guid companyId,
        DateTime today,
        CancellationToken cancellationToken = default);
}
