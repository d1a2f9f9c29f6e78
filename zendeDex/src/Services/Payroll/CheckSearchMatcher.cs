using System.Globalization;
using zendeDex.Models;

namespace zendeDex.Services.Payroll;

/// <summary>
/// The paycheck search of the history and reprint screens: a query matches when it occurs, ignoring
/// case, in the check number, employee name, pay date or period (short date or yyyy-MM-dd), gross or
/// net amount, relation label, or the void/direct deposit status.
/// </summary>
public static class CheckSearchMatcher
{
    public sealed record CheckSearchTarget(IReadOnlyList<string> Texts)
    {
        public static CheckSearchTarget FromPaycheck(Paycheck paycheck, string? employeeName, string? relationLabel)
        {
            var culture = CultureInfo.CurrentCulture;
            var texts = new List<string?>
            {
                paycheck.CheckNumber?.ToString(CultureInfo.InvariantCulture),
                employeeName,
                paycheck.PayDate.ToString("d", culture),
                paycheck.PayDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                paycheck.PeriodStart.ToString("d", culture),
                paycheck.PeriodEnd.ToString("d", culture),
                paycheck.GrossPay.ToString("N2", culture),
                paycheck.NetPay.ToString("N2", culture),
                paycheck.GrossPay.ToString("0.00", CultureInfo.InvariantCulture),
                paycheck.NetPay.ToString("0.00", CultureInfo.InvariantCulture),
                relationLabel,
                paycheck.IsVoid ? "void" : null,
                paycheck.IsDirectDeposit ? "direct deposit" : "check"
            };
            return new CheckSearchTarget(texts.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x!).ToList());
        }
    }

    public static bool Matches(string query, CheckSearchTarget target)
    {
        var q = query.Trim();
        return q.Length == 0 || target.Texts.Any(t => t.Contains(q, StringComparison.OrdinalIgnoreCase));
    }
}
