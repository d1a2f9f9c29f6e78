/*
 * Estimates back pay owed after a rate increase over a date range, along with its net after
 * supplemental tax. For hourly and hybrid employees, the rate difference is multiplied by
 * timesheet hours. For everyone else, it is multiplied by the fraction of a year covered by the
 * range. The gross is rounded to cents and passed to the payroll calculator, which supplies the
 * net.
 */
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Services.TimeTracking;

namespace zendeDex.Services.Payroll;

public sealed class RetroPayService(ITimesheetService timesheetService, IPayrollCalculator payrollCalculator) : IRetroPayService
{
    public async Task<RetroPayCalculationResult> CalculateRetroPayAsync(Guid companyId, Employee employee, decimal oldRate, decimal newRate, DateTime fromDate, DateTime toDate, DateTime payDate, SupplementalTaxMethod taxMethod, CancellationToken cancellationToken = default)
    {
        var rateDelta = newRate - oldRate;
        // A decrease or an unchanged rate produces an empty result, with no timesheet or tax call
        // made.
        if (rateDelta <= decimal.Zero) return new RetroPayCalculationResult();

        decimal hours;
        if (employee.PayType is PayType.Hourly or PayType.Hybrid)
        {
            var timesheet = await timesheetService.GetTimesheet(companyId, employee.Id, fromDate, toDate, cancellationToken);
            hours = timesheet.TotalRegularHours + timesheet.TotalOvertimeHours;
        }
        else
        {
            // Here "hours" holds a fraction of a year, and the range is counted inclusively with a
            // minimum of one day. For example, 10 days gives 10/365, so a 5000 delta yields
            // 136.99.
            var days = Math.Max(1, (toDate.Date - fromDate.Date).Days + 1);
            hours = days / 365m;
        }

        var gross = employee.PayType is PayType.Hourly or PayType.Hybrid
            ? Math.Round(rateDelta * hours, 2, MidpointRounding.AwayFromZero)
            : Math.Round(rateDelta * hours, 2, MidpointRounding.AwayFromZero);

        // Only NetPay is read from the supplemental calculation, and taxMethod selects how that
        // withholding is figured.
        var estimatedNet = await payrollCalculator.CalculateSupplementalPayrollAsync(employee, gross, decimal.Zero, payDate, taxMethod, cancellationToken);

        return new()
        {
            HoursConsidered = hours,
            RateDelta = rateDelta,
            GrossRetroPay = gross,
            EstimatedNetRetroPay = estimatedNet.NetPay
        };
    }
}
