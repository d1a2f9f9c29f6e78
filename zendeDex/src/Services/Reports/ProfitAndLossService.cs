/*
 * Builds a company's profit-and-loss statement and a flat list of detail rows from net-income
 * dashboard and detail data. Each public report method turns the report filter into a
 * NetIncomeFilter with Category "All", then may drop unpaid and overdue bills before any totals
 * are taken. Each bill counts at full value, balance remaining plus amount paid, and is subtracted
 * after expenses. Private builders group the same kept rows by store, vendor and date. Money
 * figures are rounded to two places, with halves rounded away from zero.
 */
using zendeDex.Database;
using zendeDex.Models.Bills;
using zendeDex.Services.Bills;
using zendeDex.Services.Expenses;
using zendeDex.Services.Finance;
using zendeDex.Services.Income;

namespace zendeDex.Services.Reports;

public sealed class ProfitAndLossService {
    private readonly IncomeAggregationService _incomeService;
    private readonly ExpenseAggregationService _expenseService;
    private readonly BillLedgerService _billService;
    private readonly NetIncomeAggregationService _netIncomeService;

    /// <summary>
    /// Builds its own service graph from the factory, and one SettingsService instance is shared by
    /// the income, expense ledger and net-income services.
    /// </summary>
    public ProfitAndLossService(ICompanyDbContextFactory companyDbContextFactory) {
        var settings = new SettingsService();
        _incomeService = new IncomeAggregationService(companyDbContextFactory, settings);
        _expenseService = new ExpenseAggregationService(new ExpenseLedgerService(companyDbContextFactory, settings), _incomeService);
        _billService = new BillLedgerService(companyDbContextFactory);
        _netIncomeService = new NetIncomeAggregationService(companyDbContextFactory, settings);
    }

    /// <summary>
    /// Copies only the store, vendor and payment method lists from the net-income options.
    /// </summary>
    public async Task<ProfitAndLossFilterOptions> GetFilterOptionsAsync(Guid companyId, CancellationToken ct = default) {
        var options = await _netIncomeService.GetFilterOptionsAsync(companyId, ct);
        return new ProfitAndLossFilterOptions {
            Stores = options.Stores,
            Vendors = options.Vendors,
            PaymentMethods = options.PaymentMethods
        };
    }

    public async Task<ProfitAndLossStatementData> GetStatementAsync(Guid companyId, ProfitAndLossFilter filter, CancellationToken ct = default) {
        var netFilter = new NetIncomeFilter {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Store = filter.Store,
            Category = "All",
            Vendor = filter.Vendor,
            PaymentMethod = filter.PaymentMethod
        };

        // Both calls use the same filter: the dashboard supplies the summary totals, per-category
        // figures and trend, while the detail call supplies the raw rows, bills included.
        var net = await _netIncomeService.GetDashboardAsync(companyId, netFilter, ct);
        var detailData = await _netIncomeService.GetDetailAsync(companyId, netFilter, ct);
        IReadOnlyList<BillLedgerRow> billRows = detailData.BillLedgerRows;
        // When unpaid bills are excluded, only bills whose status is neither Unpaid nor Overdue
        // remain. The bill total, bill section, breakdowns and trend all use this reduced set.
        if (!filter.IncludeUnpaidBills)
            billRows = billRows.Where(x => x.Status != BillStatus.Unpaid && x.Status != BillStatus.Overdue).ToList();

        // A bill counts in full whatever its status, so 40 remaining plus 60 paid adds 100.
        var totalBills = billRows.Sum(x => x.BalanceRemaining + x.AmountPaid);
        // Gross profit is total income, with nothing deducted.
        var grossProfit = net.Summary.TotalIncome;
        var operatingIncome = net.Summary.TotalIncome - net.Summary.TotalExpenses;
        // With income 1000, expenses 300 and bills 200, operating income is 700, net profit is 500
        // and the margin is 50.
        var netProfit = net.Summary.TotalIncome - net.Summary.TotalExpenses - totalBills;
        // A margin of zero is used when income is zero or negative, which avoids dividing by zero.
        // The margin comes from unrounded values and is rounded only in the summary.
        var margin = net.Summary.TotalIncome <= 0 ? 0 : (netProfit / net.Summary.TotalIncome) * 100m;

        // Only categories with positive income become rows, so one category can show up in both
        // the income and the expense sections.
        var incomeRows = net.FinancialSummary
            .Where(x => x.Income > 0)
            .Select(x => new ProfitAndLossCategoryRow { Category = x.Category, Amount = Round2(x.Income), SourceType = "Income" })
            .OrderByDescending(x => x.Amount)
            .ToList();

        var expenseRows = net.FinancialSummary
            .Where(x => x.Expenses > 0)
            .Select(x => new ProfitAndLossCategoryRow { Category = x.Category, Amount = Round2(x.Expenses), SourceType = "Expense" })
            .OrderByDescending(x => x.Amount)
            .ToList();

        // Bills are grouped by their exact category text, so keys that differ only in case stay
        // separate.
        var billRowsByCategory = billRows
            .GroupBy(x => x.Category)
            .Select(g => new ProfitAndLossCategoryRow {
                Category = g.Key,
                Amount = Round2(g.Sum(x => x.BalanceRemaining + x.AmountPaid)),
                SourceType = "Bills"
            })
            .OrderByDescending(x => x.Amount)
            .ToList();

        var storeBreakdown = BuildStoreBreakdown(detailData, billRows);
        var vendorBreakdown = BuildVendorBreakdown(detailData, billRows);
        var trend = BuildTrend(net.Trend, detailData, billRows);

        return new ProfitAndLossStatementData {
            Summary = new ProfitAndLossSummary {
                TotalIncome = Round2(net.Summary.TotalIncome),
                TotalExpenses = Round2(net.Summary.TotalExpenses),
                TotalBills = Round2(totalBills),
                GrossProfit = Round2(grossProfit),
                OperatingIncome = Round2(operatingIncome),
                NetProfit = Round2(netProfit),
                NetMarginPercent = Round2(margin)
            },
            Sections = [
                new ProfitAndLossSection {
                    // Section subtotals add amounts that are already rounded, so they can differ
                    // by a cent or so from summary totals, which round the unrounded sum.
                    SectionName = "Income",
                    Rows = incomeRows,
                    Subtotal = Round2(incomeRows.Sum(x => x.Amount))
                },
                new ProfitAndLossSection {
                    SectionName = "Operating Expenses",
                    Rows = expenseRows,
                    Subtotal = Round2(expenseRows.Sum(x => x.Amount))
                },
                new ProfitAndLossSection {
                    SectionName = "Bills (Paid + Outstanding)",
                    Rows = billRowsByCategory,
                    Subtotal = Round2(billRowsByCategory.Sum(x => x.Amount))
                }
            ],
            StoreBreakdown = storeBreakdown,
            VendorBreakdown = vendorBreakdown,
            Trend = trend
        };
    }

