namespace zendeDex.Models;

public class CompanyAuditLog
{
    public Guid Id { get; set; }
    public string Action { get; set; } = string.Empty;
    public string ChangedBy { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public string Details { get; set; } = string.Empty;
    /// <summary>
    /// Plain DateTime; nothing here records whether it is UTC or local.
    /// </summary>
    public DateTime Timestamp { get; set; }
}
