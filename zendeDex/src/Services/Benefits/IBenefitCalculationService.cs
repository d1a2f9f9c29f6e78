/*
 * Contract for a company's benefit plans and employee enrollments, each with get, save and delete.
 * It also covers two payroll steps: CalculateForEmployeeAsync works out a result from one
 * employee's gross pay on a pay date, and RecordBatchTransactionsAsync records transactions for a
 * payroll batch's paychecks. Enrollments are listed per employee but saved and deleted by company
 * and id.
 */
using zendeDex.Models;
using zendeDex.Models.Benefits;

namespace zendeDex.Services.Benefits;

public interface IBenefitCalculationService
{
    Task<IReadOnlyList<BenefitPlan>> GetPlansAsync(Guid companyId, CancellationToken cancellationToken = default);
    Task SavePlanAsync(Guid companyId, BenefitPlan plan, CancellationToken cancellationToken = default);
    Task DeletePlanAsync(Guid companyId, Guid benefitPlanId, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<EmployeeBenefitEnrollment>> GetEnrollmentsAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);
    Task SaveEnrollmentAsync(Guid companyId, EmployeeBenefitEnrollment enrollment, CancellationToken cancellationToken = default);
    Task DeleteEnrollmentAsync(Guid companyId, Guid enrollmentId, CancellationToken cancellationToken = default);

    Task<BenefitCalculationResult> CalculateForEmployeeAsync(
        Guid companyId,
        Guid employeeId,
        decimal grossPay,
        DateTime payDate,
        CancellationToken cancellationToken = default);

    Task RecordBatchTransactionsAsync(
        Guid companyId,
        Guid payrollBatchId,
        IReadOnlyList<Paycheck> paychecks,
        CancellationToken cancellationToken = default);
}
