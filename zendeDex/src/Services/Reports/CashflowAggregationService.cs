/*
 * Builds a cash flow statement, a dated timeline and a row-level detail list for one company from
 * its income transactions, expense ledger rows and bill payments. Each public query first calls
 * LoadDetailContextAsync to pull one period's rows from the income, expense and bill services. The
 * statement and timeline also compute an opening balance by repeating that load over a window that
 * starts ten years before today and ends the day before the filter's start date. Rows are sorted
 * into operating, investing and financing by keyword checks on their text, and a financing match
 * is tested before the investing one.
 */
using zendeDex.Database;
using zendeDex.Services.Bills;
using zendeDex.Services.Expenses;
using zendeDex.Services.Income;

namespace zendeDex.Services.Reports;

public sealed class CashflowAggregationService
{
    private readonly IncomeAggregationService _incomeService;
    private readonly ExpenseAggregationService _expenseService;
    private readonly BillLedgerService _billService;

    public CashflowAggregationService(ICompanyDbContextFactory companyDbContextFactory)
    {
        var settings = new SettingsService();
        _incomeService = new IncomeAggregationService(companyDbContextFactory, settings);
        // The expense aggregation receives the same income service instance, so both share one
        // settings object and one context factory.
        _expenseService = new ExpenseAggregationService(new ExpenseLedgerService(companyDbContextFactory, settings), _incomeService);
        _billService = new BillLedgerService(companyDbContextFactory);
    }

    /// <summary>
    /// Vendor choices merge only the expense and bill option lists, while stores and categories
    /// merge all three sources; MergeOptions puts "All" first in each list.
    /// </summary>
    public async Task<CashflowFilterOptions> GetFilterOptionsAsync(Guid companyId, CancellationToken ct = default)
    {
        var income = await _incomeService.GetFilterOptionsAsync(companyId, ct);
        var expense = await _expenseService.GetFilterOptionsAsync(companyId, ct);
        var bill = await _billService.GetFilterOptionsAsync(companyId, ct);

        return new CashflowFilterOptions
        {
            Stores = MergeOptions(income.Stores, expense.Stores, bill.Stores),
            Categories = MergeOptions(income.Categories, expense.Categories, bill.Categories),
            Vendors = MergeOptions(expense.Vendors, bill.Vendors)
        };
    }

