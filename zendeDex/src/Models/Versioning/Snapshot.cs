namespace zendeDex.Models.Versioning;

public class Snapshot
{
    public Guid SnapshotId { get; set; }
    public Guid CompanyId { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public string CreatedByUserId { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// The serialised SnapshotPayloadEnvelope; which members it fills follows SnapshotType.
    /// </summary>
    public string PayloadJson { get; set; } = string.Empty;
    public SnapshotType SnapshotType { get; set; }
    /// <summary>
    /// Both null for snapshots that target no single entity.
    /// </summary>
    public string? TargetEntityId { get; set; }
    public string? TargetEntityName { get; set; }
    public string? VersionTag { get; set; }
}
