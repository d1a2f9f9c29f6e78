namespace zendeDex.Models;

/// <summary>An employee's year-to-date paycheck totals (non-void checks).</summary>
public class YtdSummary
{
    /// <summary>
    /// Totals over non-void paychecks only; a voided check adds nothing here.
    /// </summary>
    public decimal Gross { get; set; }
    public decimal Federal { get; set; }
    public decimal State { get; set; }
    public decimal Ss { get; set; }
    public decimal Medicare { get; set; }
    public decimal BenefitEmployee { get; set; }
    /// <summary>
    /// The employer's benefit cost, tracked beside the employee share.
    /// </summary>
    public decimal BenefitEmployer { get; set; }
    public decimal Garnishment { get; set; }
    public decimal Net { get; set; }
}
