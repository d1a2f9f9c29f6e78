/*
 * Contract for garnishment orders and their transactions. Orders are listed per company,
 * optionally for one employee, and are saved or deleted by id. CalculateForEmployeeAsync takes
 * gross earnings and required deductions separately, along with a pay date.
 * RecordBatchTransactionsAsync records transactions from a payroll batch's paychecks, and
 * GetTransactionsAsync lists them, including remitted ones by default.
 * MarkTransactionsRemittedAsync sets one remittance status on a list of transaction ids.
 */
using zendeDex.Models;
using zendeDex.Models.Garnishments;

namespace zendeDex.Services.Garnishments;

public interface IGarnishmentCalculationService
{
    Task<IReadOnlyList<GarnishmentOrder>> GetOrdersAsync(Guid companyId, Guid? employeeId = null, CancellationToken cancellationToken = default);
    Task SaveOrderAsync(Guid companyId, GarnishmentOrder order, CancellationToken cancellationToken = default);
    Task DeleteOrderAsync(Guid companyId, Guid garnishmentId, CancellationToken cancellationToken = default);

    Task<GarnishmentCalculationResult> CalculateForEmployeeAsync(
        Guid companyId,
        Guid employeeId,
        decimal grossEarnings,
        decimal requiredDeductions,
        DateTime payDate,
        CancellationToken cancellationToken = default);

    Task RecordBatchTransactionsAsync(
        Guid companyId,
        Guid payrollBatchId,
        IReadOnlyList<Paycheck> paychecks,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<GarnishmentTransaction>> GetTransactionsAsync(
        Guid companyId,
        bool includeRemitted = true,
        CancellationToken cancellationToken = default);

    Task MarkTransactionsRemittedAsync(
        Guid companyId,
        IReadOnlyList<Guid> transactionIds,
        GarnishmentRemittanceStatus status,
        CancellationToken cancellationToken = default);
}
