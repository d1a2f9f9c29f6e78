/*
 * Plain data carriers for bill filtering, ledger rows, per-category and per-vendor totals, filter
 * choice lists and dashboard figures. They hold values and run no logic beyond a few alias
 * properties.
 */
namespace zendeDex.Services.Bills
{
    public sealed class BillFilter
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Category { get; set; } = "All";
        public string Vendor { get; set; } = "All";
        public string Status { get; set; } = "All";
        public string StoreLocation { get; set; } = "All";
        /// <summary>
        /// Store has no storage of its own and reads and writes StoreLocation, so setting either
        /// name changes what both return.
        /// </summary>
        public string Store { get => StoreLocation; set => StoreLocation = value; }
        public bool UnpaidOnly { get; set; }
        public bool OverdueOnly { get; set; }
    }

    public sealed class BillLedgerRow
    {
        public Guid BillId { get; set; }
        public DateTime DueDate { get; set; }
        public string Vendor { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public decimal Amount { get; set; }
        public decimal AmountPaid { get; set; }
        public decimal BalanceRemaining { get; set; }
        public zendeDex.Models.Bills.BillStatus Status { get; set; }
        public string PaymentMethod { get; set; } = string.Empty;
        public string StoreLocation { get; set; } = string.Empty;
        public string Notes { get; set; } = string.Empty;
        public string BillFilePath { get; set; } = string.Empty;
        public DateTime TransactionDateUtc { get; set; }
        public string CreatedBy { get; set; } = string.Empty;
        public string LastStatusUpdateBy { get; set; } = string.Empty;
        /// <summary>
        /// BillEntryId and Store mirror BillId and StoreLocation. BillExportService takes its
        /// columns from every public property, so exporting these rows writes each of those values
        /// twice, once under each name.
        /// </summary>
        public Guid BillEntryId { get => BillId; set => BillId = value; }
        public string Store { get => StoreLocation; set => StoreLocation = value; }
    }

    public sealed class BillCategorySummary
    {
        public string Category { get; set; } = string.Empty;
        public decimal Amount { get; set; }
    }

    public sealed class BillVendorSummary
    {
        public string Vendor { get; set; } = string.Empty;
        public decimal Amount { get; set; }
    }

    public sealed class BillFilterOptions
    {
        /// <summary>
        /// Each list defaults to an empty array, so a consumer that leaves a list unset sees zero
        /// entries rather than null.
        /// </summary>
        public IReadOnlyList<string> Categories { get; init; } = Array.Empty<string>();
        public IReadOnlyList<string> Vendors { get; init; } = Array.Empty<string>();
        public IReadOnlyList<string> Statuses { get; init; } = Array.Empty<string>();
        public IReadOnlyList<string> Stores { get; init; } = Array.Empty<string>();
    }

    /// <summary>
    /// Figures and lists for one dashboard view, settable only at construction. Every list defaults
    /// to empty, and LargestUpcomingBill shows a dash until a value is supplied.
    /// </summary>
    public sealed class BillDashboardData
    {
        public decimal TotalBillsDue { get; init; }
        public int OverdueBills { get; init; }
        public int BillsDueThisWeek { get; init; }
        public decimal TotalOutstandingBalance { get; init; }
        public string LargestUpcomingBill { get; init; } = "-";
        /// <summary>
        /// Timeline entries are value tuples with named Date and Amount elements, so callers read
        /// them without a separate class.
        /// </summary>
        public IReadOnlyList<(DateTime Date, decimal Amount)> Timeline { get; init; } = Array.Empty<(DateTime, decimal)>();
        public IReadOnlyList<BillCategorySummary> CategoryRows { get; init; } = Array.Empty<BillCategorySummary>();
        public IReadOnlyList<BillVendorSummary> VendorRows { get; init; } = Array.Empty<BillVendorSummary>();
        /// <summary>
        /// Each entry pairs a bill status with an amount.
        /// </summary>
        public IReadOnlyList<(string Status, decimal Amount)> StatusRows { get; init; } = Array.Empty<(string, decimal)>();
        public IReadOnlyList<BillLedgerRow> LedgerRows { get; init; } = Array.Empty<BillLedgerRow>();
    }
}
