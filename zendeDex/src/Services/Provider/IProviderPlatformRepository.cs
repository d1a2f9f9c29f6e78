/*
 * Declares company-scoped storage for provider-platform records: filing submissions, compliance
 * alerts, employee I-9 records, tax rule version audits, ACH transfers and audit events. Filing
 * submissions and ACH transfers have separate Save and Update calls, alerts, I-9 records and rule
 * audits have only Save, and audit events are appended. ProviderReadinessStatus grades a check as
 * pass, warning or fail.
 */
using zendeDex.Models.Provider;

namespace zendeDex.Services.Provider;

public interface IProviderPlatformRepository
{
    Task SaveFilingSubmissionAsync(Guid companyId, ProviderFilingSubmission submission, CancellationToken cancellationToken = default);
    Task UpdateFilingSubmissionAsync(Guid companyId, ProviderFilingSubmission submission, CancellationToken cancellationToken = default);
    Task<ProviderFilingSubmission?> GetFilingSubmissionAsync(Guid companyId, Guid submissionId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<ProviderFilingSubmission>> ListFilingSubmissionsAsync(Guid companyId, CancellationToken cancellationToken = default);

    Task SaveComplianceAlertAsync(Guid companyId, ProviderComplianceAlert alert, CancellationToken cancellationToken = default);
    /// <summary>
    /// Lists only open alerts.
    /// </summary>
    Task<IReadOnlyList<ProviderComplianceAlert>> ListOpenComplianceAlertsAsync(Guid companyId, CancellationToken cancellationToken = default);

    Task SaveEmployeeI9Async(Guid companyId, EmployeeI9Record record, CancellationToken cancellationToken = default);
    /// <summary>
    /// I-9 records are fetched by employee id, and the result is nullable.
    /// </summary>
    Task<EmployeeI9Record?> GetEmployeeI9Async(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);

    Task SaveTaxRuleVersionAuditAsync(Guid companyId, ProviderTaxRuleVersionAudit audit, CancellationToken cancellationToken = default);
    /// <summary>
    /// Rule audits are listed for one tax year at a time.
    /// </summary>
    Task<IReadOnlyList<ProviderTaxRuleVersionAudit>> ListTaxRuleVersionAuditsAsync(Guid companyId, int taxYear, CancellationToken cancellationToken = default);

    Task SaveAchTransferAsync(Guid companyId, AchProviderTransfer transfer, CancellationToken cancellationToken = default);
    Task UpdateAchTransferAsync(Guid companyId, AchProviderTransfer transfer, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<AchProviderTransfer>> ListAchTransfersAsync(Guid companyId, Guid? payrollBatchId = null, CancellationToken cancellationToken = default);

    Task AppendAuditEventAsync(Guid companyId, ProviderAuditEvent auditEvent, CancellationToken cancellationToken = default);
    /// <summary>
    /// sinceUtc is nullable and named as UTC, so pass UTC times.
    /// </summary>
    Task<IReadOnlyList<ProviderAuditEvent>> ListAuditEventsAsync(Guid companyId, DateTime? sinceUtc, CancellationToken cancellationToken = default);
}

public enum ProviderReadinessStatus
{
    Pass,
    Warning,
    Fail
}