    /// <summary>
    /// Income and expense rows are split by complementary predicates, so each row lands in exactly
    /// one section. Bill payments split only between operating and financing, and a payment whose
    /// bill is classed as investing still counts as operating.
    /// </summary>
    public async Task<CashflowStatementData> GetStatementAsync(Guid companyId, CashflowFilter filter, CancellationToken ct = default)
    {
        var detail = await LoadDetailContextAsync(companyId, filter, ct);
        var beginning = await GetBeginningBalanceAsync(companyId, filter, ct);

        var incomeTotal = detail.IncomeRows.Where(x => !IsFinancingIn(x.Category, x.Description, x.IncomeType) && !IsInvestingCategory(x.Category, x.Description)).Sum(x => x.Amount);
        var expenseTotal = detail.ExpenseRows.Where(x => !IsFinancingOut(x.Category, x.Description) && !IsInvestingCategory(x.Category, x.Description)).Sum(x => x.Amount);
        // A payment whose BillEntryId is not found in BillById cannot be tested against its bill's
        // text, so it stays in operating.
        var billPaymentsTotal = detail.BillPayments.Where(x => !(detail.BillById.TryGetValue(x.BillEntryId, out var bill) && IsFinancingOut(bill.Category, bill.Description))).Sum(x => x.AmountPaid);
        // When the flag is set, the remaining balance of every Unpaid or Overdue bill in the
        // period's bill rows is subtracted from operating; otherwise the adjustment is zero.
        var unpaidBillsAdjustment = filter.IncludeUnpaidBills
            ? detail.BillRows.Where(x => x.Status == Models.Bills.BillStatus.Unpaid || x.Status == Models.Bills.BillStatus.Overdue).Sum(x => x.BalanceRemaining)
            : 0m;

        // Operating is taken over the income, expense and payment rows that the investing and
        // financing rules below do not match. Financing takes precedence over investing.
        var operating = incomeTotal - expenseTotal - billPaymentsTotal - unpaidBillsAdjustment;

        // An expense such as category "Equipment" with description "Loan repayment" matches
        // IsFinancingOut, so it is excluded here and counted only under financing.
        var investingOut = detail.ExpenseRows.Where(x => !IsFinancingOut(x.Category, x.Description) && IsInvestingCategory(x.Category, x.Description)).Sum(x => x.Amount);
        var investingIn = detail.IncomeRows.Where(x => !IsFinancingIn(x.Category, x.Description, x.IncomeType) && IsInvestingCategory(x.Category, x.Description)).Sum(x => x.Amount);
        var investingNet = investingIn - investingOut;

        var financingIn = detail.IncomeRows.Where(x => IsFinancingIn(x.Category, x.Description, x.IncomeType)).Sum(x => x.Amount);
        // Financing outflows combine expense rows with bill payments whose bill text matches
        // IsFinancingOut, mirroring the exclusion applied to billPaymentsTotal.
        var financingOut = detail.ExpenseRows.Where(x => IsFinancingOut(x.Category, x.Description)).Sum(x => x.Amount)
            + detail.BillPayments.Where(x => detail.BillById.TryGetValue(x.BillEntryId, out var bill) && IsFinancingOut(bill.Category, bill.Description)).Sum(x => x.AmountPaid);

        var financingNet = financingIn - financingOut;
        var totalNet = operating + investingNet + financingNet;
        // The ending balance uses the unrounded totals, and rounding happens only when values are
        // placed in the result.
        var endingBalance = beginning + totalNet;

        // Each row has an in column and an out column. In the Net Cashflow section a signed value
        // goes in the in column when it is non-negative and its absolute value goes in the out
        // column otherwise, so a total of -250.00 shows as in 0, out 250.00, net -250.00.
        var sections = new List<CashflowSection>
        {
            new()
            {
                SectionName = "Operating Activities",
                Rows =
                [
                    Build("Income received", incomeTotal, 0m),
                    Build("Expenses paid", 0m, expenseTotal),
                    Build("Bills paid", 0m, billPaymentsTotal),
                    Build("Unpaid bills adjustment", 0m, unpaidBillsAdjustment)
                ],
                NetCashflow = Round2(operating)
            },
            new()
            {
                SectionName = "Investing Activities",
                Rows =
                [
                    Build("Asset/Investment inflows", investingIn, 0m),
                    Build("Asset/Equipment purchases", 0m, investingOut)
                ],
                NetCashflow = Round2(investingNet)
            },
            new()
            {
                SectionName = "Financing Activities",
                Rows =
                [
                    Build("Loan/Owner proceeds", financingIn, 0m),
                    Build("Repayments/Owner draws", 0m, financingOut)
                ],
                NetCashflow = Round2(financingNet)
            },
            new()
            {
                SectionName = "Net Cashflow",
                Rows =
                [
                    Build("Total net cashflow", totalNet >= 0 ? totalNet : 0m, totalNet < 0 ? Math.Abs(totalNet) : 0m),
                    Build("Beginning cash balance", beginning >= 0 ? beginning : 0m, beginning < 0 ? Math.Abs(beginning) : 0m),
                    Build("Ending cash balance", endingBalance >= 0 ? endingBalance : 0m, endingBalance < 0 ? Math.Abs(endingBalance) : 0m)
                ],
                NetCashflow = Round2(totalNet)
            }
        };

        // Every summary figure is rounded on its own from an unrounded total, so the rounded
        // section nets can differ from the rounded total by a cent.
        return new CashflowStatementData
        {
            Summary = new CashflowSummary
            {
                NetOperatingCashflow = Round2(operating),
                NetInvestingCashflow = Round2(investingNet),
                NetFinancingCashflow = Round2(financingNet),
                TotalNetCashflow = Round2(totalNet),
                BeginningCashBalance = Round2(beginning),
                EndingCashBalance = Round2(endingBalance)
            },
            Sections = sections
        };
    }

