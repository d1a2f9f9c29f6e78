using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Deposits;
using zendeDex.Models.Liabilities;
using zendeDex.Services.Accounting;

namespace zendeDex.Services;

/// <summary>
/// Builds the payroll tax liabilities of a company from its posted paychecks: Form 941 taxes per
/// quarter, FUTA per year (both as the 941/940 reports compute them), state withholding and SUTA
/// per quarter. Payments come from PaymentHistory (matched by type and period, or by the
/// liability id a manual payment was recorded against) and adjustments from
/// PayrollLiabilityAdjustments. A liability is listed when its period overlaps the range or its
/// due date falls in it.
/// </summary>
public sealed class PayrollLiabilityService : IPayrollLiabilityService
{
    private static readonly PaymentScheduleStatus[] PaidStatuses =
        [PaymentScheduleStatus.Submitted, PaymentScheduleStatus.Accepted, PaymentScheduleStatus.Completed];

    private readonly IReportService _reportService;
    private readonly IDbContextFactory<AppDbContext> _appContextFactory;
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly ICompanyService _companyService;
    private readonly IDepositFrequencyEngine _depositFrequencyEngine;
    private bool _schemaEnsured;

    public PayrollLiabilityService(
        IReportService reportService,
        IDbContextFactory<AppDbContext> appContextFactory,
        ICompanyDbContextFactory companyDbFactory,
        ICompanyService companyService,
        IDepositFrequencyEngine depositFrequencyEngine,
        IAccountMappingService accountMappingService)
    {
        _reportService = reportService;
        _appContextFactory = appContextFactory;
        _companyDbFactory = companyDbFactory;
        _companyService = companyService;
        _depositFrequencyEngine = depositFrequencyEngine;
    }

