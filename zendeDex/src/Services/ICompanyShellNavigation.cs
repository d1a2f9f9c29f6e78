namespace zendeDex.Services;

using zendeDex.Models;

/// <summary>
/// Actions from roster, guide, or embedded editor that must return to the hub or switch
/// shell tabs without reconstructing <see cref="TaxSnapshotViewModel"/> (avoids cold Overview on
/// every click). One instance per company shell session.
/// </summary>
public interface ICompanyShellNavigation
{
    /// <summary>
    /// Returns to the hub without rebuilding the shell view model.
    /// </summary>
    void ShowHome();

    void OpenSetupGuide();

    void ShowEmployeeList();

    /// <summary>
    /// A null employeeId opens the form for a new employee; a value opens that employee.
    /// </summary>
    void ShowAddEmployee(Guid? employeeId);

    void ShowPayrollSchedule();

    void ShowPayrollCalendar();

    void ShowPayrollLiabilities();

    void ShowRunPayroll();

    /// <summary>
    /// Opens payroll with a period and pay date already filled in.
    /// </summary>
    void ShowRunPayroll(DateTime payPeriodStart, DateTime payPeriodEnd, DateTime payDate);

    /// <summary>
    /// Opens payroll limited to the given employees.
    /// </summary>
    void ShowRunPayroll(System.Collections.Generic.IReadOnlyCollection<Guid> employeeIds);

    void ShowRunPayroll(Employee employee);

    void ShowPaycheckHistory(Guid employeeId);
}
