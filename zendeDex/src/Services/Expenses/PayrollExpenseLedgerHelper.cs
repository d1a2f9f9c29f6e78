using System.Security.Cryptography;
using System.Text;
using zendeDex.Models;
using zendeDex.Models.Accounting;
using zendeDex.Models.Payroll;

namespace zendeDex.Services.Expenses;

/// <summary>
/// Synthetic <see cref="Expense"/> rows for payroll-related cash impact on the P&amp;L (GL cash credit).
/// Accrual vs cash posting for wages and employer payroll taxes.
/// Employer amounts come from <see cref="Paycheck"/> rows (stored benefits/comp; tax from gross at 7.65%).
/// Reporting adds these on top of the expense ledger when building financial reports; <see cref="zendeDex.Services.GeneralLedgerBackfillService"/> posts matching GL lines when a batch is finalized.
/// </summary>
public static class PayrollExpenseLedgerHelper
{
    public const string VendorName = "Payroll (auto)";
    public const string TaxVendorName = "Payroll taxes (auto)";
    public const string CategoryName = "Payroll";
    public const string PaymentMethodLabel = "Payroll";

    /// <summary>Employer FICA rate applied to each paycheck gross.</summary>
    private const decimal EmployerPayrollTaxRate = 0.0765m;

    /// <summary>
    /// Total employer cost per batch: gross + 7.65% tax + benefits. Tax is rounded per paycheck
    /// before summing, e.g. gross 1000.10 gives 76.51 tax. Workers comp premium is not included
    /// here, unlike the wages-and-benefits portion.
    /// </summary>
    public static decimal ComputeBatchEmployerExpense(IReadOnlyList<Paycheck> paychecks)
    {
        decimal sum = 0m;
        foreach (var p in paychecks)
        {
            // Rounding each check to cents keeps this total equal to the tax portion summed check
            // by check; rounding once at the end could differ by a cent.
            var employerTaxes = Math.Round(p.GrossPay * EmployerPayrollTaxRate, 2, MidpointRounding.AwayFromZero);
            sum += p.GrossPay + employerTaxes + p.EmployerBenefitContributions;
        }

        return Math.Round(sum, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>Employer wage + benefit + workers comp components.</summary>
    public static decimal ComputeWagesAndBenefitsPortion(IReadOnlyList<Paycheck> paychecks)
    {
        decimal sum = 0m;
        foreach (Paycheck p in paychecks)
            sum += p.GrossPay + p.EmployerBenefitContributions + p.EmployerWorkersCompPremium;

        return Math.Round(sum, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Sums per-paycheck rounded tax, so it matches the tax part of the batch total; an empty list
    /// gives 0.
    /// </summary>
    public static decimal ComputeEmployerPayrollTaxPortion(IReadOnlyList<Paycheck> paychecks)
    {
        decimal sum = 0m;
        foreach (Paycheck p in paychecks)
            sum += Math.Round(p.GrossPay * EmployerPayrollTaxRate, 2, MidpointRounding.AwayFromZero);

        return Math.Round(sum, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>Accrual: expense recorded on the pay date.</summary>
    public static DateTime GetAccrualExpenseDate(PayrollBatch batch) => batch.PayDate.Date;

    /// <summary>Cash-basis disbursement timing: NACHA sent date, else finalize date, else pay date.</summary>
    public static DateTime GetCashDisbursementDate(PayrollBatch batch) =>
        (batch.NachaSentAt ?? batch.FinalizedAt ?? batch.PayDate).Date;

    /// <summary>
    /// Date for the synthetic <see cref="Expense"/> that posts employer payroll taxes.
    /// Accrual: remittance date when set; otherwise pay date. Cash: remittance date when set; otherwise cash disbursement date.
    /// </summary>
    public static DateTime GetEmployerTaxExpenseDate(PayrollBatch batch, AccountingBasis basis)
    {
        if (basis == AccountingBasis.Accrual)
            return batch.EmployerPayrollTaxRemittanceDate?.Date ?? batch.PayDate.Date;

        // Remittance date wins under both bases; only the fallback differs between accrual and
        // cash.
        return batch.EmployerPayrollTaxRemittanceDate?.Date ?? GetCashDisbursementDate(batch);
    }

    public static DateTime GetWagesExpenseDateForSplit(PayrollBatch batch, AccountingBasis basis) =>
        basis == AccountingBasis.Accrual ? GetAccrualExpenseDate(batch) : GetCashDisbursementDate(batch);

    /// <summary>
    /// Deterministic id derived from the batch id and <paramref name="lineKind"/> (empty for the base line).
    /// </summary>
    public static Guid StableSyntheticEntryId(Guid payrollBatchId, string lineKind)
    {
        // An empty or null kind yields the base key with no trailing colon, so the base line's id
        // differs from any kinded line's id.
        var key = string.IsNullOrEmpty(lineKind)
            ? $"PayrollExpenseLedger:{payrollBatchId:N}"
            : $"PayrollExpenseLedger:{payrollBatchId:N}:{lineKind}";
        // First 16 bytes of SHA-256 over a fixed key give the same Guid on every run, so reposting
        // a batch hits the same row instead of duplicating it. Changing the key format changes
        // every existing id.
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(key));
        Span<byte> g = stackalloc byte[16];
        bytes.AsSpan(0, 16).CopyTo(g);
        return new Guid(g);
    }
}
