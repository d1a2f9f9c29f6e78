namespace zendeDex.Models;

public class EmployeeEmergencyContact
{
    public Guid Id { get; set; }
    public Guid EmployeeId { get; set; }
    /// <summary>
    /// Nothing here limits an employee to one primary contact.
    /// </summary>
    public bool IsPrimary { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public string Relationship { get; set; } = string.Empty;
}
