/*
 * Declares payroll corrections for an employee: list them, save a draft, and finalize, which takes
 * the correction together with its correction paycheck and correction batch.
 */
using zendeDex.Models.Payroll;

namespace zendeDex.Services.Payroll;

public interface IPayrollCorrectionService
{
    Task<IReadOnlyList<PayrollCorrection>> GetEmployeeCorrectionsAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);
    Task<PayrollCorrection> SaveDraftAsync(Guid companyId, PayrollCorrection correction, CancellationToken cancellationToken = default);
    Task<PayrollCorrection> FinalizeAsync(Guid companyId, PayrollCorrection correction, zendeDex.Models.Paycheck correctionPaycheck, PayrollBatch correctionBatch, CancellationToken cancellationToken = default);
}
