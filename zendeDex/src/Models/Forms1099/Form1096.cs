/*
 * Carries one payer's yearly 1096 summary: payer identity, the count of forms, and the summed
 * payment and withholding totals. Every member is settable, and the strings start empty rather
 * than null.
 */
namespace zendeDex.Models.Forms1099;

public sealed class Form1096
{
    public int TaxYear { get; set; }
    public string PayerName { get; set; } = string.Empty;
    public string PayerEin { get; set; } = string.Empty;
    public string PayerAddress { get; set; } = string.Empty;
    public int TotalForms { get; set; }
    public decimal TotalPayments { get; set; }
    public decimal TotalFederalWithholding { get; set; }
    public decimal TotalStateWithholding { get; set; }
}
