/*
 * Totals one employee's year-to-date pay figures from that company's own database context. Only
 * paychecks dated in the given calendar year, on or before the cutoff pay date, and not voided are
 * read, then summed into a YtdSummary.
 */
using zendeDex.Database;
using zendeDex.Models;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services;

public class YtdCalculator : IYtdCalculator
{
    private readonly ICompanyDbContextFactory _companyDbFactory;

    public YtdCalculator(ICompanyDbContextFactory companyDbFactory)
    {
        _companyDbFactory = companyDbFactory;
    }

    public async Task<YtdSummary> GetYtdAsync(Guid companyId, Guid employeeId, int year,
        DateTime inclusiveThroughPayDate, CancellationToken cancellationToken = default)
    {
        await using var context = _companyDbFactory.CreateDbContext(companyId);
        // The rows are read without tracking, and the cutoff uses <= so a paycheck dated exactly
        // on it counts. If nothing matches, every total is zero.
        var paychecks = await context.Paychecks.AsNoTracking()
            .Where(p => p.EmployeeId == employeeId && p.PayDate.Year == year && p.PayDate <= inclusiveThroughPayDate && !p.IsVoid)
            .ToListAsync(cancellationToken);

        return new YtdSummary
        {
            Gross = paychecks.Sum(p => p.GrossPay),
            Federal = paychecks.Sum(p => p.FederalWithholding),
            State = paychecks.Sum(p => p.StateWithholding),
            Ss = paychecks.Sum(p => p.SocialSecurityTax),
            Medicare = paychecks.Sum(p => p.MedicareTax),
            BenefitEmployee = paychecks.Sum(p => p.BenefitPreTaxDeductions + p.BenefitPostTaxDeductions),
            BenefitEmployer = paychecks.Sum(p => p.EmployerBenefitContributions),
            Garnishment = paychecks.Sum(p => p.GarnishmentWithholding),
            Net = paychecks.Sum(p => p.NetPay)
        };
    }
}
