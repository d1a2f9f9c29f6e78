/*
 * Sums FICA-taxable wages over paychecks, applying the Social Security wage base as a running cap
 * so only wages under it count, while Medicare and federal totals stay uncapped.
 */
using System.Linq;
using zendeDex.Models;
using zendeDex.Services.Benefits;

namespace zendeDex.Services.Payroll;

/// <summary>Shared FICA wage aggregations (cap + date filters).</summary>
public static class PayrollFicaWageTotals
{
	/// <summary>
	/// Paychecks should be in pay-date order, since the cap is used up in list order.
	/// </summary>
	public static decimal TotalCappedSocialSecurityWagesYtd(IReadOnlyList<Paycheck> chronological, decimal socialSecurityWageBase)
	{
		var running = 0m;
		foreach (var p in chronological)
		{
			var gross = PaycheckTaxableWageHelper.FicaTaxableWages(p);
			// Cap left after earlier paychecks; Math.Max holds it at zero once the base is
			// reached. Example: base 100 with checks of 60 and 60 counts 60, then 40.
			var remainingCap = Math.Max(0m, socialSecurityWageBase - running);
			var capThisRun = Math.Min(gross, remainingCap);
			running += capThisRun;
		}

		return running;
	}

	public static decimal SumCappedSocialSecurityWagesInPayDateRange(
		IReadOnlyList<Paycheck> chronological,
		DateTime inclusiveStart,
		DateTime inclusiveEnd,
		decimal socialSecurityWageBase)
	{
		var start = inclusiveStart.Date;
		var end = inclusiveEnd.Date;

		var running = 0m;
		var charted = 0m;

		foreach (var p in chronological)
		{
			var gross = PaycheckTaxableWageHelper.FicaTaxableWages(p);
			// The cap runs over every paycheck, including those before the range, so in-range
			// wages count only up to whatever base is left by then.
			var remainingCap = Math.Max(0m, socialSecurityWageBase - running);
			var capThisRun = Math.Min(gross, remainingCap);
			running += capThisRun;

			var d = p.PayDate.Date;
			if (d >= start && d <= end)
				charted += capThisRun;
		}

		return charted;
	}

	public static decimal SumMedicareWages(IEnumerable<Paycheck> pays) =>
		pays.Sum(p => PaycheckTaxableWageHelper.FicaTaxableWages(p));

	public static decimal SumFederalTaxableWages(IEnumerable<Paycheck> pays) =>
		pays.Sum(p => PaycheckTaxableWageHelper.FederalTaxableWages(p));
}
