/*
 * Computes a 0–100 compliance score for one company by starting at 50 and adding or subtracting
 * weighted factors. The inputs are a year of liabilities, payment history, submission failures and
 * state filings, plus active alerts and the next-day deposit check. AddFactor both records each
 * factor and moves the running score, so the listed impacts add up to the score change before
 * clamping. The clamped, rounded score is mapped to a risk level and saved to
 * ComplianceScoreHistory. Only after that save is the trend read back, so the new score is one of
 * the points it compares.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Compliance;
using zendeDex.Models.Liabilities;
using zendeDex.Models.Reminders;
using zendeDex.Models.StateFiling;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Compliance;

public sealed class ComplianceScoringService : IComplianceScoringService
{
    private readonly IPayrollLiabilityService _liabilityService;
    private readonly IDepositFrequencyEngine _depositFrequencyEngine;
    private readonly IReminderEngineService _reminderEngineService;
    private readonly IDbContextFactory<AppDbContext> _contextFactory;

    public ComplianceScoringService(
        IPayrollLiabilityService liabilityService,
        IDepositFrequencyEngine depositFrequencyEngine,
        IReminderEngineService reminderEngineService,
        IDbContextFactory<AppDbContext> contextFactory)
    {
        _liabilityService = liabilityService;
        _depositFrequencyEngine = depositFrequencyEngine;
        _reminderEngineService = reminderEngineService;
        _contextFactory = contextFactory;
    }

    /// <summary>
    /// All database reads, the history insert and the trend query share the single context opened
    /// below. Liabilities are fetched for the 365 days ending today, while the database queries
    /// only bound the start of that window.
    /// </summary>
    public async Task<ComplianceScore> CalculateComplianceScoreAsync(Guid companyId, DateTime today, CancellationToken cancellationToken = default)
    {
        var day = today.Date;
        var factors = new List<ComplianceFactor>();
        // The seven bonuses can add at most 80, for 130 before clamping. Penalties scale with
        // counts, so a few failures can push the raw score well below zero.
        var score = 50m;

        var liabilities = await _liabilityService.GetLiabilitiesAsync(companyId, new DateRange(day.AddDays(-365), day), cancellationToken);

        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var paymentHistory = await db.PaymentHistory.AsNoTracking()
            .Where(p => p.CompanyId == companyId && p.Timestamp >= day.AddDays(-365))
            .Select(p => new PaymentHistorySnapshot
            {
                JurisdictionType = p.JurisdictionType,
                Status = p.Status,
                RawResponse = p.RawResponse,
                Timestamp = p.Timestamp
            })
            .ToListAsync(cancellationToken);

        var activeAlerts = await _reminderEngineService.GetActiveAlertsAsync(companyId, cancellationToken);

        var submissionFailures = await db.SubmissionHistory.AsNoTracking()
            .CountAsync(s => s.CompanyId == companyId && !s.Success && s.Timestamp >= day.AddDays(-365), cancellationToken);

        var stateFilings = await db.StateFilingHistory.AsNoTracking()
            .Where(f => f.CompanyId == companyId && f.Timestamp >= day.AddDays(-365))
            .ToListAsync(cancellationToken);

        var nextDayRequired = await _depositFrequencyEngine.IsNextDayDepositRequiredAsync(companyId, day, cancellationToken);

        // Despite its name this list holds Form941Quarterly liabilities. The bonus needs at least
        // one such liability, so a company with none gets nothing here rather than a free +20.
        var weeklyFederal = liabilities
            .Where(l => l.JurisdictionType == LiabilityJurisdictionType.Federal && l.LiabilityType == PayrollLiabilityType.Form941Quarterly)
            .ToList();
        if (weeklyFederal.Count > 0 && weeklyFederal.All(IsOnTimePaid))
        {
            AddFactor(factors, "On-time 941 deposits/quarter liabilities", ComplianceFactorSeverity.Low, 20, ref score);
        }

        var annualFederal = liabilities
            .Where(l => l.JurisdictionType == LiabilityJurisdictionType.Federal && l.LiabilityType == PayrollLiabilityType.Form940Annual)
            .ToList();
        if (annualFederal.Count > 0 && annualFederal.All(IsOnTimePaid))
        {
            AddFactor(factors, "On-time 940 filing/payment", ComplianceFactorSeverity.Low, 10, ref score);
        }

        var filingAlerts = activeAlerts.Where(a => a.AlertType is "Filing" or "YearEnd").ToList();
        // With no filing alerts at all, Any returns false and the +10 is granted. An alert with a
        // null DueDate never compares as earlier than today, so it never counts as late here or at
        // the count below.
        if (!filingAlerts.Any(a => a.DueDate?.Date < day))
        {
            AddFactor(factors, "No late filing alerts in active set", ComplianceFactorSeverity.Low, 10, ref score);
        }

        var lateNextDay = liabilities.Count(l => l.IsNextDayRequired && !IsOnTimePaid(l)
            && (l.Status == PayrollLiabilityStatus.Overdue || l.Status == PayrollLiabilityStatus.Paid));
        // A next-day deposit required for today adds one to the violation count on top of the
        // overdue or underpaid next-day liabilities.
        if (nextDayRequired)
        {
            lateNextDay++;
        }

        if (lateNextDay > 0)
        {
            // Each violation costs 20 with no cap. For example, two underpaid next-day liabilities
            // plus a required deposit today give a count of 3 and an impact of -60.
            AddFactor(factors, $"Next-day deposit violations: {lateNextDay}", ComplianceFactorSeverity.High, -20 * lateNextDay, ref score);
        }

        // These overdue 941 liabilities are charged again by the flat -15 for any overdue
        // liability below. An overdue next-day 941 liability therefore costs -20, -10 and -15, and
        // it also blocks the final bonus.
        var lateFederalDeposits = weeklyFederal.Count(l => l.Status == PayrollLiabilityStatus.Overdue);

        if (lateFederalDeposits > 0)
        {
            AddFactor(factors, $"Late federal deposits: {lateFederalDeposits}", ComplianceFactorSeverity.High, -10 * lateFederalDeposits, ref score);
        }

        var lateFilingsFederal = filingAlerts.Count(a => a.DueDate?.Date < day);
        if (lateFilingsFederal > 0)
        {
            AddFactor(factors, $"Late filing reminders present: {lateFilingsFederal}", ComplianceFactorSeverity.High, -10 * lateFilingsFederal, ref score);
        }

        var weeklyStateOnTime = liabilities
            .Where(l => l.JurisdictionType == LiabilityJurisdictionType.State && l.LiabilityType == PayrollLiabilityType.StateWithholding)
            .ToList();
        if (weeklyStateOnTime.Count > 0 && weeklyStateOnTime.All(IsOnTimePaid))
        {
            AddFactor(factors, "On-time state withholding payments", ComplianceFactorSeverity.Low, 10, ref score);
        }

        var quarterlyStateOnTime = liabilities
            .Where(l => l.JurisdictionType == LiabilityJurisdictionType.State && l.LiabilityType == PayrollLiabilityType.Suta)
            .ToList();
        if (quarterlyStateOnTime.Count > 0 && quarterlyStateOnTime.All(IsOnTimePaid))
        {
            AddFactor(factors, "On-time SUTA payments", ComplianceFactorSeverity.Low, 10, ref score);
        }

        var lateStateDeposits = liabilities.Count(l => l.JurisdictionType == LiabilityJurisdictionType.State && l.Status == PayrollLiabilityStatus.Overdue);
        if (lateStateDeposits > 0)
        {
            AddFactor(factors, $"Late state payments/liabilities: {lateStateDeposits}", ComplianceFactorSeverity.High, -10 * lateStateDeposits, ref score);
        }

        // A failed state payment is counted again in the general payment-failure count below. Each
        // one therefore costs -15 here and -20 there, -35 in total.
        var stateFailedPayments = paymentHistory.Count(p => p.JurisdictionType == PaymentJurisdictionType.State && p.Status == PaymentScheduleStatus.Failed);
        if (stateFailedPayments > 0)
        {
            AddFactor(factors, $"State payment failures: {stateFailedPayments}", ComplianceFactorSeverity.High, -15 * stateFailedPayments, ref score);
        }

        var failedLiabilities = liabilities.Count(l => l.Status == PayrollLiabilityStatus.Overdue);
        if (failedLiabilities > 0)
        {
            // Unlike the other penalties this one is a flat -15, whether one liability or ten are
            // overdue.
            AddFactor(factors, $"Outstanding overdue liabilities: {failedLiabilities}", ComplianceFactorSeverity.High, -15, ref score);
        }

        var paymentFailures = paymentHistory.Count(p => p.Status == PaymentScheduleStatus.Failed);
        if (paymentFailures > 0)
        {
            AddFactor(factors, $"Payment failures: {paymentFailures}", ComplianceFactorSeverity.High, -20 * paymentFailures, ref score);
        }

        if (submissionFailures > 0)
        {
            AddFactor(factors, $"Rejected filings/submissions: {submissionFailures}", ComplianceFactorSeverity.High, -20 * submissionFailures, ref score);
        }

        // Every non-rejected filing falls into exactly one of on-time or late, and rejected ones
        // are only counted separately. The on-time bonus is a flat +10 however many filings
        // qualify, while late and rejected filings are charged per filing.
        var onTimeStateFilings = stateFilings.Count(f => f.Timestamp.Date <= ResolveStateFilingDueDate(f) && f.Status != StateFilingStatus.Rejected);
        var lateStateFilings = stateFilings.Count(f => f.Timestamp.Date > ResolveStateFilingDueDate(f) && f.Status != StateFilingStatus.Rejected);
        var rejectedStateFilings = stateFilings.Count(f => f.Status == StateFilingStatus.Rejected);

        if (onTimeStateFilings > 0)
        {
            AddFactor(factors, $"On-time state filings: {onTimeStateFilings}", ComplianceFactorSeverity.Low, 10, ref score);
        }

        if (lateStateFilings > 0)
        {
            AddFactor(factors, $"Late state filings: {lateStateFilings}", ComplianceFactorSeverity.High, -10 * lateStateFilings, ref score);
        }

        if (rejectedStateFilings > 0)
        {
            AddFactor(factors, $"Rejected state filings: {rejectedStateFilings}", ComplianceFactorSeverity.High, -20 * rejectedStateFilings, ref score);
        }

        // A payment whose raw response contains "rejected" in any letter case blocks this bonus
        // even if its status is not Failed. A null response is treated as empty.
        var allOnTime = !liabilities.Any(l => l.Status == PayrollLiabilityStatus.Overdue)
            && !paymentHistory.Any(p => p.Status == PaymentScheduleStatus.Failed || (p.RawResponse ?? string.Empty).Contains("rejected", StringComparison.OrdinalIgnoreCase))
            && !activeAlerts.Any(a => a.Severity == ReminderSeverity.Critical);

        if (allOnTime)
        {
            AddFactor(factors, "No major issues detected in recent window", ComplianceFactorSeverity.Low, 10, ref score);
        }

        // Clamping comes before rounding, so a raw score of 130 is stored as 100 and one of -40 as
        // 0.
        score = Math.Clamp(score, 0m, 100m);
        var finalScore = (int)Math.Round(score, MidpointRounding.AwayFromZero);
        var riskLevel = ResolveRisk(finalScore);

        // The new row must be saved before ResolveTrendAsync runs, because the trend is read from
        // this same table.
        db.ComplianceScoreHistory.Add(new ComplianceScoreHistory
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            Score = finalScore,
            Timestamp = DateTime.UtcNow
        });
        await db.SaveChangesAsync(cancellationToken);

        var trend = await ResolveTrendAsync(db, companyId, cancellationToken);

        return new ComplianceScore
        {
            Score = finalScore,
            RiskLevel = riskLevel,
            Trend = trend,
            Factors = factors.OrderBy(f => f.WeightImpact).ToList(),
            LastCalculated = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Only status and amount are checked, not any dates. A Paid liability whose AmountPaid is
    /// below AmountDue counts as not on time.
    /// </summary>
    private static bool IsOnTimePaid(PayrollLiabilitySummary l)
    {
        return l.Status == PayrollLiabilityStatus.Paid && l.AmountPaid >= l.AmountDue;
    }

    /// <summary>
    /// The impact is added to the score unrounded. The rounded copy in WeightImpact is only what
    /// callers see.
    /// </summary>
    private static void AddFactor(List<ComplianceFactor> factors, string description, ComplianceFactorSeverity severity, decimal impact, ref decimal score)
    {
        factors.Add(new ComplianceFactor
        {
            Description = description,
            Severity = severity,
            WeightImpact = Math.Round(impact, 2, MidpointRounding.AwayFromZero)
        });

        score += impact;
    }

    /// <summary>
    /// Bands are 90–100 Low, 70–89 Medium, 50–69 High and below 50 Critical. A company with no
    /// factors at all stays at 50 and lands in High.
    /// </summary>
    private static ComplianceRiskLevel ResolveRisk(int score)
    {
        if (score >= 90) return ComplianceRiskLevel.Low;
        if (score >= 70) return ComplianceRiskLevel.Medium;
        if (score >= 50) return ComplianceRiskLevel.High;
        return ComplianceRiskLevel.Critical;
    }

    /// <summary>
    /// The query takes the six newest scores and re-sorts them oldest first, but only the last
    /// three decide the result. Fewer than three stored scores always gives Stable. For example,
    /// 60, 80, 75 is not strictly rising and spans 20, so it is Declining even though it ends above
    /// where it started.
    /// </summary>
    private static async Task<ComplianceTrend> ResolveTrendAsync(AppDbContext db, Guid companyId, CancellationToken cancellationToken)
    {
        var scores = await db.ComplianceScoreHistory
            .AsNoTracking()
            .Where(h => h.CompanyId == companyId)
            .OrderByDescending(h => h.Timestamp)
            .Take(6)
            .OrderBy(h => h.Timestamp)
            .Select(h => h.Score)
            .ToListAsync(cancellationToken);

        if (scores.Count < 3)
        {
            return ComplianceTrend.Stable;
        }

        var recent = scores.TakeLast(3).ToList();
        if (recent[0] < recent[1] && recent[1] < recent[2])
        {
            return ComplianceTrend.Improving;
        }

        // This is reached only when the three scores are not strictly rising, so a spread of up to
        // 3 points is treated as flat.
        if (recent.Max() - recent.Min() <= 3)
        {
            return ComplianceTrend.Stable;
        }

        return ComplianceTrend.Declining;
    }

    /// <summary>
    /// A period string is turned into a due date on the last day of the month after the period
    /// ends. "2024-Q2" ends June 30 and is due July 31, "2024-03" is due April 30, and "2024" is
    /// due January 31 of 2025.
    /// </summary>
    private static DateTime ResolveStateFilingDueDate(StateFilingHistory filing)
    {
        var period = filing.Period?.Trim() ?? string.Empty;

        if (period.Contains("-Q", StringComparison.OrdinalIgnoreCase))
        {
            var parts = period.Split("-Q", StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2
                && int.TryParse(parts[0], out var year)
                && int.TryParse(parts[1], out var quarter)
                && quarter is >= 1 and <= 4)
            {
                var endMonth = quarter * 3;
                var lastMonthEnd = new DateTime(year, endMonth, DateTime.DaysInMonth(year, endMonth));
                // Going to the first of the period's last month, adding two months and stepping
                // back one day gives the end of the following month. This holds whatever the
                // lengths of the months involved.
                return new DateTime(lastMonthEnd.Year, lastMonthEnd.Month, 1).AddMonths(2).AddDays(-1);
            }
        }

        // A seven-character period is read as year, any separator character, then a two-digit
        // month. For "2024-03", the first four characters give 2024 and characters from index 5
        // give 03.
        if (period.Length == 7 && int.TryParse(period[..4], out var periodYear))
        {
            var monthPart = period[5..];
            if (int.TryParse(monthPart, out var month) && month is >= 1 and <= 12)
            {
                var monthEnd = new DateTime(periodYear, month, DateTime.DaysInMonth(periodYear, month));
                return new DateTime(monthEnd.Year, monthEnd.Month, 1).AddMonths(2).AddDays(-1);
            }
        }

        if (period.Length == 4 && int.TryParse(period, out var taxYear))
        {
            return new DateTime(taxYear + 1, 1, 31);
        }

        // When the period cannot be parsed, the filing's own timestamp date is used. Such a filing
        // therefore always counts as on time in the comparisons above.
        return filing.Timestamp.Date;
    }
}
