/*
 * Holds one recipient's 1099-MISC data for a tax year, tied to a vendor by VendorId. Its amount
 * properties and StateIdNumber share names with Misc1099FieldMap keys. That map names the two
 * parties Company and Vendor rather than Payer and Recipient.
 */
namespace zendeDex.Models.Forms1099;

public sealed class Form1099Misc
{
    public Guid VendorId { get; set; }
    public int TaxYear { get; set; }
    public string PayerName { get; set; } = string.Empty;
    public string PayerEin { get; set; } = string.Empty;
    public string PayerAddress { get; set; } = string.Empty;
    public string RecipientName { get; set; } = string.Empty;
    public string RecipientTin { get; set; } = string.Empty;
    public string RecipientAddress { get; set; } = string.Empty;
    public decimal Rent { get; set; }
    public decimal Royalties { get; set; }
    public decimal OtherIncome { get; set; }
    public decimal FederalWithholding { get; set; }
    public decimal StateWages { get; set; }
    public decimal StateTax { get; set; }
    public string StateIdNumber { get; set; } = string.Empty;
}
