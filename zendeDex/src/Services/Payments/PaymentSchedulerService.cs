/*
 * Turns payroll liability summaries into scheduled PaymentHistory records, and later hands the due
 * auto-pay records to a federal or state submission service. GeneratePaymentTasksAsync reads
 * liabilities for a window around today. It keeps rows that have a positive remaining balance and
 * a mappable tax type and that have no Scheduled record yet. For NC companies it adds one annual
 * NC-3 record, and it commits everything with a single save. SubmitAutoPayTasksAsync then picks
 * Scheduled auto-pay records due today or earlier and passes each Id to the service for its
 * jurisdiction. The two methods share no in-memory state and meet only through the PaymentHistory
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Deposits;
using zendeDex.Models.Liabilities;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Payments;

/// <summary>
/// Generates scheduled payment tasks from liability truth and executes auto-pay prefill jobs.
/// </summary>
public sealed class PaymentSchedulerService : IPaymentSchedulerService
{
    /// <summary>
    /// Each public method creates its own context from this factory and disposes it when the method
    /// ends.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _contextFactory;
    private readonly ICompanyService _companyService;
    private readonly IPayrollLiabilityService _payrollLiabilityService;
    private readonly IEftpsPaymentService _eftpsPaymentService;
    private readonly INcDorPaymentService _ncDorPaymentService;

    public PaymentSchedulerService(
        IDbContextFactory<AppDbContext> contextFactory,
        ICompanyService companyService,
        IPayrollLiabilityService payrollLiabilityService,
        IEftpsPaymentService eftpsPaymentService,
        INcDorPaymentService ncDorPaymentService)
    {
        _contextFactory = contextFactory;
        _companyService = companyService;
        _payrollLiabilityService = payrollLiabilityService;
        _eftpsPaymentService = eftpsPaymentService;
        _ncDorPaymentService = ncDorPaymentService;
    }

    public async Task<IReadOnlyList<PaymentHistory>> GeneratePaymentTasksAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        // A missing company throws before any liabilities are read or any context is opened.
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
            ?? throw new InvalidOperationException("Company not found.");

        // The window is relative to local DateTime.Today, so a run on 15 March asks for 15
        // February through 15 September.
        var liabilities = await _payrollLiabilityService.GetLiabilitiesAsync(
            companyId,
            new DateRange(DateTime.Today.AddMonths(-1), DateTime.Today.AddMonths(6)),
            cancellationToken);

        var created = new List<PaymentHistory>();

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        foreach (var row in liabilities)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The remaining amount is what is due, less what is paid and what is already
            // scheduled, floored at zero. For example, 1000 due, 400 paid and 600 scheduled gives
            // 0 and the row is skipped, while 1000 due and 250 paid gives 750.
            var amount = Math.Max(0m, row.AmountDue - row.AmountPaid - row.AmountScheduled);
            if (amount <= 0)
            {
                continue;
            }

            // Liability types without a mapping, and state rows outside NC, are dropped here
            // without any record.
            if (!TryMapTaxType(row, out var taxType))
            {
                continue;
            }

            // A row is skipped when an unsent (Scheduled) task already exists for the same type,
            // period and due day. Sent, confirmed, rejected or failed tasks do not count, so a row
            // with a remaining balance gets a new task even after an earlier payment went out or
            // was turned down.
            var exists = await context.PaymentHistory.AsNoTracking().AnyAsync(
                x => x.CompanyId == companyId
                     && x.PaymentType == taxType
                     && x.TaxPeriod == row.Period
                     && x.DueDate.Date == row.DueDate.Date
                     && x.Status == PaymentScheduleStatus.Scheduled,
                cancellationToken);

            if (exists)
            {
                continue;
            }

            // Amount is rounded to cents with midpoint away from zero, so 12.345 becomes 12.35.
            // Only Federal and NC state rows reach this point, so the State/Federal split and the
            // NC DOR/EFTPS portal name match the tax type chosen above.
            var task = new PaymentHistory
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                EmployerName = company.Name,
                PaymentType = taxType,
                Amount = Math.Round(amount, 2, MidpointRounding.AwayFromZero),
                DueDate = row.DueDate.Date,
                PaymentDate = row.DueDate.Date,
                TaxPeriod = row.Period,
                ConfirmationNumber = string.Empty,
                StateCode = row.JurisdictionType == LiabilityJurisdictionType.State ? row.JurisdictionCode : null,
                JurisdictionType = row.JurisdictionType == LiabilityJurisdictionType.State
                    ? PaymentJurisdictionType.State
                    : PaymentJurisdictionType.Federal,
                Method = PaymentMethod.Electronic,
                PortalName = row.JurisdictionType == LiabilityJurisdictionType.State ? "NC DOR" : "EFTPS",
                Status = PaymentScheduleStatus.Scheduled,
                Timestamp = DateTime.UtcNow,
                RawResponse = BuildScheduleNote(row.ExpectedDepositFrequency, row.IsNextDayRequired),
                AutoPayEnabled = company.AutoPayEnabled
            };

            // New tasks stay in memory until the save at the end. The existence check above
            // queries the database, so it sees only records saved by earlier calls.
            context.PaymentHistory.Add(task);
            created.Add(task);
        }

        // Generate NC-3 Annual task if required for the current year
        if (string.Equals(company.State, "NC", StringComparison.OrdinalIgnoreCase))
        {
            // For year Y, the period label is "Y-Annual" and the due date is 31 January of Y+1.
            var currentYear = DateTime.Today.Year;
            var nc3Period = $"{currentYear}-Annual";
            var dueDate = new DateTime(currentYear + 1, 1, 31);

            // Unlike the per-row check, this match ignores the due date. Type, period and
            // Scheduled status decide whether a task already exists.
            var exists = await context.PaymentHistory.AsNoTracking().AnyAsync(
                x => x.CompanyId == companyId
                     && x.PaymentType == "NC3AnnualPayment"
                     && x.TaxPeriod == nc3Period
                     && x.Status == PaymentScheduleStatus.Scheduled,
                cancellationToken);

            if (!exists)
            {
                // For NC-3, we represent the total tax as the sum of outstanding NC withholding liabilities for the year
                var totalAmount = Math.Round(
                    liabilities
                        .Where(x => x.JurisdictionType == LiabilityJurisdictionType.State
                                    && string.Equals(x.JurisdictionCode, "NC", StringComparison.OrdinalIgnoreCase)
                                    && x.LiabilityType == PayrollLiabilityType.StateWithholding
                                    && x.Period.StartsWith($"{currentYear}-", StringComparison.OrdinalIgnoreCase))
                        .Sum(x => Math.Max(0m, x.AmountDue - x.AmountPaid - x.AmountScheduled)),
                    2,
                    MidpointRounding.AwayFromZero);

                var task = new PaymentHistory
                {
                    Id = Guid.NewGuid(),
                    CompanyId = companyId,
                    EmployerName = company.Name,
                    PaymentType = "NC3AnnualPayment",
                    Amount = totalAmount,
                    DueDate = dueDate,
                    PaymentDate = dueDate,
                    TaxPeriod = nc3Period,
                    ConfirmationNumber = string.Empty,
                    StateCode = "NC",
                    JurisdictionType = PaymentJurisdictionType.State,
                    Method = PaymentMethod.Electronic,
                    PortalName = "NC DOR",
                    Status = PaymentScheduleStatus.Scheduled,
                    Timestamp = DateTime.UtcNow,
                    RawResponse = "{\"schedule\":\"Annual\",\"type\":\"NC-3\"}",
                    AutoPayEnabled = company.AutoPayEnabled
                };

                context.PaymentHistory.Add(task);
                created.Add(task);
            }
        }

        // One save commits all new tasks together. A cancellation before this point writes
        // nothing.
        await context.SaveChangesAsync(cancellationToken);
        return created;
    }

    public async Task<IReadOnlyList<PaymentHistory>> SubmitAutoPayTasksAsync(Guid companyId, string submittedByUser, string submittedFromIp, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // This includes records due today, and ordering by DueDate submits the oldest first. Each
        // entry goes to a submission service only by its Id.
        var dueTasks = await context.PaymentHistory.AsNoTracking()
            .Where(x => x.CompanyId == companyId
                        && x.AutoPayEnabled
                        && x.Status == PaymentScheduleStatus.Scheduled
                        && x.DueDate.Date <= DateTime.Today)
            .OrderBy(x => x.DueDate)
            .ToListAsync(cancellationToken);

        var submitted = new List<PaymentHistory>();
        foreach (var task in dueTasks)
        {
            cancellationToken.ThrowIfCancellationRequested();

            PaymentHistory? attempted;
            // Any non-Federal record goes to the NC DOR service, including NC3AnnualPayment tasks.
            if (task.JurisdictionType == PaymentJurisdictionType.Federal)
            {
                attempted = await _eftpsPaymentService.SubmitPaymentAsync(task.Id, submittedByUser, submittedFromIp, cancellationToken);
            }
            else
            {
                attempted = await _ncDorPaymentService.SubmitPaymentAsync(task.Id, submittedByUser, submittedFromIp, cancellationToken);
            }

            // A null result is left out of the returned list, and the loop moves on. An exception
            // from a submission service ends the loop, and later tasks are not attempted.
            if (attempted is not null)
            {
                submitted.Add(attempted);
            }
        }

        return submitted;
    }

    /// <summary>
    /// Returns true only for Federal Form 941 quarterly or Form 940 annual rows, and for NC state
    /// withholding or SUTA rows, with the state code compared case-insensitively. On false, taxType
    /// is empty.
    /// </summary>
    private static bool TryMapTaxType(PayrollLiabilitySummary summary, out string taxType)
    {
        taxType = string.Empty;

        if (summary.JurisdictionType == LiabilityJurisdictionType.Federal)
        {
            taxType = summary.LiabilityType switch
            {
                PayrollLiabilityType.Form941Quarterly => "Form941Deposit",
                PayrollLiabilityType.Form940Annual => "Form940Annual",
                _ => string.Empty
            };
            return !string.IsNullOrWhiteSpace(taxType);
        }

        if (summary.JurisdictionType == LiabilityJurisdictionType.State
            && string.Equals(summary.JurisdictionCode, "NC", StringComparison.OrdinalIgnoreCase))
        {
            taxType = summary.LiabilityType switch
            {
                PayrollLiabilityType.StateWithholding => "NC5Payment",
                PayrollLiabilityType.Suta => "NCSutaPayment",
                _ => string.Empty
            };
            return !string.IsNullOrWhiteSpace(taxType);
        }

        return false;
    }

    /// <summary>
    /// A next-day requirement replaces the frequency's enum name in the note. The doubled braces
    /// emit literal JSON braces, and the "O" format writes a round-trip ISO 8601 timestamp.
    /// </summary>
    private static string BuildScheduleNote(DepositFrequencyType frequency, bool nextDay)
    {
        var schedule = nextDay ? "NextDay" : frequency.ToString();
        return $"{{\"schedule\":\"{schedule}\",\"generatedUtc\":\"{DateTime.UtcNow:O}\"}}";
    }
}