    /// <summary>
    /// All three series come from one load and one opening balance. No unpaid-bill adjustment is
    /// applied here, so the last running balance can differ from the statement's ending balance
    /// when IncludeUnpaidBills is set.
    /// </summary>
    public async Task<CashflowTimelineData> GetTimelineAsync(Guid companyId, CashflowFilter filter, CancellationToken ct = default)
    {
        var detail = await LoadDetailContextAsync(companyId, filter, ct);
        var beginning = await GetBeginningBalanceAsync(companyId, filter, ct);

        var daily = BuildTimeline(detail, beginning, TimelineBucket.Daily);
        var weekly = BuildTimeline(detail, beginning, TimelineBucket.Weekly);
        var monthly = BuildTimeline(detail, beginning, TimelineBucket.Monthly);

        return new CashflowTimelineData
        {
            Daily = daily,
            Weekly = weekly,
            Monthly = monthly
        };
    }

    /// <summary>
    /// Returns one row per income transaction, expense row and bill payment. The scope is "All",
    /// empty, or a "Prefix:value" string. Income rows carry their IncomeType in the Vendor column.
    /// </summary>
    public async Task<IReadOnlyList<CashflowDetailRow>> GetDetailRowsAsync(Guid companyId, CashflowFilter filter, string scope = "All", CancellationToken ct = default)
    {
        var detail = await LoadDetailContextAsync(companyId, filter, ct);

        var rows = new List<CashflowDetailRow>();
        rows.AddRange(detail.IncomeRows.Select(x => new CashflowDetailRow
        {
            Date = x.TransactionDate.Date,
            Section = IsFinancingIn(x.Category, x.Description, x.IncomeType) ? "Financing" : IsInvestingCategory(x.Category, x.Description) ? "Investing" : "Operating",
            Category = x.Category,
            Vendor = x.IncomeType,
            Store = x.Store,
            CashIn = Round2(x.Amount),
            CashOut = 0m,
            Net = Round2(x.Amount),
            Description = x.Description
        }));

        rows.AddRange(detail.ExpenseRows.Select(x => new CashflowDetailRow
        {
            Date = x.Date.Date,
            Section = IsFinancingOut(x.Category, x.Description) ? "Financing" : IsInvestingCategory(x.Category, x.Description) ? "Investing" : "Operating",
            Category = x.Category,
            Vendor = x.Vendor,
            Store = x.StoreLocation,
            CashIn = 0m,
            CashOut = Round2(x.Amount),
            Net = Round2(-x.Amount),
            Description = x.Description
        }));

        rows.AddRange(detail.BillPayments.Select(x =>
        {
            // GetValueOrDefault yields null when the payment's bill is missing from the lookup.
            // The row then falls back to "Bills", "Unknown", "Main" and "Bill payment", and its
            // section is Operating.
            var bill = detail.BillById.GetValueOrDefault(x.BillEntryId);
            return new CashflowDetailRow
            {
                Date = x.PaymentDate.Date,
                Section = bill is not null && IsFinancingOut(bill.Category, bill.Description) ? "Financing" : bill is not null && IsInvestingCategory(bill.Category, bill.Description) ? "Investing" : "Operating",
                Category = bill?.Category ?? "Bills",
                Vendor = bill?.Vendor ?? "Unknown",
                Store = bill?.StoreLocation ?? "Main",
                CashIn = 0m,
                CashOut = Round2(x.AmountPaid),
                Net = Round2(-x.AmountPaid),
                Description = bill?.Description ?? "Bill payment"
            };
        }));

        IEnumerable<CashflowDetailRow> filtered = rows;
        // A scope with an unrecognized prefix, such as "Foo:x", leaves every row in place, and
        // prefixes are matched case-insensitively.
        if (!string.IsNullOrWhiteSpace(scope) && !string.Equals(scope, "All", StringComparison.OrdinalIgnoreCase))
        {
            if (scope.StartsWith("Category:", StringComparison.OrdinalIgnoreCase))
            {
                // The value after the prefix is not trimmed, so "Category: Rent" compares against
                // " Rent" and matches only a category with that leading space.
                var category = scope["Category:".Length..];
                filtered = filtered.Where(x => x.Category.Equals(category, StringComparison.OrdinalIgnoreCase));
            }
            else if (scope.StartsWith("Store:", StringComparison.OrdinalIgnoreCase))
            {
                var store = scope["Store:".Length..];
                filtered = filtered.Where(x => x.Store.Equals(store, StringComparison.OrdinalIgnoreCase));
            }
            else if (scope.StartsWith("Vendor:", StringComparison.OrdinalIgnoreCase))
            {
                var vendor = scope["Vendor:".Length..];
                filtered = filtered.Where(x => x.Vendor.Equals(vendor, StringComparison.OrdinalIgnoreCase));
            }
            else if (scope.StartsWith("Section:", StringComparison.OrdinalIgnoreCase))
            {
                var section = scope["Section:".Length..];
                filtered = filtered.Where(x => x.Section.Equals(section, StringComparison.OrdinalIgnoreCase));
            }
        }

        // Newest dates come first, and rows on the same date are ordered by section name.
        return filtered
            .OrderByDescending(x => x.Date)
            .ThenBy(x => x.Section)
            .ToList();
    }