    /// <summary>
    /// Needs only the detail call, and yields one row per income transaction, expense ledger row
    /// and kept bill.
    /// </summary>
    public async Task<IReadOnlyList<ProfitAndLossDetailRow>> GetDetailRowsAsync(Guid companyId, ProfitAndLossFilter filter, CancellationToken ct = default) {
        var netFilter = new NetIncomeFilter {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Store = filter.Store,
            Category = "All",
            Vendor = filter.Vendor,
            PaymentMethod = filter.PaymentMethod
        };

        var detailData = await _netIncomeService.GetDetailAsync(companyId, netFilter, ct);
        IReadOnlyList<BillLedgerRow> billRows = detailData.BillLedgerRows;
        if (!filter.IncludeUnpaidBills)
            billRows = billRows.Where(x => x.Status != BillStatus.Unpaid && x.Status != BillStatus.Overdue).ToList();

        var rows = new List<ProfitAndLossDetailRow>();
        // Income rows put the income type in the Vendor column.
        rows.AddRange(detailData.IncomeTransactions.Select(x => new ProfitAndLossDetailRow {
            Date = x.TransactionDate.Date,
            Source = "Income",
            Category = x.Category,
            Vendor = x.IncomeType,
            Store = x.Store,
            PaymentMethod = x.PaymentMethod,
            Amount = Round2(x.Amount),
            Status = "Posted",
            Description = x.Description
        }));

        rows.AddRange(detailData.ExpenseLedgerRows.Select(x => new ProfitAndLossDetailRow {
            Date = x.Date.Date,
            Source = "Expense",
            Category = x.Category,
            Vendor = x.Vendor,
            Store = x.StoreLocation,
            PaymentMethod = x.PaymentMethod,
            Amount = Round2(x.Amount),
            Status = "Posted",
            Description = x.Description
        }));

        // Bill rows are dated by due date and show the status enum name, while income and expense
        // rows are always "Posted".
        rows.AddRange(billRows.Select(x => new ProfitAndLossDetailRow {
            Date = x.DueDate.Date,
            Source = "Bills",
            Category = x.Category,
            Vendor = x.Vendor,
            Store = x.StoreLocation,
            PaymentMethod = x.PaymentMethod,
            Amount = Round2(x.BalanceRemaining + x.AmountPaid),
            Status = x.Status.ToString(),
            Description = x.Description
        }));

        IEnumerable<ProfitAndLossDetailRow> filtered = rows;
        // "Income" keeps only income rows and "Expense" keeps both expenses and bills. Any other
        // value keeps every row.
        if (filter.CategoryType.Equals("Income", StringComparison.OrdinalIgnoreCase))
            filtered = filtered.Where(x => x.Source == "Income");
        else if (filter.CategoryType.Equals("Expense", StringComparison.OrdinalIgnoreCase))
            filtered = filtered.Where(x => x.Source == "Expense" || x.Source == "Bills");

        // Rows are listed newest first, and rows on the same day are ordered by source name.
        return filtered.OrderByDescending(x => x.Date).ThenBy(x => x.Source).ToList();
    }

