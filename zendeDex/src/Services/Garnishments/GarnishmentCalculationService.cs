/*
 * Keeps garnishment orders and their withholding transactions for each company, and works out how
 * much of one paycheck goes to each active order. Each public method opens its own company-scoped
 * context from the factory and disposes it before returning. Saving or deleting an order, and any
 * batch calculation that withholds money, also writes an employee audit entry through the employee
 * service. CalculateForEmployeeAsync shares one withholding budget across the active orders in a
 * fixed order. RecordBatchTransactionsAsync stores that calculation's lines as Pending
 * transactions, and MarkTransactionsRemittedAsync later moves them to a remittance status and
 * updates the order totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Garnishments;

namespace zendeDex.Services.Garnishments
{
    /// <summary>
    /// Default statutory cap is 25% of disposable earnings, raised to 65% when a
    /// child support order is active. Each order is further limited by its own
    /// MaxWithholdingPercent.
    /// </summary>
    public sealed class GarnishmentCalculationService : IGarnishmentCalculationService
    {
        private readonly ICompanyDbContextFactory _companyDbFactory;
        /// <summary>
        /// Used here only to write audit entries, and only after the related save has completed.
        /// </summary>
        private readonly IEmployeeService _employeeService;

        public GarnishmentCalculationService(
            ICompanyDbContextFactory companyDbFactory,
            IEmployeeService employeeService)
        {
            _companyDbFactory = companyDbFactory;
            _employeeService = employeeService;
        }

        /// <summary>
        /// Results are read without tracking. A null employeeId returns every order in the company,
        /// grouped by employee and then sorted by Priority and StartDate.
        /// </summary>
        public async Task<IReadOnlyList<GarnishmentOrder>> GetOrdersAsync(Guid companyId, Guid? employeeId = null, CancellationToken cancellationToken = default)
        {
            await using var db = _companyDbFactory.CreateDbContext(companyId);
            var q = db.GarnishmentOrders.AsNoTracking().AsQueryable();
            if (employeeId.HasValue) q = q.Where(x => x.EmployeeId == employeeId.Value);
            return await q.OrderBy(x => x.EmployeeId).ThenBy(x => x.Priority).ThenBy(x => x.StartDate)
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Upserts by GarnishmentId. An unknown id inserts the passed object; a known id copies its
        /// values onto the tracked row. The audit entry is written only after SaveChanges succeeds,
        /// so a failed save leaves no log.
        /// </summary>
        public async Task SaveOrderAsync(Guid companyId, GarnishmentOrder order, CancellationToken cancellationToken = default)
        {
            await using var db = _companyDbFactory.CreateDbContext(companyId);
            var existing = await db.GarnishmentOrders.FirstOrDefaultAsync(x => x.GarnishmentId == order.GarnishmentId, cancellationToken);
            if (existing is null)
                db.GarnishmentOrders.Add(order);
            else
                db.Entry(existing).CurrentValues.SetValues(order);
            await db.SaveChangesAsync(cancellationToken);
            await _employeeService.AddAuditLogAsync(companyId, new EmployeeAuditLog
            {
                Id = Guid.NewGuid(),
                EmployeeId = order.EmployeeId,
                Action = "GarnishmentOrderSaved",
                ChangedBy = Environment.UserName,
                Details = $"{order.Type} order {order.CaseNumber} ({order.IssuingAgency}) saved. Priority={order.Priority}, Max%={order.MaxWithholdingPercent:N2}."
            }, cancellationToken);
        }

        /// <summary>
        /// An unknown id returns quietly, with no save and no audit entry. The audit text uses the
        /// entity that was loaded before it was removed.
        /// </summary>
        public async Task DeleteOrderAsync(Guid companyId, Guid garnishmentId, CancellationToken cancellationToken = default)
        {
            await using var db = _companyDbFactory.CreateDbContext(companyId);
            var existing = await db.GarnishmentOrders.FirstOrDefaultAsync(x => x.GarnishmentId == garnishmentId, cancellationToken);
            if (existing is null) return;
            db.GarnishmentOrders.Remove(existing);
            await db.SaveChangesAsync(cancellationToken);
            await _employeeService.AddAuditLogAsync(companyId, new EmployeeAuditLog
            {
                Id = Guid.NewGuid(),
                EmployeeId = existing.EmployeeId,
                Action = "GarnishmentOrderDeleted",
                ChangedBy = Environment.UserName,
                Details = $"{existing.Type} order {existing.CaseNumber} removed."
            }, cancellationToken);
        }

        /// <summary>
        /// Computes the amounts only and saves nothing. It reads orders and this month's saved
        /// transactions.
        /// </summary>
        public async Task<GarnishmentCalculationResult> CalculateForEmployeeAsync(
            Guid companyId,
            Guid employeeId,
            decimal grossEarnings,
            decimal requiredDeductions,
            DateTime payDate,
            CancellationToken cancellationToken = default)
        {
            // Deductions above gross clamp to zero. For example, gross 500 with deductions 600
            // gives disposable 0, an empty result and a cap of 0.
            var disposable = Round2(Math.Max(0m, grossEarnings - requiredDeductions));
            if (disposable <= 0)
                return new GarnishmentCalculationResult { DisposableEarnings = disposable, MaxAllowedWithholding = 0m, Lines = Array.Empty<GarnishmentCalculationLine>() };

            var orders = await GetOrdersAsync(companyId, employeeId, cancellationToken);
            // An order counts when it is Active and the pay date falls inside StartDate..EndDate
            // inclusive, comparing calendar dates only. A null EndDate is open-ended.
            var active = orders.Where(x => x.Active && x.StartDate.Date <= payDate.Date && (x.EndDate == null || x.EndDate.Value.Date >= payDate.Date)).ToList();
            if (active.Count == 0)
                return new GarnishmentCalculationResult { DisposableEarnings = disposable, MaxAllowedWithholding = 0m, Lines = Array.Empty<GarnishmentCalculationLine>() };

            // A single active child support order raises the cap for the whole paycheck, including
            // the other order types.
            var overallCapPercent = active.Any(x => x.Type == GarnishmentType.ChildSupport)
                ? 0.65m
                : 0.25m;
            // For example, disposable 1000 gives a budget of 650 with child support and 250
            // without. remainingAllowed shrinks as lines are added.
            var maxAllowed = Round2(disposable * overallCapPercent);
            var remainingAllowed = maxAllowed;

            // The calendar month of the pay date, from day 1 to its last day. A pay date in a
            // 30-day month gives day 1 to day 30.
            var monthStart = new DateTime(payDate.Year, payDate.Month, 1);
            var monthEnd = monthStart.AddMonths(1).AddDays(-1);

            await using var db = _companyDbFactory.CreateDbContext(companyId);
            // Transactions carry only GarnishmentId, so the join to orders is what filters them to
            // this employee. All of the employee's orders are included, active or not.
            var priorMonthTotals = await db.GarnishmentTransactions.AsNoTracking()
                .Join(db.GarnishmentOrders.AsNoTracking(), t => t.GarnishmentId, o => o.GarnishmentId, (t, o) => new { t.GarnishmentId, o.EmployeeId, t.AmountWithheld, t.Timestamp })
                .Where(x => x.EmployeeId == employeeId && x.Timestamp.Date >= monthStart.Date && x.Timestamp.Date <= monthEnd.Date)
                .ToListAsync(cancellationToken);
            // Orders with nothing withheld this month have no key, and GetValueOrDefault then
            // yields 0.
            var priorByGarnishment = priorMonthTotals.GroupBy(x => x.GarnishmentId).ToDictionary(g => g.Key, g => g.Sum(x => x.AmountWithheld));

            // This order decides who is paid when the budget runs short: type rank first, then the
            // order's own Priority, then the earlier StartDate.
            var ordered = active.OrderBy(x => GetTypePriority(x.Type)).ThenBy(x => x.Priority).ThenBy(x => x.StartDate).ToList();
            var lines = new List<GarnishmentCalculationLine>();

            foreach (var order in ordered)
            {
                // Once the budget is spent, the remaining orders get no line at all.
                if (remainingAllowed <= 0) break;

                var requested = Round2(CalculateRequestedAmount(order, disposable));
                // The requested amount of a Monthly order is a monthly total. For example, 400
                // with 250 already withheld asks for 150, and 400 with 400 already withheld asks
                // for 0 and is skipped.
                if (order.Frequency == GarnishmentFrequency.Monthly)
                    requested = Round2(Math.Max(0, requested - priorByGarnishment.GetValueOrDefault(order.GarnishmentId)));
                if (requested <= 0) continue;

                // A MaxWithholdingPercent of zero or below gives a cap of 0, so that order is
                // skipped at the next check.
                var perOrderCap = Round2(disposable * NormalizePercent(order.MaxWithholdingPercent));
                // For example, with disposable 1000, a budget of 250, 300 requested and a 20%
                // order cap, the amount is min(300, min(200, 250)) = 200 and the budget left is
                // 50.
                var amount = Round2(Math.Min(requested, Math.Min(perOrderCap, remainingAllowed)));
                if (amount <= 0) continue;

                lines.Add(new GarnishmentCalculationLine
                {
                    GarnishmentId = order.GarnishmentId,
                    Type = order.Type,
                    IssuingAgency = order.IssuingAgency,
                    CaseNumber = order.CaseNumber,
                    Amount = amount
                });
                remainingAllowed = Round2(remainingAllowed - amount);
            }

            return new GarnishmentCalculationResult
            {
                DisposableEarnings = disposable,
                MaxAllowedWithholding = maxAllowed,
                Lines = lines
            };
        }

        /// <summary>
        /// An empty list returns before any existing transaction for the batch is touched.
        /// </summary>
        public async Task RecordBatchTransactionsAsync(Guid companyId, Guid payrollBatchId, IReadOnlyList<Paycheck> paychecks, CancellationToken cancellationToken = default)
        {
            if (paychecks.Count == 0) return;

            await using var db = _companyDbFactory.CreateDbContext(companyId);
            // Recording a batch again replaces its earlier transactions. The removals are saved
            // first so they no longer count toward monthly totals; the new rows are written by the
            // save at the end.
            var existing = await db.GarnishmentTransactions.Where(x => x.PayrollBatchId == payrollBatchId).ToListAsync(cancellationToken);
            if (existing.Count > 0)
            {
                db.GarnishmentTransactions.RemoveRange(existing);
                await db.SaveChangesAsync(cancellationToken);
            }

            foreach (var paycheck in paychecks)
            {
                // Only these five tax amounts count as required deductions when disposable
                // earnings are worked out.
                var requiredDeductions = paycheck.FederalWithholding + paycheck.StateWithholding + paycheck.LocalWithholding + paycheck.SocialSecurityTax + paycheck.MedicareTax;
                var result = await CalculateForEmployeeAsync(companyId, paycheck.EmployeeId, paycheck.GrossPay, requiredDeductions, paycheck.PayDate, cancellationToken);
                foreach (var line in result.Lines)
                {
                    // Each line becomes one Pending transaction, stamped with the disposable
                    // earnings it was computed from.
                    db.GarnishmentTransactions.Add(new GarnishmentTransaction
                    {
                        TransactionId = Guid.NewGuid(),
                        GarnishmentId = line.GarnishmentId,
                        PayrollBatchId = payrollBatchId,
                        AmountWithheld = line.Amount,
                        DisposableEarnings = result.DisposableEarnings,
                        Timestamp = DateTime.UtcNow,
                        RemittanceStatus = GarnishmentRemittanceStatus.Pending
                    });
                }

                // Audit entries are written as each paycheck is processed, before the new
                // transactions are committed by the final save.
                if (result.TotalWithheld > 0m)
                {
                    await _employeeService.AddAuditLogAsync(companyId, new EmployeeAuditLog
                    {
                        Id = Guid.NewGuid(),
                        EmployeeId = paycheck.EmployeeId,
                        Action = "GarnishmentCalculated",
                        ChangedBy = Environment.UserName,
                        Details = $"Batch {payrollBatchId}: withheld {result.TotalWithheld:C} on disposable {result.DisposableEarnings:C}."
                    }, cancellationToken);
                }
            }

            // One save commits every transaction added in the loop.
            await db.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// Setting includeRemitted to false hides only Confirmed rows, so Pending and any other
        /// status stay visible. Newest rows come first.
        /// </summary>
        public async Task<IReadOnlyList<GarnishmentTransaction>> GetTransactionsAsync(Guid companyId, bool includeRemitted = true, CancellationToken cancellationToken = default)
        {
            await using var db = _companyDbFactory.CreateDbContext(companyId);
            var q = db.GarnishmentTransactions.AsNoTracking().AsQueryable();
            if (!includeRemitted)
                q = q.Where(x => x.RemittanceStatus != GarnishmentRemittanceStatus.Confirmed);
            return await q.OrderByDescending(x => x.Timestamp).ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Every transaction that is found gets the new status and a fresh RemittedTimestamp, even
        /// when its status does not change. Ids that are not found are ignored.
        /// </summary>
        public async Task MarkTransactionsRemittedAsync(Guid companyId, IReadOnlyList<Guid> transactionIds, GarnishmentRemittanceStatus status, CancellationToken cancellationToken = default)
        {
            if (transactionIds.Count == 0) return;

            await using var db = _companyDbFactory.CreateDbContext(companyId);
            var tx = await db.GarnishmentTransactions.Where(x => transactionIds.Contains(x.TransactionId)).ToListAsync(cancellationToken);
            var garnishmentIds = tx.Select(x => x.GarnishmentId).Distinct().ToList();
            // The orders are loaded tracked, so their updated totals are committed by the same
            // final save as the status changes.
            var orders = await db.GarnishmentOrders.Where(x => garnishmentIds.Contains(x.GarnishmentId)).ToDictionaryAsync(x => x.GarnishmentId, cancellationToken);

            foreach (var item in tx)
            {
                // Read before the overwrite, so marking an already Confirmed transaction Confirmed
                // again does not add its amount a second time.
                var wasConfirmed = item.RemittanceStatus == GarnishmentRemittanceStatus.Confirmed;
                item.RemittanceStatus = status;
                item.RemittedTimestamp = DateTime.UtcNow;
                if (!orders.TryGetValue(item.GarnishmentId, out var order)) continue;
                // Only a transaction newly marked as confirmed adds its amount to the order's
                // remitted total. Arrears outstanding never go below zero.
                if (status != GarnishmentRemittanceStatus.Confirmed || wasConfirmed) continue;
                order.RemittedAmount = Round2(order.RemittedAmount + item.AmountWithheld);
                // For example, TotalArrears 1000 with RemittedAmount going from 900 to 1050 gives
                // OutstandingArrears 0.
                order.OutstandingArrears = Round2(Math.Max(0m, order.TotalArrears - order.RemittedAmount));
            }

            await db.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// A fixed amount is returned as is. Percentage and Tiered orders both scale disposable by
        /// the normalized value, so 15 on 800 disposable gives 120. Unknown amount types request 0.
        /// </summary>
        private static decimal CalculateRequestedAmount(GarnishmentOrder order, decimal disposable)
        {
            return order.OrderAmountType switch
            {
                GarnishmentOrderAmountType.FixedAmount => order.OrderAmountValue,
                GarnishmentOrderAmountType.PercentageOfDisposable => disposable * NormalizePercent(order.OrderAmountValue),
                GarnishmentOrderAmountType.Tiered => disposable * NormalizePercent(order.OrderAmountValue),
                _ => 0m
            };
        }

        /// <summary>
        /// A lower rank is processed first, and every unlisted type shares rank 4.
        /// </summary>
        private static int GetTypePriority(GarnishmentType type)
        {
            return type switch
            {
                GarnishmentType.ChildSupport => 0,
                GarnishmentType.TaxLevy => 1,
                GarnishmentType.Creditor => 2,
                GarnishmentType.StudentLoan => 3,
                _ => 4
            };
        }

        /// <summary>
        /// Accepts a fraction or a whole-number percent. Both 0.25 and 25 give 0.25, and 1 means
        /// 100%. Values above 100 are capped at 1, and zero or negative values give 0.
        /// </summary>
        private static decimal NormalizePercent(decimal value)
        {
            if (value <= 0) return 0m;
            return value <= 1m ? Math.Min(value, 1m) : Math.Min(value / 100m, 1m);
        }

        /// <summary>
        /// Midpoints round away from zero, so 2.345 becomes 2.35 rather than the banker's 2.34.
        /// </summary>
        private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
    }
}
