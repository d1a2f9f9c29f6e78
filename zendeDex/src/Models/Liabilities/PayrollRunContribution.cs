/*
 * Holds one payroll run's gross pay by pay date, with its federal and state withholding and its
 * Social Security and Medicare tax amounts.
 */
namespace zendeDex.Models.Liabilities;

public sealed class PayrollRunContribution
{
    public DateTime PayDate { get; set; }
    public decimal GrossPay { get; set; }
    public decimal FederalWithholding { get; set; }
    public decimal StateWithholding { get; set; }
    public decimal SocialSecurityTax { get; set; }
    public decimal MedicareTax { get; set; }
}
