namespace zendeDex.Models.AR;

/// <summary>
/// A receivables customer belonging to one company; text fields default to empty rather than null.
/// </summary>
public class ARCustomer
{
    public Guid Id { get; set; }
    public string Address { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public DateTime CreatedAt { get; set; }
    public string DefaultCategory { get; set; } = string.Empty;
    public string DefaultPaymentTerms { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public string StoreLocation { get; set; } = string.Empty;
}
