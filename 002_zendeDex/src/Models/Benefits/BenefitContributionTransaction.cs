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
}
