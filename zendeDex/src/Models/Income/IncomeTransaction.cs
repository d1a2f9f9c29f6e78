/*
 * Records one income entry for a company with its amount and transaction date. Type, store,
 * category and payment method default to fixed text, and CreatedAt takes the UTC time at
 * construction. IncomeType here is plain text, not a link to an IncomeType record's Id.
 */
namespace zendeDex.Models.Income;

public sealed class IncomeTransaction
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CompanyId { get; set; }
    public DateTime TransactionDate { get; set; }
    public string IncomeType { get; set; } = "Other Income";
    public string Store { get; set; } = "Main";
    public string Category { get; set; } = "General";
    public string PaymentMethod { get; set; } = "Card";
    public string ReferenceNumber { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
