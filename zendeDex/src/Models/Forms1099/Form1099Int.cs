/*
 * Holds one recipient's 1099-INT amounts for a tax year, tied to a vendor by VendorId. It mirrors
 * Form1099Div's identity fields, again with no payer address, and replaces the dividend amounts
 * with interest income and an early withdrawal penalty.
 */
namespace zendeDex.Models.Forms1099;

public sealed class Form1099Int
{
    public Guid VendorId { get; set; }
    public int TaxYear { get; set; }
    public string PayerName { get; set; } = string.Empty;
    public string PayerEin { get; set; } = string.Empty;
    public string RecipientName { get; set; } = string.Empty;
    public string RecipientTin { get; set; } = string.Empty;
    public string RecipientAddress { get; set; } = string.Empty;
    public decimal InterestIncome { get; set; }
    public decimal EarlyWithdrawalPenalty { get; set; }
    public decimal FederalWithholding { get; set; }
    public decimal StateTaxWithheld { get; set; }
}