    public async Task<List<PayrollLiabilitySummary>> GetLiabilitiesAsync(Guid companyId, DateRange range, CancellationToken cancellationToken = default)
    {
        var start = range.Start.Date;
        var end = range.End.Date;
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
            ?? throw new InvalidOperationException("Company not found.");

        // Quarters and years whose period or due date (at most a month after the period) can
        // touch the range.
        var first = QuarterOf(start.AddMonths(-1));
        var firstStart = QuarterRange(first.Year, first.Quarter).Start;
        // Paychecks are loaded from January 1 of the first year, not from the first quarter, so
        // that the FUTA check below sees every paycheck of that year. For example, a range
        // starting 2025-04-15 looks back to 2025-03-15 and starts at Q1 2025, whose April 30 due
        // date falls in the range.
        var paychecks = await DepositFrequencyEngine.LoadPostedPaychecksAsync(_companyDbFactory, companyId, new DateTime(firstStart.Year, 1, 1), end, cancellationToken);
        var (payments, adjustments) = await LoadPaymentsAndAdjustmentsAsync(companyId, cancellationToken);

        var rows = new List<PayrollLiabilitySummary>();
        var withholdingState = DepositFrequencyEngine.NormalizeState(company.State);
        // A blank SUTA state falls back to the withholding state.
        var sutaState = string.IsNullOrWhiteSpace(company.SUTAState) ? withholdingState : DepositFrequencyEngine.NormalizeState(company.SUTAState);
        // Rates above 1 are read as percentages, so 2.7 becomes 0.027 while 0.027 is kept. A rate
        // of exactly 1 stays 100%.
        var sutaRate = company.SUTARate > 1m ? company.SUTARate / 100m : company.SUTARate;

        for (var year = firstStart.Year; year <= end.Year; year++)
        {
            var federal = await _depositFrequencyEngine.GetFederal941DepositScheduleAsync(companyId, year, cancellationToken);
            var states = await _depositFrequencyEngine.GetStateDepositSchedulesAsync(companyId, year, cancellationToken);
            // Only the StateWithholding schedule is used. Without one the row shows Quarterly.
            var withholdingSchedule = states.FirstOrDefault(s => s.LiabilityType == "StateWithholding");

            for (var quarter = 1; quarter <= 4; quarter++)
            {
                var (qStart, qEnd) = QuarterRange(year, quarter);
                // The year loop covers whole years, so quarters before the first one or starting
                // after the range end are skipped.
                if (qStart < firstStart || qStart > end)
                    continue;

                var inQuarter = paychecks.Where(p => p.PayDate.Date >= qStart && p.PayDate.Date <= qEnd).ToList();
                // This period text must keep the form that PeriodRange and the liability ids
                // parse.
                var period = $"{year}-Q{quarter}";
                var due = EndOfNextMonth(qEnd);

                // The 941 report is generated only when the quarter has paychecks; otherwise
                // nothing accrues.
                var form941 = inQuarter.Count == 0 ? 0m : (await _reportService.GenerateForm941Async(companyId, year, quarter, cancellationToken)).TotalTaxLiability;
                // Next-day is flagged when the summed Form 941 tax of all paychecks sharing a pay
                // date reaches the engine's threshold.
                var nextDay = inQuarter.GroupBy(p => p.PayDate.Date).Any(g => g.Sum(DepositFrequencyEngine.Form941Tax) >= DepositFrequencyEngine.NextDayThreshold);
                // This is the earliest deposit date that is not already past. DefaultIfEmpty
                // yields default(DateTime) when there is none, which is turned into null below.
                var nextDeposit = inQuarter
                    .Select(p => DepositFrequencyEngine.DepositDueDate(p.PayDate, federal.Frequency))
                    .Where(d => d >= DateTime.Today)
                    .DefaultIfEmpty()
                    .Min();
                rows.Add(Build("FED", LiabilityJurisdictionType.Federal, PayrollLiabilityType.Form941Quarterly, period, due, form941,
                    nextDay, nextDeposit == default ? null : nextDeposit, federal.Frequency, federal.Notes, payments, adjustments));

                rows.Add(Build(withholdingState, LiabilityJurisdictionType.State, PayrollLiabilityType.StateWithholding, period, due,
                    inQuarter.Sum(p => p.StateWithholding), false, null,
                    withholdingSchedule?.Frequency ?? DepositFrequencyType.Quarterly, withholdingSchedule?.Notes ?? string.Empty, payments, adjustments));

                // SUTA is rounded per paycheck and then summed, so it can differ by cents from
                // rounding the quarter total. For example, 1000.00 gross at 0.027 gives 27.00.
                // Paychecks with zero or negative gross are ignored.
                var sutaTax = sutaRate <= 0 ? 0m : inQuarter.Where(p => p.GrossPay > 0).Sum(p => Round2(p.GrossPay * sutaRate));
                rows.Add(Build(sutaState, LiabilityJurisdictionType.State, PayrollLiabilityType.Suta, period, due, sutaTax, false, null,
                    DepositFrequencyType.Quarterly, $"SUTA at {sutaRate:P2} of gross wages, reported quarterly.", payments, adjustments));
            }

            var yearPaychecks = paychecks.Any(p => p.PayDate.Year == year);
            // FUTA is computed only for years with at least one loaded paycheck.
            var futa = yearPaychecks ? (await _reportService.GenerateForm940Async(companyId, year, cancellationToken)).TotalDue : 0m;
            rows.Add(Build("FED", LiabilityJurisdictionType.Federal, PayrollLiabilityType.Form940Annual, $"{year}-Annual",
                new DateTime(year + 1, 1, 31), futa, false, null, DepositFrequencyType.Annual,
                "FUTA is reported on Form 940 by January 31 of the next year.", payments, adjustments));
        }

        // All-zero rows are dropped before the range filter. A liability is kept when its period
        // overlaps the range or its due date falls inside it.
        return rows
            .Where(r => r.AccruedTotal != 0m || r.AdjustedTotal != 0m || r.AmountPaid != 0m || r.AmountScheduled != 0m)
            .Where(r => (PeriodRange(r.Period).Start <= end && PeriodRange(r.Period).End >= start) || (r.DueDate >= start && r.DueDate <= end))
            .OrderBy(r => r.DueDate)
            .ThenBy(r => r.JurisdictionType)
            .ThenBy(r => r.LiabilityType)
            .ToList();
    }

