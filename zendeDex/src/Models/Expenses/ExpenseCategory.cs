namespace zendeDex.Models.Expenses;

public class ExpenseCategory
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// ExpenseEntry stores its category as a name string, not this Id.
    /// </summary>
    public string Name { get; set; } = string.Empty;
}
