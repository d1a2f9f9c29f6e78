/*
 * Declares readiness checks: Validate and Evaluate list issues for an employee and tax setup,
 * FixIssues returns an Employee, and HasBlockingIssues judges an issue list.
 */
using zendeDex.Models;

namespace zendeDex.Services.Payroll;

public interface IPayrollReadinessService
{
    IReadOnlyList<ReadinessIssue> Validate(Employee employee, EmployeeTaxSetup taxSetup);
    IReadOnlyList<ReadinessIssue> Evaluate(Employee employee, EmployeeTaxSetup taxSetup);
    Employee FixIssues(Employee employee);
    bool HasBlockingIssues(IReadOnlyList<ReadinessIssue> issues);
}
