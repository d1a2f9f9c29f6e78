/*
 * Holds a date range plus store, category, vendor and payment-method filters for net-income
 * queries, each text filter defaulting to "All".
 */
namespace zendeDex.Services.Finance;

public sealed class NetIncomeFilter
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string Store { get; set; } = "All";
    public string Category { get; set; } = "All";
    public string Vendor { get; set; } = "All";
    public string PaymentMethod { get; set; } = "All";
}
