/*
 * Turns one payroll batch into debit/credit journal rows for a company. BuildAsync reads the batch
 * and its paychecks through one company-scoped context and loads the account mappings and the
 * company record. For each paycheck, ResolveStoreAllocationsAsync gives store ratios, and every
 * component is scaled by each ratio before it passes through Add. Map turns component keys into
 * account labels, and Add rounds amounts and flips negative ones. After ValidateBalanced passes,
 * an audit entry is written and zero-amount rows are dropped from the result.
 */
using Microsoft.EntityFrameworkCore;

using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Accounting;
using zendeDex.Models.Payroll;

namespace zendeDex.Services.Accounting;

/// <summary>
/// Builds journal rows from the non-void paychecks of a payroll batch.
/// Each paycheck is split across stores by the hours worked in the pay period,
/// and each component is posted between its mapped debit and credit accounts.
/// </summary>
public sealed class PayrollJournalBuilder : IPayrollJournalBuilder
{
    private readonly Database.ICompanyDbContextFactory _companyDbFactory;
    private readonly IAccountMappingService _mappingService;
    private readonly ICompanyService _companyService;

    public PayrollJournalBuilder(
        Database.ICompanyDbContextFactory companyDbFactory,
        IAccountMappingService mappingService,
        ICompanyService companyService)
    {
        _companyDbFactory = companyDbFactory;
        _mappingService = mappingService;
        _companyService = companyService;
    }

    public async Task<IReadOnlyList<PayrollJournalEntry>> BuildAsync(
        Guid companyId,
        Guid payrollBatchId,
        AccountingBasis basis,
        CancellationToken cancellationToken = default)
    {
        // The context is disposed when BuildAsync returns, and ResolveStoreAllocationsAsync reuses
        // it, so every allocation query has to finish inside this method.
        await using CompanyDbContext db = _companyDbFactory.CreateDbContext(companyId);

        // Reads are no-tracking because nothing here writes back to the database; a missing batch
        // stops the build before paychecks are queried.
        PayrollBatch batch = await db.PayrollBatches
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.BatchId == payrollBatchId, cancellationToken)
            ?? throw new InvalidOperationException("Payroll batch not found.");

        // Void paychecks are excluded here, so if a batch has only voided checks it fails the
        // empty check below.
        List<Paycheck> paychecks = await db.Paychecks
            .AsNoTracking()
            .Where(x => x.PayrollBatchId == payrollBatchId && !x.IsVoid)
            .ToListAsync(cancellationToken);

        if (paychecks.Count == 0)
            throw new InvalidOperationException("No paychecks found for this batch.");

        IReadOnlyList<AccountMapping> mappings = await _mappingService.GetMappingsAsync(companyId, cancellationToken);
        // The dictionary ignores case, so "grosswages" and "GrossWages" map to the same account.
        // Two mappings whose keys differ only by case make ToDictionary throw before any rows are
        // built.
        Dictionary<string, AccountMapping> map = mappings.ToDictionary(x => x.ComponentKey, x => x, StringComparer.OrdinalIgnoreCase);

        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
            ?? throw new InvalidOperationException("Company not found.");

        // Cash basis dates every row by the pay date and other bases by the period end; .Date
        // drops any time of day.
        DateTime date = basis == AccountingBasis.Cash ? batch.PayDate.Date : batch.PayPeriodEnd.Date;

        var entries = new List<PayrollJournalEntry>();

