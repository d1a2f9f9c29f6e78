/*
 * Holds one recipient's 1099-NEC data for a tax year, tied to a vendor by VendorId. It carries the
 * same payer, recipient and state fields as Form1099Misc, with a single NonEmployeeCompensation
 * amount in place of rent, royalties and other income.
 */
namespace zendeDex.Models.Forms1099;

public sealed class Form1099Nec
{
    public Guid VendorId { get; set; }
    public int TaxYear { get; set; }
    public string PayerName { get; set; } = string.Empty;
    public string PayerEin { get; set; } = string.Empty;
    public string PayerAddress { get; set; } = string.Empty;
    public string RecipientName { get; set; } = string.Empty;
    public string RecipientTin { get; set; } = string.Empty;
    public string RecipientAddress { get; set; } = string.Empty;
    public decimal NonEmployeeCompensation { get; set; }
    public decimal FederalWithholding { get; set; }
    public decimal StateWages { get; set; }
    public decimal StateTax { get; set; }
    public string StateIdNumber { get; set; } = string.Empty;
}