    public async Task<IReadOnlyList<PayrollLiabilitySummary>> GetLiabilitySummaryAsync(Guid companyId, DateRange range, CancellationToken cancellationToken = default)
        => await GetLiabilitiesAsync(companyId, range, cancellationToken);

    public async Task<PayrollLiabilityDetail> GetLiabilityDetailAsync(Guid companyId, PayrollLiabilitySummary summary, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(summary);
        var (from, to) = PeriodRange(summary.Period);
        var paychecks = await DepositFrequencyEngine.LoadPostedPaychecksAsync(_companyDbFactory, companyId, from, to, cancellationToken);
        var (payments, adjustments) = await LoadPaymentsAndAdjustmentsAsync(companyId, cancellationToken);
        var detail = new PayrollLiabilityDetail { Summary = summary };

        detail.PayrollRuns = paychecks
            .GroupBy(p => p.PayDate.Date)
            .OrderBy(g => g.Key)
            .Select(g => new PayrollRunContribution
            {
                PayDate = g.Key,
                GrossPay = g.Sum(p => p.GrossPay),
                FederalWithholding = g.Sum(p => p.FederalWithholding),
                StateWithholding = g.Sum(p => p.StateWithholding),
                SocialSecurityTax = g.Sum(p => p.SocialSecurityTax),
                MedicareTax = g.Sum(p => p.MedicareTax)
            })
            .ToList();

        // Accrual rows exist only for Form 941 and state withholding.
        if (summary.LiabilityType is PayrollLiabilityType.Form941Quarterly or PayrollLiabilityType.StateWithholding)
            detail.PayrollAccruals = await LoadAccrualsAsync(companyId, from, to, cancellationToken);

        detail.Components = await BuildComponentsAsync(companyId, summary, paychecks, cancellationToken);
        if (summary.AdjustedTotal != 0m)
            detail.Components.Add(new LiabilityComponent { Label = "Adjustments", Amount = summary.AdjustedTotal });

        // This uses the same matching rule as the summary but lists every status, including
        // scheduled payments.
        detail.Payments = payments
            .Where(p => Matches(p, summary.JurisdictionCode, summary.LiabilityType, summary.Period, summary.LiabilityId))
            .OrderBy(p => p.PaymentDate)
            .Select(p => new PaymentContribution
            {
                PaymentDate = p.PaymentDate,
                Amount = p.Amount,
                PortalName = p.PortalName,
                ConfirmationNumber = p.ConfirmationNumber,
                Status = p.Status.ToString(),
                TaxPeriod = p.TaxPeriod,
                PaymentMethod = p.Method.ToString(),
                IsPartial = p.IsPartial,
                RemainingBalanceAfterPayment = p.RemainingBalanceAfterPayment,
                GlTransactionBatchId = p.GlTransactionBatchId
            })
            .ToList();
        detail.Adjustments = adjustments
            .Where(a => string.Equals(a.LiabilityId, summary.LiabilityId, StringComparison.OrdinalIgnoreCase))
            .OrderBy(a => a.CreatedUtc)
            .ToList();
        return detail;
    }

    public async Task<PayrollLiabilitySummary> GetForm941QuarterLiabilitySummaryAsync(Guid companyId, int year, int quarter, CancellationToken cancellationToken = default)
    {
        var (qStart, qEnd) = QuarterRange(year, quarter);
        var period = $"{year}-Q{quarter}";
        var rows = await GetLiabilitiesAsync(companyId, new DateRange(qStart, qEnd), cancellationToken);
        // A quarter with nothing accrued, paid, adjusted or scheduled is filtered out above. The
        // caller then gets a zero placeholder marked Paid, since nothing is owed.
        return rows.FirstOrDefault(r => r.LiabilityType == PayrollLiabilityType.Form941Quarterly && r.Period == period)
               ?? new PayrollLiabilitySummary
               {
                   LiabilityId = BuildLiabilityId("FED", PayrollLiabilityType.Form941Quarterly, period),
                   JurisdictionType = LiabilityJurisdictionType.Federal,
                   JurisdictionCode = "FED",
                   LiabilityType = PayrollLiabilityType.Form941Quarterly,
                   Period = period,
                   DueDate = EndOfNextMonth(qEnd),
                   Status = PayrollLiabilityStatus.Paid,
                   LastUpdated = DateTime.Now
               };
    }

