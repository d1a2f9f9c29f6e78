namespace zendeDex.Models;

public class TaxTable
{
    public Guid Id { get; set; }
    /// <summary>
    /// The table stored as JSON text for one State and Year.
    /// </summary>
    public string JsonData { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public DateTime UpdatedAt { get; set; }
    public int Year { get; set; }
}
