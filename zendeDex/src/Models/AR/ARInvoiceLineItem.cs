namespace zendeDex.Models.AR;

/// <summary>
/// One invoice line as stored in ARInvoice.LineItemsJson; LineTotal is Quantity times Rate, rounded
/// to cents.
/// </summary>
public sealed class ARInvoiceLineItem
{
    public string Description { get; set; } = string.Empty;
    public decimal Quantity { get; set; }
    public decimal Rate { get; set; }
    public decimal LineTotal { get; set; }
}