    public async Task<Guid> RecordLiabilityPaymentAsync(Guid companyId, PayrollLiabilityManualPaymentRecord record, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(record);
        // The id is parsed first so a malformed id is rejected before the amount is checked. The
        // code comes back upper-cased.
        var (code, type, period) = ParseLiabilityId(record.LiabilityId);
        if (record.Amount <= 0m)
            throw new ArgumentException("Payment amount must be greater than zero.", nameof(record));

        EnsureSchema();
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken);
        var now = DateTime.UtcNow;
        var amount = Round2(record.Amount);
        // Any jurisdiction code other than FED is recorded as a state payment.
        var isState = code != "FED";
        // The confirmation is built from the UTC time to the second. It is reused as the ledger
        // entry's reference number.
        var confirmation = $"MANUAL-{now:yyyyMMddHHmmss}";
        var payment = new PaymentHistory
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            EmployerName = company?.Name ?? string.Empty,
            PaymentType = type.ToString(),
            Amount = amount,
            DueDate = record.PaymentDate.Date,
            PaymentDate = record.PaymentDate.Date,
            TaxPeriod = string.IsNullOrWhiteSpace(record.TaxPeriod) ? period : record.TaxPeriod.Trim(),
            ConfirmationNumber = confirmation,
            StateCode = isState ? code : null,
            JurisdictionType = isState ? PaymentJurisdictionType.State : PaymentJurisdictionType.Federal,
            Method = record.PaymentMethod,
            PortalName = "Manual entry",
            Status = PaymentScheduleStatus.Completed,
            IsPartial = amount < record.OutstandingBeforePayment,
            RemainingBalanceAfterPayment = Math.Max(0m, Round2(record.OutstandingBeforePayment - amount)),
            ReconciliationCategory = record.LiabilityId,
            Timestamp = now,
            SubmittedUtc = now,
            SubmittedByUser = Environment.UserName,
            RawResponse = JsonSerializer.Serialize(new { source = "manual_liability_payment", liabilityId = record.LiabilityId, amount })
        };

        // The payment and its ledger entry are added to one context and written by a single
        // SaveChanges call.
        await using var db = await _appContextFactory.CreateDbContextAsync(cancellationToken);
        db.PaymentHistory.Add(payment);
        // Same ledger entry as a payment recorded from a tax portal confirmation.
        db.AccountingEntries.Add(new AccountingEntry
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            EntryDate = record.PaymentDate.Date,
            EntryType = "LiabilityReduction",
            Amount = -amount,
            Description = $"Manual {type} liability payment ({payment.TaxPeriod})",
            ReferenceNumber = confirmation,
            CreatedAt = now
        });
        await db.SaveChangesAsync(cancellationToken);
        return payment.Id;
    }

    public async Task<Guid> RecordLiabilityAdjustmentAsync(Guid companyId, PayrollLiabilityAdjustmentRecord record, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(record);
        // This only validates the id format; the parsed parts are not needed.
        ParseLiabilityId(record.LiabilityId);
        // Negative amounts are allowed and lower the amount due; only zero is rejected.
        if (record.AdjustmentAmount == 0m)
            throw new ArgumentException("Adjustment amount cannot be zero.", nameof(record));
        if (string.IsNullOrWhiteSpace(record.Reason))
            throw new ArgumentException("Enter a reason for the adjustment.", nameof(record));

        EnsureSchema();
        var adjustment = new PayrollLiabilityAdjustment
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            LiabilityId = record.LiabilityId,
            AdjustmentAmount = Round2(record.AdjustmentAmount),
            Reason = record.Reason.Trim(),
            CreatedBy = Environment.UserName,
            CreatedUtc = DateTime.UtcNow
        };
        await using var db = await _appContextFactory.CreateDbContextAsync(cancellationToken);
        db.PayrollLiabilityAdjustments.Add(adjustment);
        await db.SaveChangesAsync(cancellationToken);
        return adjustment.Id;
    }

    private static PayrollLiabilitySummary Build(
        string code,
        LiabilityJurisdictionType jurisdiction,
        PayrollLiabilityType type,
        string period,
        DateTime dueDate,
        decimal accrued,
        bool nextDay,
        DateTime? nextDueDate,
        DepositFrequencyType frequency,
        string frequencyNotes,
        IReadOnlyList<PaymentHistory> payments,
        IReadOnlyList<PayrollLiabilityAdjustment> adjustments)
    {
        var id = BuildLiabilityId(code, type, period);
        var matched = payments.Where(p => Matches(p, code, type, period, id)).ToList();
        // Only Submitted, Accepted and Completed payments count as paid. Scheduled ones are
        // totalled apart, and other statuses match but add nothing.
        var paid = Round2(matched.Where(p => PaidStatuses.Contains(p.Status)).Sum(p => p.Amount));
        var scheduled = Round2(matched.Where(p => p.Status == PaymentScheduleStatus.Scheduled).Sum(p => p.Amount));
        var adjusted = Round2(adjustments.Where(a => string.Equals(a.LiabilityId, id, StringComparison.OrdinalIgnoreCase)).Sum(a => a.AdjustmentAmount));
        accrued = Round2(accrued);
        // Adjustments are added to the accrual, so AmountDue can be below what was accrued.
        var amountDue = Round2(accrued + adjusted);
        var today = DateTime.Today;

        // The order of these tests sets precedence. Scheduled amounts do not count toward Paid,
        // and a past due date wins over a partial payment. For example, 100 due with 40 paid and a
        // due date of yesterday shows Overdue, not PartiallyPaid.
        var status = amountDue - paid <= 0m ? PayrollLiabilityStatus.Paid
            : dueDate < today ? PayrollLiabilityStatus.Overdue
            : paid > 0m ? PayrollLiabilityStatus.PartiallyPaid
            : dueDate <= today.AddDays(7) ? PayrollLiabilityStatus.Due
            : PayrollLiabilityStatus.Upcoming;

        return new PayrollLiabilitySummary
        {
            LiabilityId = id,
            JurisdictionType = jurisdiction,
            JurisdictionCode = code,
            LiabilityType = type,
            Period = period,
            DueDate = dueDate,
            AmountDue = amountDue,
            AmountPaid = paid,
            AmountScheduled = scheduled,
            IsNextDayRequired = nextDay,
            Status = status,
            LastUpdated = DateTime.Now,
            AccruedTotal = accrued,
            PaidTotal = paid,
            AdjustedTotal = adjusted,
            OutstandingBalance = Round2(amountDue - paid - scheduled),
            NextDueDate = nextDueDate ?? (status == PayrollLiabilityStatus.Paid ? null : dueDate),
            ExpectedDepositFrequency = frequency,
            FrequencyNotes = frequencyNotes
        };
    }

    /// <summary>
    /// A payment belongs to a liability when it was recorded against its id, or when its
    /// jurisdiction, payment type and tax period name the liability.
    /// </summary>
    private static bool Matches(PaymentHistory p, string code, PayrollLiabilityType type, string period, string liabilityId)
    {
        // A payment recorded against this id matches no matter its jurisdiction, type or tax
        // period. This is how manual payments with an edited TaxPeriod stay attached.
        if (string.Equals(p.ReconciliationCategory, liabilityId, StringComparison.OrdinalIgnoreCase))
            return true;

        var paymentPeriod = p.TaxPeriod?.Trim() ?? string.Empty;
        // The match is trimmed and case-insensitive. For the annual liability a bare year also
        // matches, so a TaxPeriod of "2025" counts toward "2025-Annual".
        var samePeriod = string.Equals(paymentPeriod, period, StringComparison.OrdinalIgnoreCase)
                         || (type == PayrollLiabilityType.Form940Annual && paymentPeriod == period[..4]);
        if (!samePeriod)
            return false;

        var paymentType = p.PaymentType ?? string.Empty;
        if (code == "FED")
        {
            if (p.JurisdictionType != PaymentJurisdictionType.Federal)
                return false;
            return type == PayrollLiabilityType.Form940Annual
                ? paymentType.Equals("Form940Annual", StringComparison.OrdinalIgnoreCase)
                : paymentType is "Form941Deposit" or "Form941BalanceDue" or "FederalPayrollTaxLiability" or "FederalIncome" or "Fica" or "941";
        }

        // State payments must carry the same state code, compared trimmed and case-insensitively.
        if (p.JurisdictionType != PaymentJurisdictionType.State || !string.Equals(p.StateCode?.Trim(), code, StringComparison.OrdinalIgnoreCase))
            return false;
        // Any state liability that is not SUTA is matched as withholding.
        return type == PayrollLiabilityType.Suta
            ? paymentType is "Suta" or "NCSutaPayment"
            : paymentType is "Withholding" or "NC5Payment";
    }

    private async Task<List<LiabilityComponent>> BuildComponentsAsync(Guid companyId, PayrollLiabilitySummary summary, List<Paycheck> paychecks, CancellationToken cancellationToken)
    {
        var (from, _) = PeriodRange(summary.Period);
        switch (summary.LiabilityType)
        {
            // The quarter comes from the period's first month; April gives (4 - 1) / 3 + 1 = 2.
            // With no paychecks the case falls through to the empty default.
            case PayrollLiabilityType.Form941Quarterly when paychecks.Count > 0:
                var report = await _reportService.GenerateForm941Async(companyId, from.Year, (from.Month - 1) / 3 + 1, cancellationToken);
                return
                [
                    new() { Label = "Federal income tax withheld", Amount = report.FederalWithholding },
                    new() { Label = "Social Security (employee + employer)", Amount = report.SocialSecurityTax },
                    new() { Label = "Medicare (employee + employer)", Amount = report.MedicareTax }
                ];
            case PayrollLiabilityType.Form940Annual when paychecks.Count > 0:
                var futa = await _reportService.GenerateForm940Async(companyId, from.Year, cancellationToken);
                return [new() { Label = "FUTA tax", Amount = futa.TotalDue }];
            case PayrollLiabilityType.StateWithholding:
                return [new() { Label = $"{summary.JurisdictionCode} income tax withheld", Amount = Round2(paychecks.Sum(p => p.StateWithholding)) }];
            case PayrollLiabilityType.Suta:
                // SUTA is not recomputed here; the summary's accrued total is reused.
                return [new() { Label = $"{summary.JurisdictionCode} unemployment tax", Amount = summary.AccruedTotal }];
            default:
                return [];
        }
    }

    private async Task<List<PayrollAccrualContribution>> LoadAccrualsAsync(Guid companyId, DateTime from, DateTime to, CancellationToken cancellationToken)
    {
        // Older company databases may not have the accrual table yet.
        try
        {
            await using var db = _companyDbFactory.CreateDbContext(companyId);
            var rows = await db.PayrollTaxLiabilityAccruals.AsNoTracking()
                .Where(a => a.CompanyId == companyId && a.PayDate >= from && a.PayDate < to.AddDays(1))
                .ToListAsync(cancellationToken);
            return rows
                .OrderBy(a => a.PayDate)
                .Select(a => new PayrollAccrualContribution
                {
                    PayDate = a.PayDate,
                    PayrollBatchId = a.PayrollBatchId,
                    FinalizedUtc = a.FinalizedUtc,
                    PeriodStart = a.PeriodStart,
                    PeriodEnd = a.PeriodEnd,
                    FederalWithholding = a.FederalWithholding,
                    StateWithholding = a.StateWithholding,
                    Form941SocialSecurityTax = a.Form941SocialSecurityTax,
                    Form941MedicareTax = a.Form941MedicareTax,
                    Form941EmploymentTaxTotal = a.FederalWithholding + a.Form941SocialSecurityTax + a.Form941MedicareTax,
                    GlTransactionId = a.GlTransactionId
                })
                .ToList();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return [];
        }
    }

    private async Task<(List<PaymentHistory> Payments, List<PayrollLiabilityAdjustment> Adjustments)> LoadPaymentsAndAdjustmentsAsync(Guid companyId, CancellationToken cancellationToken)
    {
        EnsureSchema();
        await using var db = await _appContextFactory.CreateDbContextAsync(cancellationToken);
        // All of the company's payments and adjustments are loaded with no date filter. Matching
        // to liabilities happens in memory.
        var payments = await db.PaymentHistory.AsNoTracking().Where(p => p.CompanyId == companyId).ToListAsync(cancellationToken);
        var adjustments = await db.PayrollLiabilityAdjustments.AsNoTracking().Where(a => a.CompanyId == companyId).ToListAsync(cancellationToken);
        return (payments, adjustments);
    }

    private void EnsureSchema()
    {
        if (_schemaEnsured)
            return;
        DatabaseMigrationHelper.EnsurePaymentHistoryAndAccountingTables(_appContextFactory);
        // The flag is set only after the helper returns, so a failed attempt runs again on the
        // next call.
        _schemaEnsured = true;
    }

    /// <summary>Ids read "FED|Form941Quarterly|2025-Q1" or "NC|StateWithholding|2025-Q1".</summary>
    private static string BuildLiabilityId(string code, PayrollLiabilityType type, string period) => $"{code}|{type}|{period}";

    private static (string Code, PayrollLiabilityType Type, string Period) ParseLiabilityId(string? liabilityId)
    {
        var parts = (liabilityId ?? string.Empty).Split('|');
        // Exactly three pipe-separated parts are required, with a known type and a non-blank code.
        // The period part is not checked.
        if (parts.Length != 3 || !Enum.TryParse<PayrollLiabilityType>(parts[1], out var type) || string.IsNullOrWhiteSpace(parts[0]))
            throw new ArgumentException($"Unknown liability '{liabilityId}'.", nameof(liabilityId));
        return (parts[0].ToUpperInvariant(), type, parts[2]);
    }

    /// <summary>"2025-Q2" covers April to June, "2025-Annual" the whole year.</summary>
    private static (DateTime Start, DateTime End) PeriodRange(string period)
    {
        var year = int.Parse(period[..4]);
        // Text other than "-Q" plus a number after the year is treated as a whole year. A
        // non-numeric year throws.
        return period.Length > 6 && period[4..6] == "-Q" && int.TryParse(period[6..], out var quarter)
            ? QuarterRange(year, quarter)
            : (new DateTime(year, 1, 1), new DateTime(year, 12, 31));
    }

    private static (int Year, int Quarter) QuarterOf(DateTime day) => (day.Year, (day.Month - 1) / 3 + 1);

    private static (DateTime Start, DateTime End) QuarterRange(int year, int quarter)
    {
        var start = new DateTime(year, (quarter - 1) * 3 + 1, 1);
        // For example, quarter 3 runs from July 1 to September 30.
        return (start, start.AddMonths(3).AddDays(-1));
    }

    /// <summary>Quarterly returns are due the last day of the month after the quarter: Q1 on April 30.</summary>
    private static DateTime EndOfNextMonth(DateTime quarterEnd) => new DateTime(quarterEnd.Year, quarterEnd.Month, 1).AddMonths(2).AddDays(-1);

    /// <summary>
    /// Midpoints round away from zero, so 2.345 becomes 2.35.
    /// </summary>
    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}
