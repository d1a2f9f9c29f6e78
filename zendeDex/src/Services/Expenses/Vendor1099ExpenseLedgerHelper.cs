/*
 * Shared constants and helpers for synthetic expense lines that stand for 1099 vendor payments.
 * The constants give a payment-method label, four category names and a bookkeeping note for each
 * form and box. StableSyntheticEntryId turns a payment id and a line kind into a repeatable Guid
 * by hashing them with SHA-256. The Describe methods build one-line descriptions from a vendor
 * name and a pay date.
 */
using System.Security.Cryptography;
using System.Text;

namespace zendeDex.Services.Expenses;

/// <summary>
/// Tax / bookkeeping categories for Vendor 1099 non-payroll payments (synthetic ledger expenses).
/// References: IRS Form 1099-NEC (nonemployee comp → Box 1) and 1099-MISC (rents 1; royalties 2; other 3).
/// </summary>
public static class Vendor1099ExpenseLedgerHelper
{
    public const string PaymentMethodLabel = "1099";

    public const string CategorySubcontractors = "Subcontractors";
    public const string CategoryRent = "Rent";
    public const string CategoryRoyalties = "Royalties";
    public const string CategoryMiscellaneous = "Miscellaneous";

    public const string NoteNec =
        "Bookkeeping: Subcontractors / contract labor. Report on IRS Form 1099-NEC, Box 1. Federal/state withholding is not included in this expense line.";
    public const string NoteMiscRent = "Bookkeeping: Rent expense. Report on IRS Form 1099-MISC, Box 1 (Rents).";
    public const string NoteMiscRoyalties = "Bookkeeping: Royalties. Report on IRS Form 1099-MISC, Box 2.";
    public const string NoteMiscOther =
        "Bookkeeping: Miscellaneous / other. IRS Form 1099-MISC, Box 3 includes many payment types—reclassify in your books if needed (e.g., to Supplies, Repairs).";

    public static Guid StableSyntheticEntryId(Guid vendor1099PaymentId, string? lineKind)
    {
        // The payment id is written as 32 hex digits without hyphens, and a null lineKind becomes
        // empty, so null and "" give the same id; the same two inputs give the same Guid on every
        // call.
        var key = $"Vendor1099ExpenseLedger:{vendor1099PaymentId:N}:{lineKind ?? string.Empty}";
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(key));
        // Only the first 16 of SHA-256's 32 bytes are kept, which is exactly the size a Guid
        // needs.
        Span<byte> g = stackalloc byte[16];
        bytes.AsSpan(0, 16).CopyTo(g);
        return new Guid(g);
    }

    /// <summary>
    /// The date is printed as year-month-day with the time dropped, and the vendor name goes in as
    /// given; the three Describe methods below differ only in their form and box text.
    /// </summary>
    public static string DescribeNec(string vendorName, DateTime payDate) =>
        $"1099-NEC, Box 1 Nonemployee compensation — {vendorName} — {payDate:yyyy-MM-dd}";

    public static string DescribeMiscRent(string vendorName, DateTime payDate) =>
        $"1099-MISC, Box 1 Rents — {vendorName} — {payDate:yyyy-MM-dd}";

    public static string DescribeMiscRoyalties(string vendorName, DateTime payDate) =>
        $"1099-MISC, Box 2 Royalties — {vendorName} — {payDate:yyyy-MM-dd}";

    public static string DescribeMiscOther(string vendorName, DateTime payDate) =>
        $"1099-MISC, Box 3 Other income — {vendorName} — {payDate:yyyy-MM-dd}";
}