        foreach (Paycheck p in paychecks)
        {
            // One time-entry query runs per paycheck. The returned ratios are rounded to six
            // places, so they sum to about 1, not exactly 1.
            IReadOnlyList<(string Store, decimal Ratio)> allocations = await ResolveStoreAllocationsAsync(
                db,
                company.DefaultStore,
                p.EmployeeId,
                batch.PayPeriodStart,
                batch.PayPeriodEnd,
                cancellationToken);

            decimal employeeTax = p.FederalWithholding + p.StateWithholding + p.LocalWithholding + p.SocialSecurityTax + p.MedicareTax;
            // Employer tax is computed only on accrual basis; otherwise it is zero and the
            // employer-tax row below is skipped. For example, gross 1234.50 × 0.0765 = 94.43925,
            // which rounds to 94.44.
            decimal employerTax = basis == AccountingBasis.Accrual
                ? Math.Round(p.GrossPay * EmployerPayrollTaxRate, 2, MidpointRounding.AwayFromZero)
                : 0m;

            foreach ((string store, decimal ratio) in allocations)
            {
                // Each store's share is rounded on its own. With gross 1000 and ratios 0.333333
                // and 0.666667, the shares are 333.33 and 666.67.
                decimal gross = Math.Round(p.GrossPay * ratio, 2, MidpointRounding.AwayFromZero);
                decimal taxes = Math.Round(employeeTax * ratio, 2, MidpointRounding.AwayFromZero);
                decimal employerEmployeeTaxExpense = Math.Round(employerTax * ratio, 2, MidpointRounding.AwayFromZero);

                // The credit account depends on how the employee is paid: direct-deposit checks
                // use the clearing account, others use payroll checking. The same choice recurs
                // below.
                Add(entries, companyId, payrollBatchId, date,
                    Map(map, "GrossWages"), Map(map, p.IsDirectDeposit ? "DirectDepositClearing" : "PayrollChecking"),
                    gross, "Gross wages", store, p.IsCorrection);

                // The federal and state rows are gated on the rounded total of all employee taxes,
                // which includes Social Security and Medicare; employee Social Security and Medicare
                // are posted with federal, state and local withholding here.
                if (taxes != 0m)
                {
                    // These amounts are passed unrounded (component × ratio); Add rounds each one
                    // to cents.
                    Add(entries, companyId, payrollBatchId, date,
                        Map(map, p.IsDirectDeposit ? "DirectDepositClearing" : "PayrollChecking"), Map(map, "FederalWithholdingLiability"),
                        p.FederalWithholding * ratio, "Federal withholding liability", store, p.IsCorrection);

                    Add(entries, companyId, payrollBatchId, date,
                        Map(map, p.IsDirectDeposit ? "DirectDepositClearing" : "PayrollChecking"), Map(map, "StateWithholdingLiability"),
                        (p.StateWithholding + p.LocalWithholding) * ratio, "State withholding liability", store, p.IsCorrection);

                    Add(entries, companyId, payrollBatchId, date,
                        Map(map, p.IsDirectDeposit ? "DirectDepositClearing" : "PayrollChecking"), Map(map, "FederalWithholdingLiability"),
                        (p.SocialSecurityTax + p.MedicareTax) * ratio, "Employee FICA liability", store, p.IsCorrection);
                }

                if (p.GarnishmentWithholding != 0m)
                {
                    Add(entries, companyId, payrollBatchId, date,
                        Map(map, p.IsDirectDeposit ? "DirectDepositClearing" : "PayrollChecking"), Map(map, "GarnishmentLiability"),
                        p.GarnishmentWithholding * ratio, "Garnishment liability", store, p.IsCorrection);
                }

                // Pre-tax and post-tax benefit deductions are combined into one liability row.
                decimal benefits = p.BenefitPreTaxDeductions + p.BenefitPostTaxDeductions;
                if (benefits != 0m)
                {
                    Add(entries, companyId, payrollBatchId, date,
                        Map(map, p.IsDirectDeposit ? "DirectDepositClearing" : "PayrollChecking"), Map(map, "EmployeeBenefitsLiability"),
                        benefits * ratio, "Employee benefit liability", store, p.IsCorrection);
                }

                if (p.EmployerBenefitContributions != 0m)
                {
                    Add(entries, companyId, payrollBatchId, date,
                        Map(map, "EmployerBenefitsExpense"), Map(map, "EmployerBenefitsLiability"),
                        p.EmployerBenefitContributions * ratio, "Employer benefit contribution", store, p.IsCorrection);
                }

                if (p.EmployerWorkersCompPremium != 0m)
                {
                    Add(entries, companyId, payrollBatchId, date,
                        Map(map, "WorkersCompExpense"), Map(map, "WorkersCompLiability"),
                        p.EmployerWorkersCompPremium * ratio, "Employer workers' compensation", store, p.IsCorrection);
                }

                if (employerEmployeeTaxExpense != 0m)
                {
                    Add(entries, companyId, payrollBatchId, date,
                        Map(map, "EmployerFica"), Map(map, "FederalWithholdingLiability"),
                        employerEmployeeTaxExpense, "Employer payroll taxes", store, p.IsCorrection);
                }

                // The marker row always has amount zero and IsCorrection true. It is counted in
                // entries.Count for the audit text, but the final filter removes it from the
                // result.
                if (p.IsCorrection)
                {
                    Add(entries, companyId, payrollBatchId, date,
                        Map(map, "GrossWages"), Map(map, p.IsDirectDeposit ? "DirectDepositClearing" : "PayrollChecking"),
                        0m, "Correction marker", store, true);
                }
            }
        }

        // The whole list is checked, including zero-amount rows, before anything is audited or
        // returned; if the check fails, no audit entry is written.
        if (!ValidateBalanced(entries))
            throw new InvalidOperationException("Generated payroll journal is not balanced.");

