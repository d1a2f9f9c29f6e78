namespace zendeDex.Models.Provider;

public class ProviderAuditEvent
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string DetailJson { get; set; } = string.Empty;
    public Guid? EntityId { get; set; }
    public string EntityType { get; set; } = string.Empty;
    public string EventType { get; set; } = string.Empty;
    public DateTime OccurredAtUtc { get; set; }
}