    private static IReadOnlyList<ProfitAndLossStoreBreakdown> BuildStoreBreakdown(
        NetIncomeDetailData detail,
        IReadOnlyList<BillLedgerRow> billRows) {
        // Stores are gathered from all three row sets, blank names are dropped, and duplicates
        // that differ only in case collapse to the first spelling seen.
        var stores = detail.IncomeTransactions.Select(x => x.Store)
            .Concat(detail.ExpenseLedgerRows.Select(x => x.StoreLocation))
            .Concat(billRows.Select(x => x.StoreLocation))
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x)
            .ToList();

        // For each store, every row set is scanned again, matching without regard to case. Stores
        // are then ranked by net profit, highest first.
        return stores.Select(store => {
            var income = detail.IncomeTransactions.Where(x => x.Store.Equals(store, StringComparison.OrdinalIgnoreCase)).Sum(x => x.Amount);
            var exp = detail.ExpenseLedgerRows.Where(x => x.StoreLocation.Equals(store, StringComparison.OrdinalIgnoreCase)).Sum(x => x.Amount);
            var bills = billRows.Where(x => x.StoreLocation.Equals(store, StringComparison.OrdinalIgnoreCase)).Sum(x => x.BalanceRemaining + x.AmountPaid);
            return new ProfitAndLossStoreBreakdown {
                Store = store,
                Income = Round2(income),
                Expenses = Round2(exp),
                Bills = Round2(bills),
                NetProfit = Round2(income - exp - bills)
            };
        }).OrderByDescending(x => x.NetProfit).ToList();
    }

    private static IReadOnlyList<ProfitAndLossVendorBreakdown> BuildVendorBreakdown(
        NetIncomeDetailData detail,
        IReadOnlyList<BillLedgerRow> billRows) {
        // Vendors come only from expenses and bills, so income sources never appear.
        var vendors = detail.ExpenseLedgerRows.Select(x => x.Vendor)
            .Concat(billRows.Select(x => x.Vendor))
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x)
            .ToList();

        // Each vendor's total cost is its expenses plus its full bill value, and vendors are
        // ranked by that total, highest first.
        return vendors.Select(v => {
            var exp = detail.ExpenseLedgerRows.Where(x => x.Vendor.Equals(v, StringComparison.OrdinalIgnoreCase)).Sum(x => x.Amount);
            var bills = billRows.Where(x => x.Vendor.Equals(v, StringComparison.OrdinalIgnoreCase)).Sum(x => x.BalanceRemaining + x.AmountPaid);
            return new ProfitAndLossVendorBreakdown {
                Vendor = v,
                Expenses = Round2(exp),
                Bills = Round2(bills),
                TotalCost = Round2(exp + bills)
            };
        }).OrderByDescending(x => x.TotalCost).ToList();
    }

    private static IReadOnlyList<ProfitAndLossTrendPoint> BuildTrend(
        IReadOnlyList<NetIncomeTrendPoint> trend,
        NetIncomeDetailData detail,
        IReadOnlyList<BillLedgerRow> bills) {
        // Bills are summed per due date with the time part dropped, so they can be matched to
        // trend days.
        var billByDate = bills.GroupBy(x => x.DueDate.Date)
            .ToDictionary(g => g.Key, g => g.Sum(x => x.BalanceRemaining + x.AmountPaid));

        return trend.Select(x => {
            // A trend day with no bills gets 0. Bills due on dates that the trend lacks are left
            // out of the trend.
            var bill = billByDate.GetValueOrDefault(x.Date.Date);
            return new ProfitAndLossTrendPoint {
                Date = x.Date.Date,
                Income = Round2(x.Income),
                Expenses = Round2(x.Expenses),
                Bills = Round2(bill),
                Net = Round2(x.Income - x.Expenses - bill)
            };
        }).ToList();
    }

    /// <summary>
    /// 2.345 becomes 2.35 and -2.345 becomes -2.35.
    /// </summary>
    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}
