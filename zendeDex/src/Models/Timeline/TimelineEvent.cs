namespace zendeDex.Models.Timeline;

/// <summary>One row of the merged company timeline; SnapshotId is set for snapshot events.</summary>
public class TimelineEvent
{
    public Guid EventId { get; set; }
    public Guid CompanyId { get; set; }
    public DateTime TimestampUtc { get; set; }
    public TimelineEventType EventType { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string? EntityName { get; set; }
    public string? EntityId { get; set; }
    public Guid? SnapshotId { get; set; }
    public string? MetadataJson { get; set; }
}

/// <summary>Filters and paging for a timeline read; empty filters match everything.</summary>
public class TimelineQuery
{
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = 100;
    public DateTime? FromUtc { get; set; }
    public DateTime? ToUtc { get; set; }
    public TimelineEventType? EventType { get; set; }
    public string? EntityName { get; set; }
    public string? UserId { get; set; }
    public string? DeviceId { get; set; }
    public string? Store { get; set; }
    public string? Keyword { get; set; }
}
