namespace zendeDex.Models.Expenses;

public class ExpenseVendor
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Names, like the Category string on ExpenseEntry.
    /// </summary>
    public string DefaultCategory { get; set; } = string.Empty;
    public string DefaultPaymentMethod { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}
