/*
 * Holds one recipient's 1099-DIV amounts for a tax year, tied to a vendor by VendorId. Unlike
 * Form1099Misc and Form1099Nec it has no payer address, and its string fields start empty rather
 * than null.
 */
namespace zendeDex.Models.Forms1099;

public sealed class Form1099Div
{
    public Guid VendorId { get; set; }
    public int TaxYear { get; set; }
    public string PayerName { get; set; } = string.Empty;
    public string PayerEin { get; set; } = string.Empty;
    public string RecipientName { get; set; } = string.Empty;
    public string RecipientTin { get; set; } = string.Empty;
    public string RecipientAddress { get; set; } = string.Empty;
    public decimal OrdinaryDividends { get; set; }
    public decimal QualifiedDividends { get; set; }
    public decimal FederalWithholding { get; set; }
    public decimal StateTaxWithheld { get; set; }
}
