namespace zendeDex.Models.Audit;

/// <summary>
/// One field's before and after text in an audit entry; stored as JSON in
/// AuditTrailEntry.FieldChangesJson.
/// </summary>
public sealed class AuditFieldChange
{
    public string FieldName { get; set; } = string.Empty;
    public string OldValue { get; set; } = string.Empty;
    public string NewValue { get; set; } = string.Empty;
}
