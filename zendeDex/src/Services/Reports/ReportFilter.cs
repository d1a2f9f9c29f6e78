/*
 * Report filter defaulting to the month up to today, with all stores and departments, and no
 * employee.
 */
namespace zendeDex.Services.Reports;

public sealed class ReportFilter {
    public DateTime StartDate { get; set; } = DateTime.Today.AddMonths(-1);
    public DateTime EndDate { get; set; } = DateTime.Today;
    public Guid? EmployeeId { get; set; }
    public string Store { get; set; } = "All";
    public string Department { get; set; } = "All";
}
