/*
 * Builds one date-sorted ledger for a company by reading income, expenses, bill payments and AR
 * payments from a per-company context over an inclusive day range. Each source is read without
 * tracking and mapped to LedgerBookTransaction with a signed, two-decimal amount: money in is
 * positive and money out is negative. Bill and AR payments take their description, store and
 * category from parent records held in per-company dictionaries.
 */
using zendeDex.Database;
using zendeDex.Models.AR;
using zendeDex.Models.Bills;
using zendeDex.Models.Expenses;
using zendeDex.Models.Income;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Banking;

public sealed class GeneralLedgerService
{
    private readonly ICompanyDbContextFactory _dbFactory;
    public GeneralLedgerService(ICompanyDbContextFactory dbFactory) => _dbFactory = dbFactory;

    public async Task<IReadOnlyList<LedgerBookTransaction>> GetTransactionsAsync(Guid companyId, DateTime startDate, DateTime endDate, CancellationToken ct = default)
    {
        // The context is disposed when the method returns, so every query must finish before that.
        await using var context = _dbFactory.CreateDbContext(companyId);
        // Dropping the time from both ends and comparing with <= keeps whole days: an end of 5 Mar
        // 09:00 still includes a row at 5 Mar 23:59.
        var start = startDate.Date;
        var end = endDate.Date;
        var items = new List<LedgerBookTransaction>();

        var income = await context.IncomeTransactions.AsNoTracking().Where(x => x.CompanyId == companyId && x.TransactionDate.Date >= start && x.TransactionDate.Date <= end).ToListAsync(ct);
        // The sign comes from Math.Abs, not the stored value, so a stored -12.345 becomes 12.35. A
        // blank description falls back to IncomeType.
        items.AddRange(income.Select(x => new LedgerBookTransaction { Id = x.Id, SourceType = "Income", SourceId = x.Id, TransactionDate = x.TransactionDate.Date, Description = string.IsNullOrWhiteSpace(x.Description) ? x.IncomeType : x.Description, Amount = Round2(Math.Abs(x.Amount)), StoreLocation = string.IsNullOrWhiteSpace(x.Store) ? "Main" : x.Store, Category = x.Category }));

        var expenses = await context.ExpenseEntries.AsNoTracking().Where(x => x.CompanyId == companyId && x.ExpenseDate.Date >= start && x.ExpenseDate.Date <= end).ToListAsync(ct);
        // Expenses are always negative, so 40.005 becomes -40.01.
        items.AddRange(expenses.Select(x => new LedgerBookTransaction { Id = x.Id, SourceType = "Expense", SourceId = x.Id, TransactionDate = x.ExpenseDate.Date, Description = x.Description, Amount = Round2(-Math.Abs(x.Amount)), StoreLocation = string.IsNullOrWhiteSpace(x.StoreLocation) ? "Main" : x.StoreLocation, Category = x.Category }));

        var billPayments = await context.BillPaymentEntries.AsNoTracking().Where(x => x.CompanyId == companyId && x.PaymentDate.Date >= start && x.PaymentDate.Date <= end).ToListAsync(ct);
        // All of the company's bills are loaded, not only those paid in range, so a payment on an
        // older bill still finds its parent.
        var billById = await context.BillEntries.AsNoTracking().Where(x => x.CompanyId == companyId).ToDictionaryAsync(x => x.Id, ct);
        items.AddRange(billPayments.Select(x =>
        {
            // A payment with no matching bill gets null here, which leads to the generic
            // description and the "Bills" category.
            var bill = billById.GetValueOrDefault(x.BillEntryId);
            return new LedgerBookTransaction
            {
                Id = x.Id,
                SourceType = "BillPayment",
                SourceId = x.Id,
                TransactionDate = x.PaymentDate.Date,
                Description = bill == null ? "Bill payment" : $"{bill.Vendor} - {bill.Description}",
                Amount = Round2(-Math.Abs(x.AmountPaid)),
                StoreLocation = bill?.StoreLocation ?? "Main",
                Category = bill?.Category ?? "Bills"
            };
        }));

        var arPayments = await context.ARPaymentEntries.AsNoTracking().Where(x => x.CompanyId == companyId && x.PaymentDate.Date >= start && x.PaymentDate.Date <= end).ToListAsync(ct);
        var invoiceById = await context.ARInvoices.AsNoTracking().Where(x => x.CompanyId == companyId).ToDictionaryAsync(x => x.Id, ct);
        items.AddRange(arPayments.Select(x =>
        {
            // As with bills, a missing invoice falls back to "AR payment" and "Receivables".
            var invoice = invoiceById.GetValueOrDefault(x.InvoiceId);
            return new LedgerBookTransaction
            {
                Id = x.Id,
                SourceType = "ARPayment",
                SourceId = x.Id,
                TransactionDate = x.PaymentDate.Date,
                Description = invoice == null ? "AR payment" : $"{invoice.CustomerName} invoice payment",
                Amount = Round2(Math.Abs(x.AmountPaid)),
                StoreLocation = invoice?.StoreLocation ?? "Main",
                Category = invoice?.Category ?? "Receivables"
            };
        }));

        // OrderBy is stable, so rows with the same date and description keep source order: income,
        // expense, bill, then AR.
        return items.OrderBy(x => x.TransactionDate).ThenBy(x => x.Description).ToList();
    }

    /// <summary>
    /// AwayFromZero turns 2.345 into 2.35 and -2.345 into -2.35. Default banker's rounding would
    /// give 2.34.
    /// </summary>
    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}
