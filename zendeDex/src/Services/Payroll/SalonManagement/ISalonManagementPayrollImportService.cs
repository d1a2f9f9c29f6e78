/*
 * Declares salon management payroll import: resolve a connection from the company, get a payload
 * from the API for a period or by parsing exported JSON, then match it to payroll employees.
 */
using zendeDex.Models;

namespace zendeDex.Services.Payroll.SalonManagement;

public interface ISalonManagementPayrollImportService
{
    SalonManagementConnection ResolveConnection(Company company);

    Task<SalonPayrollExportPayload> FetchFromApiAsync(
        SalonManagementConnection connection,
        DateTime periodStart,
        DateTime periodEnd,
        CancellationToken cancellationToken = default);

    SalonPayrollExportPayload ParseExportFile(string json);

    SalonPayrollImportResult MatchEmployees(
        IReadOnlyList<Employee> payrollEmployees,
        SalonPayrollExportPayload payload,
        ISet<string> enabledPayrollFieldKeys);
}
