using System.ComponentModel.DataAnnotations.Schema;

namespace zendeDex.Models.Benefits;

public class BenefitContributionTransaction
{
    public Guid TransactionId { get; set; }
    public DateTime CreatedAt { get; set; }
    public decimal EmployeeContributionAmount { get; set; }
    public decimal EmployerContributionAmount { get; set; }
    public Guid EnrollmentId { get; set; }
    public bool IsPostTax { get; set; }
    public bool IsPreTax { get; set; }
    public DateTime PayDate { get; set; }
    public Guid PayrollBatchId { get; set; }

    /// <summary>
    /// NotMapped aliases over stored columns; writing one writes the column it wraps.
    /// </summary>
    [NotMapped]
    public decimal EmployeeAmount { get => EmployeeContributionAmount; set => EmployeeContributionAmount = value; }
    [NotMapped]
    public decimal EmployerAmount { get => EmployerContributionAmount; set => EmployerContributionAmount = value; }
    [NotMapped]
    public decimal Total => EmployeeContributionAmount + EmployerContributionAmount;
    [NotMapped]
    public DateTime PayPeriodDate { get => PayDate; set => PayDate = value; }
    /// <summary>
    /// Neither stored nor an alias, so a reloaded row reads Guid.Empty here until code sets it.
    /// </summary>
    [NotMapped]
    public Guid EmployeeId { get; set; }
}
