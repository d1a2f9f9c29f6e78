namespace zendeDex.Models;

public class EmployeeTaxSetup
{
    public Guid EmployeeId { get; set; }
    public decimal Deductions { get; set; }
    public decimal DependentsAmount { get; set; }
    public bool Exempt { get; set; }
    public decimal ExtraWithholding { get; set; }
    public bool FederalLegacyWithholdAsSingle { get; set; }
    public string FederalW4Version { get; set; } = string.Empty;
    /// <summary>
    /// Persisted here; the Employee properties of this name are not mapped.
    /// </summary>
    public decimal FederalWithholdingAllowances { get; set; }
    /// <summary>
    /// A string here, while Employee.FederalFilingStatus uses the FilingStatus enum.
    /// </summary>
    public string FilingStatus { get; set; } = string.Empty;
    public bool MultipleJobsCheckbox { get; set; }
    public decimal OtherIncome { get; set; }
    public decimal StateExtraWithholding { get; set; }
    public string? StateTaxStatus { get; set; }
    public decimal StateWithholdingAllowances { get; set; }
    public string? W4DocumentPath { get; set; }
    public bool W4OnFile { get; set; }
}
