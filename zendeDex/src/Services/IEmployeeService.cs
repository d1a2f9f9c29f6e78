/*
 * Reads and writes employees and their related records: tax setup, leave balances, notes,
 * documents, emergency contacts, audit logs and direct-deposit accounts. Every member takes a
 * company id first, so all employee data is addressed within one company. Single-record reads
 * return a nullable result, and collection reads return read-only lists.
 */
namespace zendeDex.Services;
using zendeDex.Models;

public interface IEmployeeService
{
    Task<IReadOnlyList<Employee>> GetAllAsync(Guid companyId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns null rather than throwing when the employee is not found in that company.
    /// </summary>
    Task<Employee?> GetByIdAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Null means the employee has no saved tax setup.
    /// </summary>
    Task<EmployeeTaxSetup?> GetTaxSetupAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);

    Task<EmployeeLeaveBalances?> GetLeaveBalancesAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<EmployeePerformanceNote>> GetPerformanceNotesAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<EmployeeDocument>> GetDocumentsAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<EmployeeEmergencyContact>> GetEmergencyContactsAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Audit entries can only be added and read; the interface has no update or delete for them.
    /// </summary>
    Task<IReadOnlyList<EmployeeAuditLog>> GetAuditLogsAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Direct-deposit accounts use a fully qualified type name because they belong to another
    /// models namespace.
    /// </summary>
    Task<IReadOnlyList<zendeDex.Models.DirectDeposit.DirectDepositAccount>> GetDirectDepositAccountsAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adding an employee is separate from saving their tax setup and balances, which are written
    /// through their own calls.
    /// </summary>
    Task AddAsync(Guid companyId, Employee employee, CancellationToken cancellationToken = default);

    Task UpdateAsync(Guid companyId, Employee employee, CancellationToken cancellationToken = default);

    /// <summary>
    /// Tax setup, leave balances, emergency contacts and deposit accounts use Save methods. Notes,
    /// documents and audit logs only have Add methods.
    /// </summary>
    Task SaveTaxSetupAsync(Guid companyId, EmployeeTaxSetup taxSetup, CancellationToken cancellationToken = default);

    Task SaveLeaveBalancesAsync(Guid companyId, EmployeeLeaveBalances balances, CancellationToken cancellationToken = default);
    Task AddPerformanceNoteAsync(Guid companyId, EmployeePerformanceNote note, CancellationToken cancellationToken = default);
    Task AddDocumentAsync(Guid companyId, EmployeeDocument document, CancellationToken cancellationToken = default);
    Task SaveEmergencyContactAsync(Guid companyId, EmployeeEmergencyContact contact, CancellationToken cancellationToken = default);
    Task SaveDirectDepositAccountAsync(Guid companyId, zendeDex.Models.DirectDeposit.DirectDepositAccount account, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes only the company and the account id, with no employee id, so the account id alone
    /// identifies the row inside the company.
    /// </summary>
    Task DeleteDirectDepositAccountAsync(Guid companyId, Guid accountId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Like the deposit-account delete, this is keyed by company and contact id without an employee
    /// id.
    /// </summary>
    Task DeleteEmergencyContactAsync(Guid companyId, Guid contactId, CancellationToken cancellationToken = default);
    Task AddAuditLogAsync(Guid companyId, EmployeeAuditLog log, CancellationToken cancellationToken = default);

    /// <summary>
    /// Whether related records are removed with the employee is left to the implementation.
    /// </summary>
    Task DeleteAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Saves the salon nail tech ID for an employee.
    /// </summary>
    Task SetSalonNailTechIdAsync(Guid companyId, Guid employeeId, int nailTechId, CancellationToken cancellationToken = default);
}
