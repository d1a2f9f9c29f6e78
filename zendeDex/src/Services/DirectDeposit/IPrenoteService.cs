/*
 * Contract for the prenote state of employees' direct deposit accounts: mark one account pending,
 * mark a list of accounts sent, approve one account, and list an employee's accounts.
 */
using zendeDex.Models.DirectDeposit;

namespace zendeDex.Services.DirectDeposit;

public interface IPrenoteService
{
    Task MarkPendingAsync(Guid companyId, Guid employeeId, Guid accountId, CancellationToken cancellationToken = default);
    Task MarkSentAsync(Guid companyId, IReadOnlyList<Guid> accountIds, CancellationToken cancellationToken = default);
    Task ApproveAsync(Guid companyId, Guid employeeId, Guid accountId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<DirectDepositAccount>> GetByEmployeeAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);
}
