/*
 * Declares retro pay calculation from an old and a new rate over a date range, paid on payDate and
 * taxed by the chosen supplemental method.
 */
using zendeDex.Models;
using zendeDex.Models.Payroll;

namespace zendeDex.Services.Payroll;

public interface IRetroPayService
{
    Task<RetroPayCalculationResult> CalculateRetroPayAsync(Guid companyId, Employee employee, decimal oldRate, decimal newRate, DateTime fromDate, DateTime toDate, DateTime payDate, SupplementalTaxMethod taxMethod, CancellationToken cancellationToken = default);
}
