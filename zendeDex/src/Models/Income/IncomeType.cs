/*
 * Names a company's income type with a default category and store; their defaults, "General" and
 * "Main", match IncomeTransaction's own defaults.
 */
namespace zendeDex.Models.Income;

public sealed class IncomeType
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CompanyId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string DefaultCategory { get; set; } = "General";
    public string DefaultStore { get; set; } = "Main";
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
