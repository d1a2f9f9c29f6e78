namespace zendeDex.Models;

public class EmployeePerformanceNote
{
    /// <summary>
    /// The key is NoteId, not Id as on the other employee tables.
    /// </summary>
    public Guid NoteId { get; set; }
    public EmployeePerformanceCategory Category { get; set; }
    public DateTime Date { get; set; }
    public Guid EmployeeId { get; set; }
    public string EnteredBy { get; set; } = string.Empty;
    public string NoteText { get; set; } = string.Empty;
}