        // ChangedBy is the operating-system user running the process, not an application user.
        await _companyService.AddAuditLogAsync(new CompanyAuditLog
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            Action = "PayrollJournalGenerated",
            ChangedBy = Environment.UserName,
            Details = $"Built payroll journal for batch {payrollBatchId} with {entries.Count} entries ({basis})."
        }, cancellationToken);

        // Rows with amount zero, such as correction markers, are filtered out only here, after the
        // balance check and audit.
        return entries.Where(x => x.Amount != 0m).ToList();
    }

    /// <summary>
    /// Debits are the sum of amounts on rows with a non-blank debit account, and credits are the
    /// same for the credit account.
    /// </summary>
    private static bool ValidateBalanced(IReadOnlyList<PayrollJournalEntry> entries)
    {
        decimal debits = entries.Where(x => !string.IsNullOrWhiteSpace(x.DebitAccount)).Sum(x => x.Amount);
        decimal credits = entries.Where(x => !string.IsNullOrWhiteSpace(x.CreditAccount)).Sum(x => x.Amount);
        // Totals within one cent count as balanced; a difference of 0.01 or more fails.
        return Math.Abs(debits - credits) < 0.01m;
    }

    private static string Map(Dictionary<string, AccountMapping> mappings, string key)
    {
        // An unmapped key is returned as-is and becomes the account label, so rows are still
        // produced with the raw component name.
        if (!mappings.TryGetValue(key, out AccountMapping? mapping))
            return key;

        return $"{mapping.AccountCode} {mapping.AccountName}";
    }

    private static void Add(List<PayrollJournalEntry> list, Guid companyId, Guid batchId, DateTime date, string debit, string credit,
        decimal amount, string description, string storeId, bool isCorrection)
    {
        // Rounding happens before the sign check. For example, -12.345 rounds to -12.35, then the
        // accounts swap and 12.35 is posted.
        amount = Math.Round(amount, 2, MidpointRounding.AwayFromZero);
        if (amount < 0)
        {
            (debit, credit) = (credit, debit);
            amount = Math.Abs(amount);
        }

        list.Add(new PayrollJournalEntry
        {
            CompanyId = companyId,
            PayrollBatchId = batchId,
            Date = date,
            DebitAccount = debit,
            CreditAccount = credit,
            Amount = amount,
            Description = description,
            StoreId = storeId,
            IsCorrection = isCorrection
        });
    }

    /// <summary>
    /// Returns (store, ratio) pairs from the employee's hours in the period, or a single default
    /// store with ratio 1 when there are no usable hours.
    /// </summary>
    private static async Task<IReadOnlyList<(string Store, decimal Ratio)>> ResolveStoreAllocationsAsync(
        CompanyDbContext db,
        string? defaultStore,
        Guid employeeId,
        DateTime start,
        DateTime end,
        CancellationToken cancellationToken)
    {
        // ClockIn is compared by date only, so entries from any time on the start or end day are
        // included.
        List<Models.TimeTracking.TimeEntry> entries = await db.TimeEntries
            .AsNoTracking()
            .Where(x => x.EmployeeId == employeeId && x.ClockIn.Date >= start.Date && x.ClockIn.Date <= end.Date)
            .ToListAsync(cancellationToken);

        // With no time entries, the company's default store gets the whole amount, or "Main" when
        // no default is set.
        if (entries.Count == 0)
            return new[] { ((defaultStore ?? "Main"), 1m) };

        // Entries with a blank store go to the default store. Regular and overtime hours are
        // summed per store, and stores with zero or negative totals are dropped.
        var grouped = entries
            .GroupBy(x => string.IsNullOrWhiteSpace(x.StoreId) ? (defaultStore ?? "Main") : x.StoreId)
            .Select(g => new { Store = g.Key, Hours = g.Sum(x => x.RegularHours + x.OvertimeHours) })
            .Where(x => x.Hours > 0m)
            .ToList();

        decimal total = grouped.Sum(x => x.Hours);
        // If every group was dropped, the total is zero; returning early here avoids dividing by
        // zero.
        if (total <= 0m)
            return new[] { ((defaultStore ?? "Main"), 1m) };

        // For example, 10 hours at store A and 20 at store B give ratios 0.333333 and 0.666667.
        return grouped.Select(x => (x.Store, Math.Round(x.Hours / total, 6, MidpointRounding.AwayFromZero))).ToList();
    }

    /// <summary>
    /// Used only on accrual basis, as a flat rate on gross pay.
    /// </summary>
    private static readonly decimal EmployerPayrollTaxRate = 0.0765m;
}