    /// <summary>
    /// Date range, store and category go to all three sources. Vendor goes only to expenses, bills
    /// and payments, and payment method and bill status are fixed to "All".
    /// </summary>
    private async Task<CashflowDetailContext> LoadDetailContextAsync(Guid companyId, CashflowFilter filter, CancellationToken ct)
    {
        var incomeRows = await _incomeService.GetTransactionsAsync(companyId, new IncomeFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Store = filter.Store,
            Category = filter.Category,
            PaymentMethod = "All"
        }, ct);

        var expenseDashboard = await _expenseService.GetDashboardAsync(companyId, new ExpenseFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Category = filter.Category,
            Vendor = filter.Vendor,
            PaymentMethod = "All",
            StoreLocation = filter.Store
        }, ct);
        var expenseRows = expenseDashboard.LedgerRows;

        // These bill rows come under the period filter and feed only the unpaid-bills adjustment.
        // Payments are fetched separately by their own date range.
        var billRows = await _billService.GetLedgerRowsAsync(companyId, new BillFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Category = filter.Category,
            Vendor = filter.Vendor,
            Status = "All",
            StoreLocation = filter.Store
        }, ct);

        var billPayments = await _billService.GetPaymentsInRangeAsync(companyId, filter.StartDate, filter.EndDate, filter.Vendor, filter.Category, filter.Store, ct);
        // Loads every bill from ten years back to one year ahead, ignoring the filter, so a
        // payment can still be classified when its bill lies outside the period or the filter.
        var fullBills = await _billService.GetLedgerRowsAsync(companyId, new BillFilter
        {
            StartDate = DateTime.Today.AddYears(-10),
            EndDate = DateTime.Today.AddYears(1),
            Category = "All",
            Vendor = "All",
            Status = "All",
            StoreLocation = "All"
        }, ct);
        // ToDictionary throws ArgumentException if two rows share a BillId.
        var billById = fullBills.ToDictionary(x => x.BillId);

        return new CashflowDetailContext
        {
            IncomeRows = incomeRows,
            ExpenseRows = expenseRows,
            BillRows = billRows,
            BillPayments = billPayments,
            BillById = billById
        };
    }

    /// <summary>
    /// Sums all three sections over the prior window using the same partition rules as the
    /// statement, but with no unpaid-bill adjustment. For a start date on the first of a month, the
    /// window ends on the last day of the previous month.
    /// </summary>
    private async Task<decimal> GetBeginningBalanceAsync(Guid companyId, CashflowFilter filter, CancellationToken ct)
    {
        var historyStart = DateTime.Today.AddYears(-10);
        var priorEnd = filter.StartDate.Date.AddDays(-1);
        // A start date more than ten years before today leaves no prior window, so the opening
        // balance is zero.
        if (priorEnd < historyStart)
        {
            return 0m;
        }

        var prior = await LoadDetailContextAsync(companyId, new CashflowFilter
        {
            StartDate = historyStart,
            EndDate = priorEnd,
            Store = filter.Store,
            Category = filter.Category,
            Vendor = filter.Vendor,
            IncludeUnpaidBills = false
        }, ct);

        var operating = prior.IncomeRows.Where(x => !IsFinancingIn(x.Category, x.Description, x.IncomeType) && !IsInvestingCategory(x.Category, x.Description)).Sum(x => x.Amount)
            - prior.ExpenseRows.Where(x => !IsFinancingOut(x.Category, x.Description) && !IsInvestingCategory(x.Category, x.Description)).Sum(x => x.Amount)
            - prior.BillPayments.Where(x => !(prior.BillById.TryGetValue(x.BillEntryId, out var bill) && IsFinancingOut(bill.Category, bill.Description))).Sum(x => x.AmountPaid);

        var investing = prior.IncomeRows.Where(x => !IsFinancingIn(x.Category, x.Description, x.IncomeType) && IsInvestingCategory(x.Category, x.Description)).Sum(x => x.Amount)
            - prior.ExpenseRows.Where(x => !IsFinancingOut(x.Category, x.Description) && IsInvestingCategory(x.Category, x.Description)).Sum(x => x.Amount);

        var financing = prior.IncomeRows.Where(x => IsFinancingIn(x.Category, x.Description, x.IncomeType)).Sum(x => x.Amount)
            - prior.ExpenseRows.Where(x => IsFinancingOut(x.Category, x.Description)).Sum(x => x.Amount)
            - prior.BillPayments.Where(x => prior.BillById.TryGetValue(x.BillEntryId, out var bill) && IsFinancingOut(bill.Category, bill.Description)).Sum(x => x.AmountPaid);

        return Round2(operating + investing + financing);
    }

    /// <summary>
    /// Per bucket, CashIn adds every income row and CashOut every expense row, whatever their
    /// section, and BillsPaid adds every payment. Only buckets that hold some activity appear, so
    /// empty days, weeks or months are skipped.
    /// </summary>
    private static IReadOnlyList<CashflowTimelinePoint> BuildTimeline(CashflowDetailContext detail, decimal beginningBalance, TimelineBucket bucket)
    {
        var map = new Dictionary<DateTime, CashflowTimelinePoint>();

        foreach (var income in detail.IncomeRows)
        {
            var key = BucketStart(income.TransactionDate.Date, bucket);
            GetOrCreate(map, key, bucket).CashIn += income.Amount;
        }

        foreach (var expense in detail.ExpenseRows)
        {
            var key = BucketStart(expense.Date.Date, bucket);
            GetOrCreate(map, key, bucket).CashOut += expense.Amount;
        }

        foreach (var payment in detail.BillPayments)
        {
            var key = BucketStart(payment.PaymentDate.Date, bucket);
            GetOrCreate(map, key, bucket).BillsPaid += payment.AmountPaid;
        }

        // Dictionary enumeration order is not date order, so points are sorted before the running
        // balance is accumulated.
        var points = map.Values.OrderBy(x => x.PeriodStart).ToList();
        var running = beginningBalance;
        // Each bucket's amounts are rounded first, and the running balance adds the rounded
        // NetCash, so it always equals the beginning balance plus the displayed nets.
        foreach (var point in points)
        {
            point.CashIn = Round2(point.CashIn);
            point.CashOut = Round2(point.CashOut);
            point.BillsPaid = Round2(point.BillsPaid);
            point.NetCash = Round2(point.CashIn - point.CashOut - point.BillsPaid);
            running += point.NetCash;
            point.RunningBalance = Round2(running);
        }

        return points;
    }

    /// <summary>
    /// Creates a point the first time its bucket key is seen. Later calls return the same instance,
    /// and the caller adds to its totals.
    /// </summary>
    private static CashflowTimelinePoint GetOrCreate(Dictionary<DateTime, CashflowTimelinePoint> map, DateTime key, TimelineBucket bucket)
    {
        if (map.TryGetValue(key, out var point))
        {
            return point;
        }

        // Month names in the labels come from the current culture's date formatting.
        var label = bucket switch
        {
            TimelineBucket.Daily => key.ToString("MMM dd"),
            TimelineBucket.Weekly => $"Week of {key:MMM dd}",
            TimelineBucket.Monthly => key.ToString("yyyy MMM"),
            _ => key.ToString("yyyy-MM-dd")
        };

        point = new CashflowTimelinePoint
        {
            PeriodStart = key,
            PeriodLabel = label
        };

        map[key] = point;
        return point;
    }

    /// <summary>
    /// Weekly buckets start on Monday. Sunday (DayOfWeek 0) gives (0+6)%7 = 6 and steps back six
    /// days, and Wednesday (3) gives 2 and steps back two. Monthly keys drop the time and the day.
    /// </summary>
    private static DateTime BucketStart(DateTime date, TimelineBucket bucket)
    {
        return bucket switch
        {
            TimelineBucket.Daily => date.Date,
            TimelineBucket.Weekly => date.AddDays(-(((int)date.DayOfWeek + 6) % 7)).Date,
            TimelineBucket.Monthly => new DateTime(date.Year, date.Month, 1),
            _ => date.Date
        };
    }

    /// <summary>
    /// Matching is a lowercase substring test on category and description joined by a space.
    /// "Assets" matches "asset", and a description like "New equipment lease" makes the row
    /// investing.
    /// </summary>
    private static bool IsInvestingCategory(string category, string description)
    {
        var text = ($"{category} {description}").ToLowerInvariant();
        return text.Contains("asset") || text.Contains("equipment") || text.Contains("capex") || text.Contains("investment");
    }

    /// <summary>
    /// The income type is included in the text. Because the parts are joined with spaces, a phrase
    /// can span them: category "Loan" with description "proceeds" gives "loan proceeds" and
    /// matches.
    /// </summary>
    private static bool IsFinancingIn(string category, string description, string incomeType)
    {
        var text = ($"{category} {description} {incomeType}").ToLowerInvariant();
        return text.Contains("loan proceeds") || text.Contains("owner contribution") || text.Contains("financing") || text.Contains("capital injection");
    }

    /// <summary>
    /// "financing" appears in both the inflow and the outflow lists, so the direction of a row
    /// comes only from whether it is income or expense.
    /// </summary>
    private static bool IsFinancingOut(string category, string description)
    {
        var text = ($"{category} {description}").ToLowerInvariant();
        return text.Contains("loan repayment") || text.Contains("owner draw") || text.Contains("distribution") || text.Contains("financing");
    }

    /// <summary>
    /// Rounding the inputs before subtracting makes NetAmount equal the displayed in minus out.
    /// </summary>
    private static CashflowBreakdownRow Build(string label, decimal cashIn, decimal cashOut)
    {
        var inValue = Round2(cashIn);
        var outValue = Round2(cashOut);
        return new CashflowBreakdownRow
        {
            Label = label,
            CashIn = inValue,
            CashOut = outValue,
            NetAmount = Round2(inValue - outValue)
        };
    }

    /// <summary>
    /// Blank entries are dropped, and duplicates are removed case-insensitively with the first
    /// spelling kept. "All" always ends up exactly once at index 0: ["rent","Rent","all"] becomes
    /// ["rent","all"], then ["all","rent"] after sorting, then ["All","rent"].
    /// </summary>
    private static IReadOnlyList<string> MergeOptions(params IReadOnlyList<string>[] lists)
    {
        var merged = lists.SelectMany(x => x)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x)
            .ToList();

        if (!merged.Contains("All", StringComparer.OrdinalIgnoreCase))
        {
            merged.Insert(0, "All");
        }
        else
        {
            // Any casing variant of "All" is removed so that only the canonical spelling is
            // reinserted at the front.
            merged.RemoveAll(x => string.Equals(x, "All", StringComparison.OrdinalIgnoreCase));
            merged.Insert(0, "All");
        }

        return merged;
    }

    /// <summary>
    /// Midpoint values round away from zero, so 2.345 becomes 2.35 and -2.345 becomes -2.35.
    /// </summary>
    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    private enum TimelineBucket
    {
        Daily,
        Weekly,
        Monthly
    }

    /// <summary>
    /// Holds the result of one load. BillById covers the wide unfiltered window, while BillRows
    /// holds only the filtered period.
    /// </summary>
    private sealed class CashflowDetailContext
    {
        public IReadOnlyList<Models.Income.IncomeTransaction> IncomeRows { get; init; } = [];
        public IReadOnlyList<ExpenseLedgerRow> ExpenseRows { get; init; } = [];
        public IReadOnlyList<BillLedgerRow> BillRows { get; init; } = [];
        public IReadOnlyList<Models.Bills.BillPaymentEntry> BillPayments { get; init; } = [];
        /// <summary>
        /// Keyed by BillId and looked up with a payment's BillEntryId; the empty default lets a
        /// context built without bills classify every payment as operating.
        /// </summary>
        public IReadOnlyDictionary<Guid, BillLedgerRow> BillById { get; init; } = new Dictionary<Guid, BillLedgerRow>();
    }
}
