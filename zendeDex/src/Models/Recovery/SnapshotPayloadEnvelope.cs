using zendeDex.Models.Benefits;
using zendeDex.Models.Payroll;
using zendeDex.Models.Versioning;

namespace zendeDex.Models.Recovery;

/// <summary>
/// The data a version snapshot captures, serialised as its payload. The singular members hold a
/// one-employee or one-batch snapshot; the lists hold the company-wide scopes.
/// </summary>
public class SnapshotPayloadEnvelope
{
    public Guid CompanyId { get; set; }
    public SnapshotType SnapshotType { get; set; }
    public Company? Company { get; set; }
    public AppSettings? Settings { get; set; }
    public Employee? Employee { get; set; }
    public EmployeeTaxSetup? EmployeeTaxSetup { get; set; }
    public EmployeeLeaveBalances? EmployeeLeaveBalance { get; set; }
    public List<EmployeeBenefitEnrollment>? EmployeeBenefits { get; set; }
    public List<Employee>? Employees { get; set; }
    public List<EmployeeTaxSetup>? EmployeeTaxSetups { get; set; }
    public List<EmployeeLeaveBalances>? EmployeeLeaveBalances { get; set; }
    public List<EmployeeBenefitEnrollment>? EmployeeBenefitEnrollments { get; set; }
    public PayrollBatch? PayrollBatch { get; set; }
    public List<PayrollBatch>? PayrollBatches { get; set; }
    public List<Paycheck>? Paychecks { get; set; }
}
